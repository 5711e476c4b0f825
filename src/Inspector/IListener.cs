/*
 * Contract for one connected listener: connection data, counters such as underruns and connect
 * time, and geographic fields. It also has helpers that give connect time as text, time zone, day
 * part and the client's local time.
 */
using System;

namespace BrileDor.Inspector
{
    public interface IListener
    {
        /// <summary>
        /// Nullable, so a listener need not have a parent server.
        /// </summary>
        IServer? ParentServer { get; }
        string? Hostname { get; }
        string? XForwardedFor { get; }
        string? HostnameString { get; }
        string? UserAgent { get; set; }
        uint Underruns { get; set; }
        uint ConnectTime { get; set; }
        uint Pointer { get; set; }
        Guid UniqueID { get; }
        ulong UID { get; set; }
        string? CountryCode { get; }
        string? CountryName { get; }
        string? Region { get; }
        string? City { get; }
        string? PostalCode { get; }
        double Latitude { get; }
        double Longitude { get; }
        int MetroCode { get; }
        int AreaCode { get; }
        string? RegionName { get; }
        string? InternalID { get; set; }
        string? IP { get; }
        string? UpdateDate { get; }
        string? ClientTime { get; }
        string? LocationString { get; }
        string ConnectTimeAsString();
        string GetTimeZone();
        string GetDayPart();
        DateTimeOffset GetClientLocalTime();

    }
}
