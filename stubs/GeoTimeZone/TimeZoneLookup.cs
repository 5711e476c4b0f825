// Stand-in for the GeoTimeZone package: the IANA zone whose zone1970.tab reference point is nearest (great circle).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace GeoTimeZone
{
    public class TimeZoneResult
    {
        public string Result { get; internal set; }
    }

    public static class TimeZoneLookup
    {
        static readonly Lazy<List<(double Lat, double Lon, string Zone)>> Zones = new Lazy<List<(double, double, string)>>(Load);

        public static TimeZoneResult GetTimeZone(double latitude, double longitude)
        {
            string best = null;
            double bestDistance = double.MaxValue;
            foreach (var z in Zones.Value)
            {
                double d = Distance(latitude, longitude, z.Lat, z.Lon);
                if (d < bestDistance) { bestDistance = d; best = z.Zone; }
            }
            return best == null ? null : new TimeZoneResult { Result = best };
        }

        // Central angle between two points (haversine), in radians.
        static double Distance(double lat1, double lon1, double lat2, double lon2)
        {
            double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLon = (lon2 - lon1) * r;
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 2 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }

        static List<(double, double, string)> Load()
        {
            var zones = new List<(double, double, string)>();
            foreach (string line in File.ReadLines("/usr/share/zoneinfo/zone1970.tab"))
            {
                if (line.StartsWith("#")) continue;
                string[] cols = line.Split('\t');
                if (cols.Length < 3) continue;
                string c = cols[1];
                int split = c.IndexOfAny(new[] { '+', '-' }, 1);
                zones.Add((Iso6709(c.Substring(0, split), 2), Iso6709(c.Substring(split), 3), cols[2]));
            }
            return zones;
        }

        // "±DDMM[SS]" (degDigits 2) or "±DDDMM[SS]" (degDigits 3) to signed degrees.
        static double Iso6709(string s, int degDigits)
        {
            double v = int.Parse(s.Substring(1, degDigits), CultureInfo.InvariantCulture)
                + int.Parse(s.Substring(1 + degDigits, 2), CultureInfo.InvariantCulture) / 60.0;
            if (s.Length > 3 + degDigits) v += int.Parse(s.Substring(3 + degDigits, 2), CultureInfo.InvariantCulture) / 3600.0;
            return s[0] == '-' ? -v : v;
        }
    }
}
