// Stand-in for the legacy MaxMind GeoIP LookupService/Location API, reading a plain text database instead of GeoLiteCity.dat's binary format.
// Database format: one IPv4 range a line, '#' starts a comment line, fields separated by ',':
//   startIP,endIP,countryCode,countryName,region,city,latitude,longitude[,postalCode,regionName,metroCode,areaCode]
// e.g. 81.2.69.0,81.2.69.255,GB,United Kingdom,H9,London,51.5142,-0.0931,EC1A,London,0,0
// Latitude/longitude use '.' as decimal point; the first range holding the address wins; an address in no range gives null.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;

public class Location
{
    public string countryCode;
    public string countryName;
    public string region;
    public string regionName;
    public string city;
    public string postalCode;
    public double latitude;
    public double longitude;
    public int metro_code;
    public int area_code;
}

public class LookupService
{
    public const int GEOIP_STANDARD = 0;

    readonly string path;

    public LookupService(string databaseFile, int options)
    {
        if (!File.Exists(databaseFile)) throw new FileNotFoundException("GeoIP database not found", databaseFile);
        path = databaseFile;
    }

    public Location getLocation(string address)
    {
        if (!IPAddress.TryParse(address, out IPAddress ip) || ip.AddressFamily != AddressFamily.InterNetwork) return null;
        uint n = ToUInt(ip);
        foreach (string line in File.ReadLines(path))
        {
            string t = line.Trim();
            if (t.Length == 0 || t.StartsWith("#")) continue;
            string[] f = t.Split(',');
            if (n < ToUInt(IPAddress.Parse(f[0].Trim())) || n > ToUInt(IPAddress.Parse(f[1].Trim()))) continue;
            return new Location
            {
                countryCode = f[2].Trim(),
                countryName = f[3].Trim(),
                region = f[4].Trim(),
                city = f[5].Trim(),
                latitude = double.Parse(f[6], CultureInfo.InvariantCulture),
                longitude = double.Parse(f[7], CultureInfo.InvariantCulture),
                postalCode = f.Length > 8 ? f[8].Trim() : null,
                regionName = f.Length > 9 ? f[9].Trim() : null,
                metro_code = f.Length > 10 ? int.Parse(f[10], CultureInfo.InvariantCulture) : 0,
                area_code = f.Length > 11 ? int.Parse(f[11], CultureInfo.InvariantCulture) : 0,
            };
        }
        return null;
    }

    public void close()
    {
    }

    static uint ToUInt(IPAddress ip)
    {
        byte[] b = ip.GetAddressBytes();
        return (uint)b[0] << 24 | (uint)b[1] << 16 | (uint)b[2] << 8 | b[3];
    }
}
