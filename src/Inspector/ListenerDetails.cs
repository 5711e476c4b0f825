namespace BrileDor.Inspector
{
    /// <summary>
    /// One listener as a server's stats sheet reports it, before it is matched to a Listener.
    /// InternalID or a non-zero UID is what later polls match it by.
    /// </summary>
    public struct ListenerDetails
    {
        public string Address;
        public ulong UID;
        public string UserAgent;
        public uint ConnectTime;
        public uint Underruns;
        public string InternalID;
        public uint Pointer;
        public string XForwardedFor;

        public ListenerDetails(string address, ulong uid, string userAgent, uint connectTime, uint underruns,
            string internalID, uint pointer, string xForwardedFor)
        {
            Address = address;
            UID = uid;
            UserAgent = userAgent;
            ConnectTime = connectTime;
            Underruns = underruns;
            InternalID = internalID ?? "";
            Pointer = pointer;
            XForwardedFor = xForwardedFor;
        }
    }
}
