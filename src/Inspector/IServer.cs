/*
 * Declares the server contract used by stations and the states its statistics fetch moves through.
 * An IServer exposes address, credentials and admin flags, read-only stats mostly as strings,
 * listeners and history. Its methods refresh stats, check credentials, copy the server and act on
 * listeners, and OnListenerCallback notifies subscribers.
 */
using System;
using System.Collections.Generic;

namespace BrileDor.Inspector
{
    /// <summary>
    /// Progress of a server's stats fetch, as read through IServer.StatsState.
    /// </summary>
    public enum ServerStatsState
    {
        Awaiting,
        Connecting,
        Retrieving,
        Disconnected,
        Resting
    }

    public interface IServer
    {
        List<SerializableHashtable> HistoryList { get; }
        bool Playing { get; set; }
        ServerType Type { get; }
        string ResourceAddress { get; }
        List<IListener> Listeners { get; }
        float Uptime { get; }
        string Address { get; set; }
        string ServerTypeIdentifier { get; set; }
        string StatsUser { get; set; }
        string StatsPass { get; set; }
        string StatsPassPlain { get; set; }
        bool IsAdmin { get; set; }
        bool IsAdminCancelled { get; set; }
        string Version { get; }
        string Status { get; }
        bool Active { get; }
        ServerStatsState StatsState { get; }
        string ContentType { get; }
        string Bitrate { get; }
        bool Changed { get; }
        string Track { get; }
        string ListenerCount { get; }
        string FormatedListeners { get; }
        string MaxListeners { get; }
        string PeakListeners { get; }
        string Homepage { get; }
        /// <summary>
        /// A settable flag, so a server can be marked for removal while it is still held in lists.
        /// </summary>
        bool ToDelete { get; set; }
        Dictionary<string, string> GetAllAttributes();
        Dictionary<string, string> GetSummary();
        bool ContainsStat(string key);
        IServer Copy();
        bool VerifyCredentials(string user, string password);
        void UpdateStats();
        int GetListenerChange();
        List<string> GetListenerActions();
        /// <summary>
        /// The action is passed as an int, and the listener it applies to is passed alongside it.
        /// </summary>
        bool ListenerAction(IListener listener, int action);


        // Events
        event OnListenerUpdate OnListenerCallback;
    }
}
