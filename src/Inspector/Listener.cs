/*
 * Builds and refreshes one listener record from listener details. The address and forwarded-for
 * values are taken as dotted IPv4 text or resolved through DNS, then looked up in a local city
 * database to fill the location fields and, from the coordinates, a client time zone. Most address
 * and geo properties throw InvalidOperationException from their setters, so they change only
 * through the constructor or UpdateDetails, both of which go through SetAddress. The resolved zone
 * then drives ClientTime, GetClientLocalTime and GetDayPart. Is lets a caller match incoming
 * details to an existing listener before calling UpdateDetails.
 */
namespace BrileDor.Inspector
{
    using System;
    using System.Text.RegularExpressions;
    using BrileDor.Inspector.Log;
    using System.Net;

    [Serializable]
    public class Listener : IListener
    {
        /// <summary>
        /// Set only by the constructors that take a Server, so it stays null for a listener made
        /// with the parameterless constructor.
        /// </summary>
        readonly Server parentServer;

        /// <summary>
        /// Not carried through serialization, so after deserialization GetTimeZone returns an empty
        /// string until a later lookup assigns it again, while clientTimeZoneInfo is kept.
        /// </summary>
        [NonSerialized()]
        ClientTimeZoneInfo localTimeZone;

        /// <summary>
        /// Assigned only when the time zone ID found for the coordinates converts to a
        /// TimeZoneInfo; while it is null, client-local times fall back to DateTimeOffset.MinValue.
        /// </summary>
        System.TimeZoneInfo clientTimeZoneInfo;
        
        /// <summary>
        /// Host name that last resolved to at least one address; SetAddress compares it with the
        /// incoming address so an unchanged host name is not resolved again. The ip and xff updates
        /// share it.
        /// </summary>
        private string dnsName;
        /// <summary>
        /// A fresh Guid for each constructed instance, not taken from the details, so two objects
        /// for the same client get different values; matching against incoming details goes through
        /// Is instead.
        /// </summary>
        private readonly Guid unique_id;
        /// <summary>
        /// The location fields are written only when a database lookup returns a location;
        /// otherwise they keep their previous values, which are null or zero on a new listener.
        /// </summary>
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

        DateTimeOffset updateDate;

        private string ip;
        private string xff;

        /// <summary>
        /// Result of the most recent location lookup, shared by the ip and xff updates; while it is
        /// false, SetAddress resolves and looks up again even when the address is unchanged.
        /// </summary>
        bool lookupSuccess;
        #region IListener Components

