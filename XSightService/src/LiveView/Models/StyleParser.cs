using System;

namespace XSightService.LiveView.Models
{
    /// <summary>
    /// "TIME_INTERVAL,FILTER_,DISPLAY_FILTER"
    /// </summary>
    public readonly struct StyleParser
    {
        private readonly int time;
        private readonly bool displayOnly;
        private readonly string style;

        public const string ALL_ALL_ALL = "all,all,all";

        /// <summary>
        /// Expects at least two comma-separated parts, or parsing throws. A first part that is not
        /// a number, as in "all", sets no age limit, as 0 does.
        /// Only an exact second part "disp" sets DisplayOnly, so "sdisp" does not.
        /// </summary>
        private static (int Time, bool DisplayOnly) Parse(string style)
        {
            var components = style.Split(',');
            int.TryParse(components[0], out var time);
            var displayOnly = (components[1] ?? "") == "disp";

            return (time, displayOnly);
        }

        // time is zero based.
        public int Time => time;
        public bool DisplayOnly => displayOnly;

        public StyleParser(string style)
        {
            var (time, displayOnly) = Parse(style);
            this.time = time;
            this.displayOnly = displayOnly;
            this.style = style;
        }

        public override string ToString()
        {
            return style;
        }
    }
}
