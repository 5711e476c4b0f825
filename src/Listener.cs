/*
 * Holds one listener's connection details and a geolocation derived from its address. Assigning
 * Hostname a dotted IPv4 string stores it as the IP and runs a lookup in the local GeoLiteCity.dat
 * database, which fills the country, region, city, coordinate and code fields and then estimates
 * the client's time zone from latitude and longitude. The location properties have setters that
 * throw, so their values come only from that lookup. GetLocalTime, GetDayPart, GetTimeZone and
 * LocationString derive display values from those fields, and ConnectTimeAsString formats the
 * ConnectTime counter.
 */
using System;
using System.Text.RegularExpressions;

namespace BrileDor
{
    public class Listener
    {
        private readonly Server parentServer;

        private ClientTimeZoneInfo localTimeZone;
        /// <summary>
        /// Server time minus client time, set by the lookup; GetLocalTime subtracts it from the
        /// server clock.
        /// </summary>
        private TimeSpan timezoneOffset;

        private Guid unique_id;
        private string country_code;
        private string country_name;
        private string region;
        private string city;
        private string postal_code;
        private double latitude;
        private double longitude;
        private int metro_code;
        private int area_code;
        private string region_name;
        private string ip;

        /// <summary>
        /// True after a lookup found a location; it lets the Hostname setter skip a repeat lookup
        /// for the same address.
        /// </summary>
        private bool lookupSuccess;

        #region Properties

        public Server ParentServer
        {
            get { return parentServer; }
        }

        public string Hostname
        {
            get { return ip; }
            // The same address after a successful lookup is ignored, as is any value that is not
            // an IPv4 string, which leaves IP unchanged; otherwise the lookup runs, so an address
            // whose lookup failed is retried each time it is set.
            set
            {
                if (ip == value && lookupSuccess)
                    return;

                if (IsIP(value))
                {
                    ip = value;
                    lookupSuccess = lookupMaxMindLocation();
                }
            }
        }

        public string UserAgent { get; set; }

        public uint Underruns { get; set; }

        public uint ConnectTime { get; set; }

        public uint Pointer { get; set; }

        /// <summary>
        /// A fresh Guid is assigned in each constructor; the setter throws.
        /// </summary>
        public Guid UniqueID
        {
            get { return unique_id; }
            set { throw new Exception("Unsupported operation on variable"); }
        }

        public ulong UID { get; set; }
        

        /// <summary>
        /// This and the location properties below throw on set, so their values come only from
        /// lookupMaxMindLocation.
        /// </summary>
        public string CountryCode
        {
            get { return country_code; }
            set { throw new Exception("Unsupported operation on variable"); }
        }

        public string CountryName
        {
            get { return country_name; }
            set { throw new Exception("Unsupported operation on variable"); }
        }

        public string Region
        {
            get { return region; }
            set { throw new Exception("Unsupported operation on variable"); }
        }

        public string City
        {
            get { return city; }
            set { throw new Exception("Unsupported operation on variable"); }
        }

        public string PostalCode
        {
            get { return postal_code; }
            set { throw new Exception("Unsupported operation on variable"); }
        }

        public double Latitude
        {
            get { return latitude; }
            set { throw new Exception("Unsupported operation on variable"); }
        }

        public double Longitude
        {
            get { return longitude; }
            set { throw new Exception("Unsupported operation on variable"); }
        }

        public int MetroCode
        {
            get { return metro_code; }
            set { throw new Exception("Unsupported operation on variable"); }
        }

        public int AreaCode
        {
            get { return area_code; }
            set { throw new Exception("Unsupported operation on variable"); }
        }

        public string RegionName
        {
            get { return region_name; }
            set { throw new Exception("Unsupported operation on variable"); }
        }

        public string InternalID { get; set; }

        public string IP
        {
            get { return ip; }
            set { throw new Exception("Unsupported operation on variable"); }
        }

        public string LocationString
        {
            // Prefers City, Region, Country when all three are present and City is not empty, as
            // in Paris, Ile-de-France, France. Otherwise, with RegionName and CountryName both
            // present, it gives Region, Country when RegionName is not empty and an empty string
            // when it is; if either of those two is null it falls back to CountryName, which may
            // itself be null.
            get
            {
                string loc = string.Empty;

                if ((City != null) && (this.RegionName != null) && (CountryName != null) && City.Length > 0)
                {
                    loc = string.Format("{0}, {1}, {2}", City, this.RegionName, CountryName);
                }

                if ((loc == string.Empty) && (this.RegionName != null) && (CountryName != null))
                {
                    if (this.RegionName.Length > 0)
                        loc = string.Format("{0}, {1}", this.RegionName, CountryName);
                }
                else if (loc == string.Empty)
                {
                    loc = CountryName;
                }

                return loc;
            }
        }
        #endregion
        
        #region Constructor
        public Listener()
        {
            unique_id = Guid.NewGuid();
        }

        public Listener(Server server)
        {
            unique_id = Guid.NewGuid();
            this.parentServer = server;
        }
        #endregion

