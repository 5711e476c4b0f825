/*
 * Stored settings of a composer notifier: the shared type, station GUIDs, condition flags and
 * duplicate suppression. It adds output file, mode, header, payload and escaping options, and the
 * EscapeMode enum below has Double and Before.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace BrileDor.Notifiers
{
    public struct ComposerNotifierData
    {
        public string Type;
        public List<Guid> stationGuid;
        public bool[] conditions;
        public bool suppressDuplicates;

        public string fileName;
        public string fileMode;
        public string header;
        public string payload;
        public string escapeSearch;
        public string escapeMode;
        public string escapeSequence;
    }

    internal enum EscapeMode
    {
        Double,
        Before
    }
}
