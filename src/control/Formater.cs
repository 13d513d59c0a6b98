using System;
using System.Globalization;

namespace meldenex.control
{
    /// <summary>
    /// Number and time text for labels.
    /// </summary>
    public static class Formater
    {
        static readonly string[] suffixes = { "", "K", "M", "B", "T", "Qa", "Qi", "Sx", "Sp", "Oc", "No", "Dc" };

        /// <summary>
        /// isShort = true gives the compact form with a suffix from 1,000 up: 1250 reads "1.25K",
        /// 2,000,000 reads "2.00M". isShort = false gives whole digits with separators, "1,250",
        /// and the compact form only from a quadrillion up. Under 1,000 both give the rounded
        /// whole number, e.g. "500".
        /// </summary>
        public static string FormatNumber(double value, bool isShort = false)
        {
            if (double.IsNaN(value) || double.IsInfinity(value)) { return "∞"; }

            value = Math.Round(value, MidpointRounding.AwayFromZero);
            double abs = Math.Abs(value);
            if (abs < 1000) { return value.ToString("0", CultureInfo.InvariantCulture); }
            if (!isShort && abs < 1e15) { return value.ToString("#,0", CultureInfo.InvariantCulture); }

            int index = 0;
            while (abs >= 1000 && index < suffixes.Length - 1)
            {
                abs /= 1000;
                value /= 1000;
                index++;
            }
            if (abs >= 1000) { return (value * Math.Pow(1000, index)).ToString("0.00e0", CultureInfo.InvariantCulture); }
            return value.ToString("0.00", CultureInfo.InvariantCulture) + suffixes[index];
        }

        /// <summary>
        /// 3723 seconds reads "1h 02m 03s", 63 reads "1m 03s", 90,000 reads "1d 01h 00m".
        /// </summary>
        public static string FormatTime(long seconds)
        {
            if (seconds < 0) { seconds = 0; }
            long d = seconds / 86400, h = seconds / 3600 % 24, m = seconds / 60 % 60, s = seconds % 60;
            if (d > 0) { return d + "d " + h.ToString("00") + "h " + m.ToString("00") + "m"; }
            if (h > 0) { return h + "h " + m.ToString("00") + "m " + s.ToString("00") + "s"; }
            return m + "m " + s.ToString("00") + "s";
        }

        /// <summary>
        /// Only the largest whole unit: 7300 seconds reads "2h", 90 reads "1m", 45 reads "45s".
        /// </summary>
        public static string FormatTimeSingle(double seconds)
        {
            if (seconds < 0) { seconds = 0; }
            if (seconds >= 86400) { return Math.Floor(seconds / 86400) + "d"; }
            if (seconds >= 3600) { return Math.Floor(seconds / 3600) + "h"; }
            if (seconds >= 60) { return Math.Floor(seconds / 60) + "m"; }
            return Math.Floor(seconds) + "s";
        }
    }
}
