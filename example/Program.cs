#region

using System;
using System.IO;
using solvalia;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;

#endregion

namespace example
{
    // The game's part: prints the text with the time of the frame whenever it changes.
    public class ConsoleSubtitleDisplayer : SubtitleDisplayer
    {
        private string shown;

        protected override void SubtitleText(string subtitle)
        {
            if (subtitle != shown)
            {
                shown = subtitle;
                Console.WriteLine("{0:0.0}s \"{1}\"", Time.time, subtitle);
            }
        }
    }

    internal static class Program
    {
        // Unity's part: builds the scene with FILE.srt and a clip of SECONDS, then runs frames of 1/30 s
        // until the video is complete.
        private static void Main(string[] args)
        {
            var complete = false;
            var eventComplete = new UnityEvent();
            eventComplete.AddListener(() =>
            {
                complete = true;
                Console.WriteLine("{0:0.0}s video complete", Time.time);
            });

            var scene = new GameObject("scene", typeof (SRTVideo), typeof (ConsoleSubtitleDisplayer));
            var displayer = scene.GetComponent<ConsoleSubtitleDisplayer>();
            var video = scene.GetComponent<SRTVideo>();
            Engine.SetField(displayer, "Subtitle", new TextAsset(File.ReadAllText(args[0])));
            Engine.SetField(video, "videoClip", new VideoClip(double.Parse(args[1])));
            Engine.SetField(video, "subtitleDisplayer", displayer);
            Engine.SetField(video, "eventComplete", eventComplete);

            while (!complete)
            {
                Engine.Frame(1 / 30f);
            }
        }
    }
}