        public string ConnectTimeAsString()
        {
            // ConnectTime is in seconds: 3725 gives 01h 02m 05s, 125 gives 02m 05s, 45 gives 45s;
            // hours come from TotalHours, so 90000 gives 25h 00m 00s.
            TimeSpan span = TimeSpan.FromSeconds(ConnectTime);
            if (span.TotalHours >= 1)
            {
                return string.Format("{0:00}h {1:D2}m {2:D2}s", (int)span.TotalHours, span.Minutes, span.Seconds);
            }
            else if (span.TotalMinutes >= 1)
            {
                return string.Format("{0:D2}m {1:D2}s", span.Minutes, span.Seconds);
            }

            return string.Format("{0:D2}s", span.Seconds);
        }

        public string GetTimeZone()
        {
            // Empty until a lookup has created the time zone object.
            if (localTimeZone != null)
                return localTimeZone.PrimaryTimeZone;

            return "";
        }

        public string GetDayPart()
        {
            // The comparisons are strict, so exactly 06:00, 10:00, 15:00 and 19:00 fall to
            // Overnight, as does everything from midnight up to 06:00.
            TimeSpan time = GetLocalTime().TimeOfDay;
            TimeSpan MorningStart = new TimeSpan(6, 0, 0);
            TimeSpan MorningEnd = new TimeSpan(10, 0, 0);
            TimeSpan AfternoonStart = new TimeSpan(15, 0, 0);
            TimeSpan AfternoonEnd = new TimeSpan(19, 0, 0);
            TimeSpan DayEnd = new TimeSpan(24, 0, 0);

            // 0600 - 1000
            if (time > MorningStart && time < MorningEnd)
                return "Morning";
            else if (time > MorningEnd && time < AfternoonStart)
                return "Midday";
            else if (time > AfternoonStart && time < AfternoonEnd)
                return "Afternoon";
            else if (time > AfternoonEnd && time < DayEnd)
                return "Evening";
            else
                return "Overnight";
        }

        public DateTime GetLocalTime()
        {
            // Subtracting timezoneOffset turns the server clock into the client's: server 12:00
            // with a client three hours behind gives an offset of 3h and a result of 09:00. If the
            // zone step failed after localTimeZone was created, the offset keeps its previous
            // value, zero on a new instance.
            DateTime dtr = DateTime.Now;
            if (localTimeZone != null)
            {
                dtr = dtr.Subtract(timezoneOffset);
            }

            return dtr;
        }

        /// <summary>
        /// Resolves the IP geolocation through the MaxMind lookup service
        /// and determines the client's time zone offset.
        /// </summary>
        /// <returns></returns>
        private bool lookupMaxMindLocation()
        {
            // Opens the database on each call, copies the location fields when the address is
            // found, and returns true even if the time zone step fails, because that step catches
            // and logs its own exceptions. An unknown address, or an exception outside the time
            // zone step, is logged and yields false.
            try
            {
                LookupService cl = new LookupService("GeoLiteCity.dat", LookupService.GEOIP_STANDARD);

                if (ip.Length <= 0)
                {
                    Logger.Write("No IP found.");
                    return false;
                }

                Location l1 = null;
                l1 = cl.getLocation(ip);

                cl.close();
                cl = null;

                if (l1 != null)
                {
                    country_code = l1.countryCode;
                    country_name = l1.countryName;
                    region = l1.region;
                    city = l1.city;
                    postal_code = l1.postalCode;
                    latitude = l1.latitude;
                    longitude = l1.longitude;
                    metro_code = l1.metro_code;
                    area_code = l1.area_code;
                    region_name = l1.regionName;

                    // One server timestamp converted into the client zone gives the difference
                    // that GetLocalTime uses.
                    DateTime serverTime = DateTime.Now;

                    try
                    {
                        localTimeZone = new ClientTimeZoneInfo(l1.latitude, l1.longitude);
                        if (localTimeZone.GetZoneInfo())
                        {
                            // The zone found from coordinates is an Olson name and must be mapped
                            // to a TimeZoneInfo before conversion; an unmapped name is logged and
                            // leaves the offset unchanged.
                            TimeZoneInfo tz = TimeZoneOlsonInfo.OlsonTimeZoneToTimeZoneInfo(localTimeZone.PrimaryTimeZone);
                            if (tz != null)
                            {
                                timezoneOffset = serverTime - TimeZoneInfo.ConvertTime(serverTime, tz);                                
                            }
                            else
                            {
                                Logger.Write(string.Format("{0} does not exist as a olson timezone.", localTimeZone.PrimaryTimeZone));
                            }
                        }
                        else
                        {
                            Logger.Write("Failed to retrieve client's timezone information.");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(ex);
                    }                    

                    return true;
                }
                else
                {
                    Logger.Write("IP Address {0} Not Found", ip);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Write("Error on IP: " + ip + " - " + ex.Message +"\n");
            }
            return false;
        }

        /// <summary>
        /// Private function for testing is a string is a valid IP address.
        /// </summary>
        /// <param name="IP"></param>
        /// <returns></returns>
        private bool IsIP(string IP)
        {
            return (IP == null ? false :
                Regex.IsMatch(IP, @"\b((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$\b"));
        }
    }
}
