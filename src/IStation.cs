using System;
using System.Collections.Generic;
using System.Windows.Forms;

using BrileDor.Properties;
using BrileDor.TrackInfoProviders;

namespace BrileDor
{
    public enum SortDirection { Asc, Desc };
    /// <summary>
    /// Transitional states (Starting, Restarting, Stopping) sit between the settled states Started
    /// and Stopped.
    /// </summary>
    public enum AudioCheckState { Starting, Started, Restarting, Stopping, Stopped };

    /// <summary>
    /// A history item use for store played tracks
    /// </summary>
    public struct HistoryItem
    {
        /// <summary>
        /// Time the track entry was recorded.
        /// </summary>
        public DateTime EntryDate;
        public TrackInfo Track;
        /// <summary>
        /// Listener count taken when the entry was recorded.
        /// </summary>
        public Int32 Listeners;
    }

    public struct MessageContainer
    {
        /// <summary>
        /// Short form of the message, kept beside the full text.
        /// </summary>
        public string brief;
        public string message;
    }

    /// <summary>
    /// Pairs a station with one of its servers so both travel as a single work item.
    /// </summary>
    public struct TaskInfo
    {
        public Station station;
        public Server server;
    }

    /// <summary>
    /// An internal structure that used for notifications
    /// </summary>
    internal struct BrileDorNotification
    {
        /// <summary>
        /// When false, the notice is not meant to be shown even though its fields may be filled.
        /// </summary>
        public bool showNotice;
        public string title;
        public string message;
        public string imageUrl;
        public string moreInfo;
    }

    /// <summary>
    /// Interface between application and Server-c and Station-c
    /// </summary>
    internal interface IStation
    {
        /// <summary>
        /// Create a new Server class instance
        /// </summary>
        /// <param name="lvItem">ListViewItem</param>
        Server NewStation(ListViewItem lvItem = null);

        /// <summary>
        /// Add a new Server class instance to the inner list
        /// </summary>
        void Add(Server serverInst);

        /// <summary>
        /// Remove a Server class instance from the list
        /// </summary>
        void Remove(Server serverInst);

        /// <summary>
        /// Clear the Server class inner list
        /// </summary>
        void Clear();

        /// <summary>
        /// Play  server with passing Server class instance
        /// </summary>
        void Play(Server serverInst);

        /// <summary>
        /// Stop play server with passing Server class instance
        /// </summary>
        void StopPlay(Server serverInst);

        /// <summary>
        /// Get the first item in the inner list
        /// </summary>
        Server First();

        /// <summary>
        /// Get the last item in the inner list
        /// </summary>
        Server Last();

        /// <summary>
        /// Remove array item by index support function
        /// </summary>
        T[] RemoveArrayItem<T>(T[] source, Int32 index);

        /// <summary>
        /// Get a copy of server inner list
        /// </summary>
        Server[] GetServerListCopy(bool includeDeleted = false);

        /// <summary>
        /// Get a copy of history inner list
        /// </summary>
        HistoryItem[] GetHistoryListCopy();

        /// <summary>
        /// Get total items in the inner history list 
        /// </summary>
        Int32 GetHistoryListCount();

        /// <summary>
        /// Clear the history list
        /// </summary>
        void ClearHistoryList();

        /// <summary>
        /// Get a Server class instance with the ListViewItem passed
        /// </summary>
        Server GetServerBylvItem(ListViewItem lvItem);

        /// <summary>
        /// Get a Server class instance with the address passed
        /// </summary>
        Server GetServerByAddress(string uri);

        /// <summary>
        /// Check if a server class instance is in the inner list
        /// </summary>
        bool ServerExists(string uri);

        /// <summary>
        /// Check if a Server class instance is in the inner list
        /// </summary>
        bool ServerExists(Server serverCmp);

        /// <summary>
        /// Used to set track metadata
        /// </summary>
        void SetTrack(string track);
    }

    /// <summary>
    /// Stations and notifier settings are stored together in one value, so a new list field belongs
    /// here to be kept with them.
    /// </summary>
    [Serializable]
    public struct StorageData
    {
        /// <summary>
        /// Any list may be null when nothing was assigned, so readers should check before use.
        /// </summary>
        public List<Station> stationLst;
        public List<Notifiers.MailNotifierData> mailNotifierDataLst;
        public List<Notifiers.FileNotifierData> fileNotifierDataLst;
        public List<Notifiers.WebNotifierData> webNotifierDataLst;
    }

    /// <summary>
    /// A local actions helper
    /// </summary>
    public enum ServerAction { DELETE, ADD, EDIT, PLAY, STOP };

    /// <summary>
    /// Internal structure for passing notifiers data into threads
    /// </summary>
    public struct NotifierThreadData
    {
        /// <summary>
        /// The notifier that the thread acts for.
        /// </summary>
        public BrileDor.Notifiers.Notifier notifier;
        public Notifiers.Notifier.Conditions cond;
        /// <summary>
        /// Start time of the notifier thread, kept so its running time can be measured.
        /// </summary>
        public DateTime start;
        /// <summary>
        /// Handle to the thread doing the notification, kept so it can be checked or joined.
        /// </summary>
        public System.Threading.Thread thread;
    }
}
