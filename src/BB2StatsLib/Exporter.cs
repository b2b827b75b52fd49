/*
 * Serialises game stats to indented JSON; any format other than the exact lower-case "json" throws
 * NotSupportedException.
 */
using System;
using Newtonsoft.Json;

namespace BB2StatsLib
{
    public static class Exporter
    {
        public static string Export(GameStats stats, string format)
        {
            if (format != "json")
            {
                throw new NotSupportedException("Export format " + format);
            }
            return JsonConvert.SerializeObject(stats, Formatting.Indented);
        }
    }
}
