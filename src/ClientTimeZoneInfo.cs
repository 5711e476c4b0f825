/*
 * Resolves a latitude and longitude given at construction to a time zone name via GeoTimeZone; the
 * caller must call GetZoneInfo, which fills PrimaryTimeZone and reports whether the lookup
 * succeeded.
 */
namespace BrileDor
{
    public class ClientTimeZoneInfo
    {
        public string PrimaryTimeZone { get; private set; }

        private double latitude;
        private double longitude;

        public ClientTimeZoneInfo(double latitude, double longitude)
        {
            this.latitude = latitude;
            this.longitude = longitude;
        }

        public bool GetZoneInfo()
        {
            GeoTimeZone.TimeZoneResult result = GeoTimeZone.TimeZoneLookup.GetTimeZone(latitude, longitude);
            // A null result leaves PrimaryTimeZone unchanged, which is null if it was never set.
            if (result != null)
            {
                PrimaryTimeZone = result.Result;
                return true;
            }
            else return false;
        }
    }
}
