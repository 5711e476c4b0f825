/*
 * Stored settings of a web notifier: the shared notifier fields plus address, method as an int,
 * credentials, payload with content type, and flags for TLS 1.2 and for certificate checking.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace BrileDor.Notifiers
{
    public struct WebNotifierData
    {
        public string Type;
        public List<Guid> stationGuid;
        public bool[] conditions;
        public bool suppressDuplicates;

        public string address;
        public int method;
        public string user;
        public string pass;
        public string payload;
        public string contentType;
        public bool cipherTLS12;
        public bool disableSSLVerification;
    }
}
