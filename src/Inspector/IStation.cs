/*
 * Declares the station contract: a named group of servers with shared listener figures, track,
 * history, audio level checking and notifiers. Callers reach servers through add, remove, delete
 * and lookup methods and through list copies. They watch audio through AirCheckStart and
 * AirCheckStop together with the AudioCheck states and decibel readings. Name, server, VU,
 * metadata and icon events report changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using BrileDor.Notifiers;

namespace BrileDor.Inspector
{
    public interface IStation
    {
        // Variables
        string Name { get; set; }
        string Origin { get; set; }
        Guid UniqueID { get; set; }
        /// <summary>
        /// AudioLastCheckStatus holds the preceding AudioCheckState and AudioCheckStatus the
        /// current one.
        /// </summary>
        AudioCheckState AudioLastCheckStatus { get; }
        AudioCheckState AudioCheckStatus { get; }
        float AudioDBMinLevel { get; set; }
        int AudioCheckInterval { get; set; }
        /// <summary>
        /// Exposed as the concrete Server type, while the methods below take and return IServer.
        /// </summary>
        List<Server> ServerList { get; }
        List<Notifier> NotificationList { get; set; }
        Image? Icon { get; }
        bool HasIcon { get; }
        bool Playing { get; }
        bool AutoRename { get; set; }
        int TrackCount { get; }
        TrackInfo? Track { get; }
        bool AudioCheckSuccess { get; }
        double AudioCheckSuccessDuration { get; }
        DateTime AudioCheckFailureStart { get; }
        double AudioCheckMaxSilenceTime { get; }
        double AudioDBRight { get; }
        double AudioDBLeft { get; }
        double AudioTriggeredDBRight { get; }
        double AudioTriggeredDBLeft { get; }
        uint ListenerHigh { get; }
        uint ListenerLow { get; }
        bool IsDisposed { get; }
        bool ToDelete { get; set; }
        int ServerCount { get; }
        int Listeners { get; }
        string FormatListeners { get; }
        bool AirCheckShouldRestart { get; }
        /// <summary>
        /// Null when the station has no primary server to report.
        /// </summary>
        IServer? PrimaryServer { get; }

        // Events
        event NameChangedEvent? OnNameChangedEvent;
        event ServerChangedEvent OnServerChange;
        event OnVUUpdate OnVUCallback;
        event OnMetaUpdate OnMetaCallback;
        event ImageReceivedEvent ImageReceived;

        // Methods
        IServer NewServer();
        IServer AddServer(string address);
        void Remove(IServer serverInst);
        void Remove(List<IServer> servers);
        void Delete(IServer serverInst);
        void Clear();
        void Play(IServer serverInst);
        void StopPlay(IServer serverInst);
        IServer First();
        IServer Last();
        /// <summary>
        /// Calling with no argument passes includeDeleted as false.
        /// </summary>
        List<IServer> GetServerListCopy(bool includeDeleted = false);
        HistoryItem[] GetHistoryListCopy();
        int GetHistoryListCount();
        void ClearHistoryList();
        IServer? GetServerByAddress(string uri);
        bool ServerExists(string uri);
        bool ServerExists(IServer serverCmp);
        void SetTrack(string track);
        void AirCheckStart();
        bool AirCheckStop();
        int GetActiveServersCount();
        List<string> GetInactiveServers();
        TrackInfo? GetTrack();
        int GetTrend();
        int GetListeners();
        IServer? GetLowListenerServer();
        void StatsLock();
        void StatsUnlock();
        void ServerStatsComplete();
    }
}
