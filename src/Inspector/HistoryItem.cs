/*
 * Serializable record of a track and a listener count, with the date of the entry.
 */
using System;

namespace BrileDor.Inspector {
    [Serializable]
    public struct HistoryItem {
        public DateTime EntryDate;
        public TrackInfo Track;
        public int Listeners;
    }
}
