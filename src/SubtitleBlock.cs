/*
 * Holds one timed subtitle entry, with start and end in seconds and Length derived at
 * construction; for example, from 1.5 and to 4.0 give Length 2.5.
 */
#region

using System;

#endregion

namespace solvalia
{
    public class SubtitleBlock
    {
        private static SubtitleBlock _blank;

        /// <summary>
        /// A single shared empty block, created on first use and returned during gaps between
        /// entries, so callers can detect it by reference.
        /// </summary>
        public static SubtitleBlock Blank
        {
            get { return _blank ?? (_blank = new SubtitleBlock(0,0,0,string.Empty)); }
        }

        public int Index { get; private set; }
        public double Length { get; private set; }
        public double From { get; private set; }
        public double To { get; private set; }
        public string Text { get; private set; }

        public SubtitleBlock(int index, double from, double to, string text)
        {
            Index = index;
            From = from;
            To = to;
            Length = to - from;
            Text = text;
        }
    }
}
