/*
 * Holds only the fields that every notifier record shares: type name, station GUIDs, condition
 * flags and duplicate suppression.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace BrileDor.Notifiers
{
    public struct NotifierData
    {
        public string Type;
        public List<Guid> stationGuid;
        public bool[] conditions;
        public bool suppressDuplicates;
    }
}
