/*
 * Finds the time zone for one fixed latitude and longitude with the GeoTimeZone library; call
 * GetZoneInfo first, and read PrimaryTimeZone only after it returns true.
 */
using GeoTimeZone;

namespace BrileDor.Inspector
{
    public class ClientTimeZoneInfo
    {
        private readonly double latitude;
        private readonly double longitude;

        public ClientTimeZoneInfo(double latitude, double longitude)
        {
            this.latitude = latitude;
            this.longitude = longitude;
        }

        /// <summary>
        /// Null until a GetZoneInfo call finds a zone.
        /// </summary>
        public string PrimaryTimeZone { get; private set; }

        public bool GetZoneInfo()
        {
            var zoneInfo = TimeZoneLookup.GetTimeZone(latitude, longitude);
            if (zoneInfo != null)
            {
                PrimaryTimeZone = zoneInfo.Result;
                return true;
            }
            return false;
        }
    }
}
