/*
 * Parses "yyyy-MM-dd HH:mm:ss" culture-independently; fractional seconds or any other shape throw
 * FormatException.
 */
using System;
using System.Globalization;

namespace BB2StatsLib.Helpers
{
    public static class Times
    {
        public static DateTime Parse(string dateAndTime)
        {
            return DateTime.ParseExact(dateAndTime, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