        public IServer ParentServer { get { return parentServer; } }
        public string Hostname
        {
            // Returns the stored address text, which is the resolved IP rather than a host name
            // whenever resolution succeeded.
            get { return ip; }
            set
            {
                throw new InvalidOperationException(Properties.Resources.exceptionUnsupportedOperation);
            }
        }
        public string XForwardedFor
        {
            get
            {
                return xff;
            }
            set
            {
                throw new InvalidOperationException(Properties.Resources.exceptionUnsupportedOperation);
            }
        }
        public string UserAgent { get; set; }
        public uint Underruns { get; set; }
        public uint ConnectTime { get; set; }
        public uint Pointer { get; set; }
        public Guid UniqueID
        {
            get
            {
                return unique_id;
            }
            set
            {
                throw new InvalidOperationException(Properties.Resources.exceptionUnsupportedOperation);
            }
        }
        public ulong UID { get; set; }
        public string CountryCode
        {
            get
            {
                return country_code;
            }
            set
            {
                throw new InvalidOperationException(Properties.Resources.exceptionUnsupportedOperation);
            }
        }
        public string CountryName
        {
            get
            {
                return country_name;
            }
            set
            {
                throw new InvalidOperationException(Properties.Resources.exceptionUnsupportedOperation);
            }
        }
        public string Region
        {
            get
            {
                return region;
            }
            set
            {
                throw new InvalidOperationException(Properties.Resources.exceptionUnsupportedOperation);
            }
        }
        public string City
        {
            get
            {
                return city;
            }
            set
            {
                throw new InvalidOperationException(Properties.Resources.exceptionUnsupportedOperation);
            }
        }
        public string PostalCode
        {
            get
            {
                return postal_code;
            }
            set
            {
                throw new InvalidOperationException(Properties.Resources.exceptionUnsupportedOperation);
            }
        }
        public double Latitude
        {
            get
            {
                return latitude;
            }
            set
            {
                throw new InvalidOperationException(Properties.Resources.exceptionUnsupportedOperation);
            }
        }
        public double Longitude
        {
            get
            {
                return longitude;
            }
            set
            {
                throw new InvalidOperationException(Properties.Resources.exceptionUnsupportedOperation);
            }
        }
        public int MetroCode
        {
            get
            {
                return metro_code;
            }
            set
            {
                throw new InvalidOperationException(Properties.Resources.exceptionUnsupportedOperation);
            }
        }
        public int AreaCode
        {
            get
            {
                return area_code;
            }
            set
            {
                throw new InvalidOperationException(Properties.Resources.exceptionUnsupportedOperation);
            }
        }
        public string RegionName
        {
            get
            {
                return region_name;
            }
            set
            {
                throw new InvalidOperationException(Properties.Resources.exceptionUnsupportedOperation);
            }
        }
        
        public string InternalID
        {
            get;
            set;
        }
        #endregion

        public string IP
        {
            get
            {
                return ip;
            }
            set
            {
                throw new InvalidOperationException(Properties.Resources.exceptionUnsupportedOperation);
            }
        }

