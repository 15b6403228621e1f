using System;

namespace DorlaVia.Utils
{
    public static class DateTimeHelper
    {
        /// <summary>
        /// The highest non-zero unit and the next one, seconds rounded up: "2d 3h", "1h 05m",
        /// "4m 09s", "45s".
        /// </summary>
        public static string TimeToStringHighest2(double seconds)
        {
            var t = TimeSpan.FromSeconds(Math.Ceiling(Math.Max(0, seconds)));
            if (t.Days > 0)
                return t.Days + "d " + t.Hours + "h";
            if (t.Hours > 0)
                return t.Hours + "h " + t.Minutes.ToString("00") + "m";
            if (t.Minutes > 0)
                return t.Minutes + "m " + t.Seconds.ToString("00") + "s";
            return t.Seconds + "s";
        }
    }
}
