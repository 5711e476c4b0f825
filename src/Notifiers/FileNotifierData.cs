/*
 * Stored settings of a file notifier: the shared notifier fields plus a file list, protocol,
 * address, credentials and a key path.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace BrileDor.Notifiers
{
    public struct FileNotifierData
    {
        public string Type;
        public List<Guid> stationGuid;
        public bool[] conditions;
        public bool suppressDuplicates;

        public List<string> fileList;
        public string protocol;
        public string address;
        public string user;
        public string pass;
        public string keyPath;
    }
}