        public string UpdateDate
        {
            // updateDate is always taken from UtcNow, so the offset part of this text is +00:00;
            // the fixed en-US culture keeps the format independent of the machine settings.
            get { return updateDate.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz", new System.Globalization.CultureInfo("en-US", false)); }
            set
            {
                throw new InvalidOperationException(Properties.Resources.exceptionUnsupportedOperation);
            }
        }
        public string ClientTime
        {
            // With no client time zone this formats DateTimeOffset.MinValue, giving a year 0001
            // timestamp rather than an empty string.
            get { return GetClientLocalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz", new System.Globalization.CultureInfo("en-US", false)); }
            set
            {
                throw new InvalidOperationException(Properties.Resources.exceptionUnsupportedOperation);
            }
        }

        public string HostnameString
        {
            get
            {
                if(!string.IsNullOrEmpty(XForwardedFor)) return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} ({1})", XForwardedFor, Hostname);
                return ip;
            }
        }

        public string LocationString
        {
            get
            {
                string locationString = string.Empty;

                // The full form needs a non-empty city and non-null region and country names, for
                // example "Paris, Ile-de-France, France".
                if (City != null && RegionName != null && CountryName != null && City.Length > 0)
                {
                    locationString = City + ", " + RegionName + ", " + CountryName;
                }

                // When the city form was not built and both names exist, the region form is used
                // only for a non-empty region, so an empty region with a known country leaves the
                // result empty. Only when a region or country name is null does the code fall back
                // to the bare country name, which may itself be null.
                if (string.IsNullOrEmpty(locationString) && RegionName != null && CountryName != null)
                {
                    if (RegionName.Length > 0)
                    {
                        locationString = RegionName + ", " + CountryName;
                    }
                }
                else if (string.IsNullOrEmpty(locationString))
                {
                    locationString = CountryName;
                }

                return locationString;
            }
        }

        public Listener()
        {
            unique_id = Guid.NewGuid();
            updateDate = DateTimeOffset.UtcNow;
        }

        public Listener(Server server)
        {
            unique_id = Guid.NewGuid();
            parentServer = server;
            updateDate = DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// Instantiate a Listener object from <see cref="ListenerDetails"/> .
        /// </summary>
        /// <param name="parentServer">Usually new instance, unless we need to add a listener to this specific server.</param>
        /// <param name="newListenerDetails">Data exported from the shoutcast JSON service.</param>
        public Listener(Server parentServer, ListenerDetails newListenerDetails)
        {

            // Only a warning; the listener is still built even though Is can never match it later.
            if (newListenerDetails.InternalID.Length < 1 && newListenerDetails.UID == 0)
            {
                Logger.Write("Listener lacks uniqueness.", Logger.WARNING);
            }

            this.parentServer = parentServer;
            unique_id = Guid.NewGuid();

            // The ip is set before xff, and both write the same location fields and lookupSuccess,
            // so a successful forwarded-for lookup overwrites the location found for the direct
            // address.
            SetAddress(newListenerDetails.Address, ref ip);
            SetAddress(newListenerDetails.XForwardedFor, ref xff);

            UID = newListenerDetails.UID;
            UserAgent = newListenerDetails.UserAgent;
            ConnectTime = newListenerDetails.ConnectTime;
            Underruns = newListenerDetails.Underruns;
            Pointer = newListenerDetails.Pointer;
            InternalID = newListenerDetails.InternalID;

            updateDate = DateTimeOffset.UtcNow;
        }

        private void SetAddress(string address, ref string field)
        {
            // A null or empty address leaves the field as it is and skips both resolution and
            // lookup.
            if (string.IsNullOrEmpty(address)) return;

            if ((field != address && dnsName != address) || !lookupSuccess)
            {
                if (IsIP(address))
                {
                    field = address;
                }
                else if (address.Length > 0)
                {
                    // Text that is not a dotted IPv4 address is treated as a host name.
                    ResolveDNS(address, ref field);
                }

                // The lookup uses the field after resolution, so it runs on the resolved address,
                // or on the host name itself when nothing could be extracted.
                lookupSuccess = LookupMaxMindLocation(ref field);
            }
        }

        /// <summary>
        /// Resolves a host name and stores the first address whose text passes IsIP, since the list
        /// may hold non-IPv4 entries. The first entry is used only if the field is still null or
        /// empty afterwards. Any resolution exception is logged and handled by reading an address
        /// out of the host name.
        /// </summary>
        void ResolveDNS(string address, ref string field)
        {
            try
            {
                IPHostEntry client = Dns.GetHostEntry(address);
                if (client.AddressList.Length > 0)
                {
                    // Recorded before choosing an address so that SetAddress can recognise this
                    // host name on the next update.
                    dnsName = address;

                    foreach (IPAddress curr in client.AddressList)
                    {
                        if (IsIP(curr.ToString()))
                        {
                            field = curr.ToString();
                            break;
                        }
                    }

                    if (field == string.Empty || field == null)
                    {
                        field = client.AddressList[0].ToString();
                    }
                }
            }
            catch (Exception dnsEx)
            {
                Logger.Write(dnsEx, Logger.WARNING);
                // A failed lookup falls back to host names that carry the address in dashed form.
                ResolveIPFromPTR(address, ref field);
            }
        }

        void ResolveIPFromPTR(string address, ref string field)
        {
            string convertedIp = ConvertIpFromDashedPtr(address);

            // If no dashed address is found, the field receives the host name unchanged.
            field = convertedIp.Length > 0 ? convertedIp : address;
        }
        /// <summary>
        /// Convert time in seconds to hours, minutes or seconds
        /// </summary>
        /// <returns></returns>
        public string ConnectTimeAsString()
        {
            // ConnectTime is read as seconds. For example, 3725 gives "01h 02m 05s", 125 gives
            // "02m 05s" and 45 gives "45s". Hours come from TotalHours, so 90000 seconds give "25h
            // 00m 00s" rather than wrapping into days.
            TimeSpan ts = TimeSpan.FromSeconds(ConnectTime);

            if (ts.TotalHours >= 1)
                return string.Format("{0:00}h {1:D2}m {2:D2}s", (int)ts.TotalHours, ts.Minutes, ts.Seconds);

            if (ts.TotalMinutes >= 1)
                return string.Format("{0:D2}m {1:D2}s", ts.Minutes, ts.Seconds);

            return string.Format("{0:D2}s", ts.Seconds);
        }

        /// <summary>
        /// Returns string representation of the timezone provided by ClientTimeZoneInfo
        /// </summary>
        /// <returns>
        /// Timezone ID may vary. It is thus not safe to refer to it in code.
        /// To convert the string into a TimeZoneInfo variable, use TimeZoneOlsonInfo class.
        /// </returns>
        public string GetTimeZone()
        {
            // Empty when no lookup has created the zone info, including after deserialization.
            if (localTimeZone != null) return localTimeZone.PrimaryTimeZone;
            return "";
        }

        public string GetDayPart()
        {
            // Day-part bounds in client-local time; each part includes its start and excludes its
            // end.
            TimeSpan morning = new TimeSpan(6, 0, 0);
            TimeSpan midday = new TimeSpan(10, 0, 0);
            TimeSpan afternoon = new TimeSpan(15, 0, 0);
            TimeSpan evening = new TimeSpan(19, 0, 0);
            TimeSpan overnight = new TimeSpan(24, 0, 0);

            DateTimeOffset dtoNow = GetClientLocalTime();
            // MinValue is the marker from GetClientLocalTime for an unknown time zone.
            if (dtoNow.Equals(DateTimeOffset.MinValue)) return "Unknown";

            TimeSpan now = GetClientLocalTime().TimeOfDay;

            // Each part starts at its bound; times before 06:00 are "Overnight".
            if ((now >= morning) && (now < midday))
                return "Morning";
            if ((now >= midday) && (now < afternoon))
                return "Midday";
            if ((now >= afternoon) && (now < evening))
                return "Afternoon";
            // TimeOfDay is always below 24 hours, so this range covers everything from 19:00 to
            // midnight.
            if ((now >= evening) && (now < overnight))
                return "Evening";

            return "Overnight";
        }

        /// <summary>
        /// Retrieve DateTimeOffset local to the client based on UTC time and the client's timezone
        /// </summary>
        /// <returns>
        /// Returns DateTimeOffset.MinValue if no valid timezone is present.
        /// </returns>
        public DateTimeOffset GetClientLocalTime()
        {
            // Uses the current time on every call, not updateDate, so repeated calls advance with
            // the clock.
            DateTimeOffset utcNow = DateTimeOffset.UtcNow;

            if (clientTimeZoneInfo != null)
            {
                return TimeZoneInfo.ConvertTime(utcNow, clientTimeZoneInfo);
            }
            else
            {
                return DateTimeOffset.MinValue;
            }
        }

        /// <summary>
        /// Lookup the ip within the database GeoLiteCity.dat
        /// </summary>
        /// <param name="field">IP address</param>
        /// <returns></returns>
        bool LookupMaxMindLocation(ref string field)
        {
            try
            {
                // Opens the database file by a relative path on every lookup, so the path is
                // resolved against the process working directory; failing to open it is caught
                // below and reported as a failed lookup.
                LookupService lookup = new LookupService("GeoLiteCity.dat", LookupService.GEOIP_STANDARD);
                // A null field throws here, and the outer catch turns that into a false result.
                if (field.Length > 0)
                {

                    Location location;
                    try
                    {
                        location = lookup.getLocation(field);
                    }
                    finally
                    {
                        // Closed right after the query, also when getLocation throws.
                        lookup.close();
                    }

                    // A null location means the address has no entry in the database; the location
                    // fields are left untouched in that case.
                    if (location != null)
                    {
                        country_code = location.countryCode;
                        country_name = location.countryName;
                        region = location.region;
                        city = location.city;
                        postal_code = location.postalCode;
                        latitude = location.latitude;
                        longitude = location.longitude;
                        metro_code = location.metro_code;
                        area_code = location.area_code;
                        region_name = location.regionName;

                        // Time zone errors are caught separately so that a found location still
                        // reports success even if no client time zone can be set.
                        try
                        {
                            localTimeZone = new ClientTimeZoneInfo(location.latitude, location.longitude);

                            if (localTimeZone.GetZoneInfo())
                            {
                                // The zone ID found for the coordinates is converted to a
                                // TimeZoneInfo; a null result replaces any earlier zone, so
                                // client-local times become unknown.
                                clientTimeZoneInfo = TimeZoneOlsonInfo.OlsonTimeZoneToTimeZoneInfo(localTimeZone.PrimaryTimeZone);
                                if (clientTimeZoneInfo == null)
                                {
                                    Logger.Write(localTimeZone.PrimaryTimeZone + " does not exist as a olson timezone.");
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
                        Logger.Write(Logger.DEBUG, "IP Address {0} Not Found", field);
                        return false;
                    }
                }
                else
                {
                    lookup.close();
                    Logger.Write("No IP found.");
                    return false;
                }
            }
            catch (Exception e)
            {
                // Any failure, including opening the database, is logged at debug level and
                // reported as an unsuccessful lookup.
                Logger.Write(Logger.DEBUG, "Error on IP: {0} - {1}", field, e.Message);
                return false;
            }
        }

        static bool IsIP(string ipv4)
        {
            return (!string.IsNullOrEmpty(ipv4) && Regex.IsMatch(ipv4, @"\b((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$\b"));
        }

        /// <summary>
        /// Converts a Ip Address embedded in a domain from dashes to dots.
        /// Example: 192-168-2-1.domain.local => 192.168.2.1, with 192-168-2-1.domain.local being the input parameter.
        /// Example: reverse-192-168-2-1.domain.local => 192.168.2.1, with reverse-192-168-2-1.domain.local being the input parameter.
        /// </summary>
        /// <param name="reverseAddress">A IPv4 address embedded within a domain. Use dashes for the IP section.</param>
        /// <returns>Returns an IP address if found, otherwise it returns an empty string.</returns>
        string ConvertIpFromDashedPtr(string reverseAddress)
        {
            if (!string.IsNullOrEmpty(reverseAddress))
            {
                // Regex to match "XXX-XXX-XXX-XXX", where the groups should return a value between 0 and 255.
                var r = new Regex(@"\b((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\-){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b");
                Match m = r.Match(reverseAddress);

                if (m.Success)
                {
                    string dottedIp = m.Value.Replace('-', '.');
                    if (IsIP(dottedIp))
                    {
                        return dottedIp;
                    }
                }
            }
            return "";
        }

        internal bool Is(ListenerDetails newListenerDetails)
        {
            // Matches on InternalID when this listener has a non-empty one, otherwise on a
            // non-zero UID; a listener with neither never matches.
            return (InternalID.Length > 0 && newListenerDetails.InternalID == InternalID) || (UID > 0 && newListenerDetails.UID == UID);
        }

        internal void UpdateDetails(ListenerDetails newListenerDetails)
        {
            // Locks on the instance so that two updates cannot interleave their writes to the
            // shared address, DNS name and location state.
            lock (this)
            {
                // Goes through the same change check as construction, so an unchanged address
                // after a good lookup triggers no new DNS or database work.
                SetAddress(newListenerDetails.Address, ref ip);
                SetAddress(newListenerDetails.XForwardedFor, ref xff);

                // UID and InternalID are not replaced here, so the identity that Is relies on
                // stays as it was at construction.
                UserAgent = newListenerDetails.UserAgent;

                ConnectTime = newListenerDetails.ConnectTime;
                Underruns = newListenerDetails.Underruns;
                updateDate = DateTimeOffset.UtcNow;
            }
        }
    }
}
