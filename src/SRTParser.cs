#region

using System;
using System.Collections.Generic;
using UnityEngine;

#endregion

namespace solvalia
{
    internal class SRTParser
    {
        private enum eReadState
        {
            Index,
            Time,
            Text
        }

        private List<SubtitleBlock> _subtitles;

        public SRTParser(string textAssetResourcePath)
        {
            Load(Resources.Load<TextAsset>(textAssetResourcePath));
        }

        public SRTParser(TextAsset textAsset)
        {
            Load(textAsset);
        }

        private void Load(TextAsset textAsset)
        {
            _subtitles = new List<SubtitleBlock>();

            if (textAsset == null)
            {
                Debug.LogError("Subtitle file is null");
                return;
            }

            // Splits on "\r\n" and on bare "\n" line endings.
            var srt = textAsset.text.Split(new[]
            {
                "\r\n", "\n"
            }, StringSplitOptions.None);

            var readState = eReadState.Index;
            var idx = 0;
            double from = 0;
            double to = 0;
            var text = "";
            for (var i = 0; i < srt.Length; i++)
            {
                var ln = srt[i];
                switch (readState)
                {
                    case eReadState.Index:
                        int num;
                        // Any line that is not an integer is skipped here, so blank lines between
                        // blocks and stray text are ignored.
                        if (!int.TryParse(ln, out num))
                            break;

                        idx = num;
                        readState = eReadState.Time;
                        break;

                    case eReadState.Time:
                        // TimeSpan.TryParse expects a period before the fraction, so
                        // "00:01:02,500" becomes "00:01:02.500", which gives 62.5 seconds.
                        ln = ln.Replace(',', '.');
                        var strTimes = ln.Split(new[]
                        {
                            "-->"
                        }, StringSplitOptions.RemoveEmptyEntries);
                        TimeSpan fromSpan;
                        TimeSpan toSpan;
                        // On a malformed time line the state stays Time, so the following lines
                        // are tried as the time line.
                        if (strTimes.Length != 2
                            || !TimeSpan.TryParse(strTimes[0], out fromSpan)
                            || !TimeSpan.TryParse(strTimes[1], out toSpan))
                            break;

                        from = fromSpan.TotalSeconds;
                        to = toSpan.TotalSeconds;
                        readState = eReadState.Text;
                        break;

                    case eReadState.Text:
                        // Lines are joined with "\n". A blank line or the last line of the file
                        // closes the block, so a file without a trailing blank line keeps its last
                        // subtitle.
                        text += text.Length > 0 && ln.Length > 0 ? "\n" + ln : ln;
                        if (string.IsNullOrEmpty(ln) || i == srt.Length - 1)
                        {
                            _subtitles.Add(new SubtitleBlock(idx, from, to, text));
                            text = string.Empty;
                            readState = eReadState.Index;
                        }
                        break;

                    default:
                        continue;
                }
            }
        }

        /// <summary>
        /// Expects blocks in start order and a time that never decreases. It drops every block
        /// that has ended by that time. It returns null once all are used, and Blank while waiting
        /// for the next block to start.
        /// </summary>
        public SubtitleBlock GetForTime(float time)
        {
            if (_subtitles.Count <= 0) return null;

            var first = _subtitles[0];
            while (time >= first.To)
            {
                _subtitles.RemoveAt(0);
                if (_subtitles.Count == 0)
                    return null;

                first = _subtitles[0];
            }

            return first.From > time ? SubtitleBlock.Blank : first;
        }
    }
}
