using System;
using TimeZoneConverter;

namespace BrileDor.Inspector
{
    /// <summary>
    /// Turns an Olson (IANA) zone name into the system's TimeZoneInfo, whichever id kind the
    /// system uses.
    /// </summary>
    public static class TimeZoneOlsonInfo
    {
        /// <returns>The zone, or null when the name is unknown.</returns>
        public static TimeZoneInfo OlsonTimeZoneToTimeZoneInfo(string olsonTimeZoneId)
        {
            return TZConvert.TryGetTimeZoneInfo(olsonTimeZoneId ?? "", out TimeZoneInfo zone) ? zone : null;
        }
    }
}
