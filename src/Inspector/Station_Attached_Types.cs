/*
 * Keeps one process-wide list of stations behind a static lock, along with event-argument types
 * for station, icon and server-list events, and a helper that turns a playlist path into a station
 * name. Removal happens in two phases. Remove marks a station ToDelete and counts it as stale.
 * Delete, or CleanStaleStations, later disposes it and takes it out of the list, and Delete throws
 * unless Remove came first. Adds, removals, replacements and merges are reported through the
 * OnStationChanged delegate as an action code. Readers work on snapshot lists, and where the list
 * lock and a station lock are both held, the list lock is taken first.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;

#endregion

namespace BrileDor.Inspector
{
    /// <summary>
    ///     StationEventArgs provides the station related with an event.
    /// </summary>
    public class StationEventArgs : EventArgs
    {
        public StationEventArgs(IStation station, IServer server)
        {
            Station = station;
            Server = server;
        }

        public IStation Station { get; }
        public IServer Server { get; }
    }

    /// <summary>
    ///     StationFavIconEventArgs provides the station and icon related with an event.
    /// </summary>
    public class StationFavIconEventArgs : EventArgs
    {
        public StationFavIconEventArgs(IStation station, Image favicon)
        {
            Station = station;
            Icon = favicon;
        }

        public IStation Station { get; }
        public Image Icon { get; }
    }

    /// <summary>
    ///     StationServerListEventArgs provides the station and its servers related with an event.
    /// </summary>
    public class StationServerListEventArgs : EventArgs
    {
        public StationServerListEventArgs(IStation station, ReadOnlyCollection<IServer> servers)
        {
            Station = station;
            IServers = servers;
        }

        public IStation Station { get; }
        public ReadOnlyCollection<IServer> IServers { get; }
    }

    /// <summary>
    ///     StationList is the container for storing stations.
    /// </summary>
    [Serializable]
    public static class StationList
    {
        #region Constants

        /// <summary>
        /// Action codes passed as the third argument of OnStationChanged.
        /// </summary>
        public const int DELETE = 0;
        public const int ADD = 1;
        public const int EDIT = 2;

        #endregion

        #region Fields

        /// <summary>
        /// Set replaces this reference with the caller's list, which from then on is the live list.
        /// </summary>
        private static List<Station> stationLst = new List<Station>();

        /// <summary>
        /// A public delegate field, so any code can replace or clear the subscribers. Add,
        /// AddStation and Remove invoke it after the list lock is released. SetStation and
        /// MergeStations invoke it while the list lock is still held.
        /// </summary>
        public static StationChangedEvent OnStationChanged;

        #endregion


        #region Indexers

        /// <summary>
        /// Forwards reads to GetStation and writes to SetStation. The setter casts to Station, so
        /// assigning any other type throws InvalidCastException.
        /// </summary>
        public sealed class StationListIndexer
        {
            public object this[int key]
            {
                get => GetStation(key);
                set => SetStation(key, (Station)value);
            }
        }

        private static StationListIndexer Indexer;

        /// <summary>
        /// Each read builds a fresh indexer and stores it in Indexer. The indexer holds no state,
        /// so any instance behaves the same.
        /// </summary>
        public static StationListIndexer Values
        {
            get
            {
                lock (stationLst)
                {
                    Indexer = new StationListIndexer();
                    return Indexer;
                }
            }
        }

        #endregion

        #region Attributes

        public static int Count
        {
            get
            {
                lock (stationLst)
                {
                    return stationLst.Count;
                }
            }
        }

        /// <summary>
        /// Sums over a snapshot, locking each station while its ServerCount is read. A station with
        /// ToDelete set adds nothing.
        /// </summary>
        public static int ServerCount(bool includeDeleted = false)
        {
            var total = 0;
            foreach (var s in GetStationListCopy(includeDeleted))
                lock (s)
                {
                    if (!s.ToDelete) total += s.ServerCount;
                }

            return total;
        }

        /// <summary>
        /// Stations marked by Remove and not yet taken out by Delete. It is guarded by the list
        /// lock, and CleanStaleStations reads it to skip the scan when it is zero.
        /// </summary>
        private static uint _staleStationsCount = 0;

        public static bool StaleStationsExist
        {
            get
            {
                lock (stationLst)
                {
                    return _staleStationsCount != 0;
                }
            }
        }

        #endregion

        #region Copy

        /// <summary>
        /// The returned list is new, but it holds the same station objects, so changes made through
        /// it reach the live stations.
        /// </summary>
        public static List<IStation> GetStationListCopy(bool includeDeleted = false)
        {
            var newlist = new List<IStation>();
            lock (stationLst)
            {
                foreach (var station in stationLst)
                    if (!station.ToDelete || includeDeleted)
                        newlist.Add(station);
            }


            return newlist;
        }

        /// <summary>
        /// Builds its list from each station's Copy(includeDeleted) rather than from the live
        /// references.
        /// </summary>
        public static List<Station> ObjectCopy(bool includeDeleted = false)
        {
            var newlist = new List<Station>();
            lock (stationLst)
            {
                foreach (var station in stationLst)
                    if (!station.ToDelete || includeDeleted)
                        newlist.Add(station.Copy(includeDeleted));
            }

            return newlist;
        }

        #endregion


        #region Get Station Methods

        /// <summary>
        /// The Guid constructor throws FormatException for text that is not a GUID.
        /// </summary>
        public static IStation GetStationByUID(string stationId)
        {
            return GetStationByUID(new Guid(stationId));
        }

        /// <summary>
        /// Linear scan that also matches stations marked for deletion. It returns the first match,
        /// or null.
        /// </summary>
        public static IStation GetStationByUID(Guid stationId)
        {
            lock (stationLst)
            {
                foreach (var station in stationLst)
                    lock (station)
                    {
                        if (station.UniqueID == stationId) return station;
                    }
            }

            return null;
        }


        /// <summary>
        /// Gathers notifiers from stations not marked for deletion. The Contains check keeps each
        /// notifier once, in first-seen order.
        /// </summary>
        public static List<Notifiers.Notifier> NotifierList
        {
            get
            {
                var notifiers = new List<Notifiers.Notifier>();
                foreach (var s in GetStationListCopy())
                    lock (s)
                    {
                        foreach (var notifier in s.NotificationList)
                            if (!notifiers.Contains(notifier))
                                notifiers.Add(notifier);
                    }

                return notifiers;
            }
        }

        #endregion

        #region Add / Remove Stations

        /// <summary>
        /// The duplicate check skips stations marked for deletion. A new station may therefore
        /// share a UniqueID with a removed one until cleanup deletes it. The exception's Data
        /// carries the rejected item as Source and the existing station as Dest.
        /// </summary>
        public static void Add(Station item)
        {
            lock (stationLst)
            {
                foreach (var station in stationLst)
                    if (item.UniqueID == station.UniqueID && !station.ToDelete)
                    {
                        var argException = new ArgumentException(
                            "Duplicate station cannot be added.");
                        argException.Data.Add("Source", item);
                        argException.Data.Add("Dest", station);
                        throw argException;
                    }

                stationLst.Add(item);
            }

            OnStationChanged?.Invoke(item, null, ADD);
        }

        /// <summary>
        /// Finds a free name by appending a counter. If "New Station" and "New Station (2)" exist,
        /// the result is "New Station (3)". The name check and the insert use separate locks, and
        /// the UniqueID check in Add is bypassed.
        /// </summary>
        public static IStation AddStation(string name = "New Station", string Origin = "")
        {
            var newTestName = name;
            var i = 2;
            while (HasNamedStation(newTestName))
            {
                newTestName = string.Format("{0} ({1})", name, i);
                i++;
            }

            name = newTestName;
            var newStation = new Station(name, Origin);
            lock (stationLst)
            {
                stationLst.Add(newStation);
            }

            OnStationChanged?.Invoke(newStation, null, ADD);
            return newStation;
        }

        /// <summary>
        /// Only an absolute URI is accepted. The station is named after the address, with that
        /// address as its single server. Add can still throw on a duplicate UniqueID, and any other
        /// input returns null.
        /// </summary>
        public static IStation AddStationFromServer(string address)
        {
            if (Uri.TryCreate(address, UriKind.Absolute, out _))
            {
                var station = new Station(address, "");
                station.AutoRename = true;
                station.AddServer(address);
                Add(station);
                return station;
            }

            return null;
        }

        /// <summary>
        /// Only marks the station. It stays in the list and in Count, but default copies and name
        /// checks no longer see it.
        /// </summary>
        public static void Remove(IStation stationToRemove)
        {
            lock (stationToRemove)
            {
                stationToRemove.ToDelete = true;
            }

            lock (stationLst)
            {
                _staleStationsCount++;
            }

            OnStationChanged?.Invoke(stationToRemove, null, DELETE);
        }

        /// <summary>
        /// Requires ToDelete to be set; otherwise it throws. Only a Station instance is disposed
        /// and removed.
        /// </summary>
        public static void Delete(IStation stationToRemove)
        {
            lock (stationLst)
            {
                lock (stationToRemove)
                {
                    if (stationToRemove.ToDelete)
                    {
                        // deleting
                        if (stationToRemove is Station station)
                        {
                            station.Dispose();
                            stationLst.Remove(station);
                            _staleStationsCount--;
                        }
                    }
                    else
                    {
                        throw new ArgumentException("Station not Removed before Deleting.");
                    }
                }
            }
        }

        public static void Remove(List<IStation> stationsToRemove)
        {
            foreach (var refStation in stationsToRemove) Remove(refStation);
        }

        /// <summary>
        /// Uses a snapshot that includes marked stations so they can be found, then deletes each
        /// one under its own locks.
        /// </summary>
        public static void CleanStaleStations()
        {
            if (StaleStationsExist)
                foreach (var s in GetStationListCopy(true))
                    if (s.ToDelete)
                        Delete(s);
        }

        #endregion

        #region Mass Station Operations

        /// <summary>
        /// Disposes every station, including marked ones, without removing any from the list or
        /// raising events. An IStation that is not a Station throws on the cast.
        /// </summary>
        public static void Dispose()
        {
            foreach (var station in GetStationListCopy(true))
                ((Station)station).Dispose();
        }

        public static void Set(List<Station> stations)
        {
            // Clear marks every current station and raises a DELETE event for each before the
            // reference is swapped. An ADD event then follows for each new station.
            Clear();
            lock (stationLst)
            {
                stationLst = stations;
            }

            foreach (var s in stations)
                OnStationChanged?.Invoke(s, null, ADD);
        }

        /// <summary>
        /// Keeps only incoming stations whose UniqueID matches a current unmarked station, and
        /// gives each the current station's notification list. For example, with current A and B
        /// and incoming B' and C, the list gains B' carrying B's notifiers, and C is dropped. Add
        /// accepts B' because Clear has already marked B.
        /// </summary>
        public static void SetState(List<IStation> stateStations)
        {
            var backup = GetStationListCopy();
            Clear();
            foreach (var station in backup)
                foreach (var stStation in stateStations)
                    if (station.UniqueID == stStation.UniqueID)
                    {
                        stStation.NotificationList = station.NotificationList;
                        Add((Station)stStation);
                    }
        }

        public static void Clear()
        {
            foreach (var station in GetStationListCopy())
                Remove(station);
        }

        public static List<IStation> Copy(bool includeDeleted = false)
        {
            return GetStationListCopy(includeDeleted);
        }

        /// <summary>
        /// Prefixes "Copy of " until the name is free. If "Jazz" and "Copy of Jazz" both exist, the
        /// result is "Copy of Copy of Jazz". Stations added before a failure stay added.
        /// </summary>
        public static void CopyFrom(List<IStation> stations)
        {
            var remaining = new List<IStation>(stations);
            foreach (Station newStation in stations)
            {
                var oldName = newStation.Name;
                while (HasNamedStation(newStation.Name)) newStation.Name = string.Format("Copy of {0}", newStation.Name);
                try
                {
                    // The station is taken out of remaining after Add, so when Add throws, the
                    // list attached to the exception still holds that station. The stations left
                    // out of remaining are the ones that were already added.
                    Add(newStation);
                    remaining.Remove(newStation);
                }
                catch (ArgumentException ar)
                {
                    // The message uses the name from before renaming. The inner exception keeps
                    // the Source and Dest data from Add.
                    throw new ArgumentException(
                        string.Format(
                            "An exact copy of {0} already exists.  This station will be pasted as a new station.",
                            oldName), ar) { Data = { { "Remaining", remaining } } };
                }
            }
        }

        #endregion

        #region Station List Managers

        /// <summary>
        /// Indexes the raw list, so positions count marked stations too. A key at or past the end
        /// gives null.
        /// </summary>
        public static IStation GetStation(int key)
        {
            lock (stationLst)
            {
                if (stationLst.Count > key) return stationLst[key];
            }

            return null;
        }

        /// <summary>
        /// An out-of-range key is ignored without error. The old station is disposed under its own
        /// lock, and DELETE then ADD fire while the list lock is held. The replacement is not
        /// checked for a duplicate UniqueID or name.
        /// </summary>
        public static void SetStation(int key, Station value)
        {
            lock (stationLst)
            {
                if (stationLst.Count > key && key >= 0)
                {
                    var previousvalue = stationLst[key];
                    lock (previousvalue)
                    {
                        previousvalue.Dispose();
                    }

                    OnStationChanged?.Invoke(previousvalue, null, DELETE);
                    stationLst[key] = value;
                    OnStationChanged?.Invoke(value, null, ADD);
                }
            }
        }


        /// <summary>
        /// Disposed or marked stations are ignored, so their names can be reused. The comparison is
        /// exact and case-sensitive.
        /// </summary>
        public static bool HasNamedStation(string name)
        {
            lock (stationLst)
            {
                foreach (var station in stationLst)
                    if (!station.IsDisposed && !station.ToDelete)
                        if (station.Name == name)
                            return true;
            }

            return false;
        }

        /// <summary>
        /// Enumerable.Last throws InvalidOperationException on an empty list, and it can return a
        /// marked station.
        /// </summary>
        public static IStation Last()
        {
            lock (stationLst)
            {
                return stationLst.Last();
            }
        }

        #endregion

        #region Station Methods

        /// <summary>
        /// Forwards server-level changes to the same subscribers as station changes.
        /// </summary>
        public static void ServerEvent(IStation station, IServer server, int action)
        {
            OnStationChanged?.Invoke(station, server, action);
        }

        /// <summary>
        /// Returns the number of source servers skipped because the destination already had them.
        /// For example, a source with 3 servers, 1 of them already in the destination, adds 2 and
        /// returns 1. Servers are copied only when the destination is a Station, and every source
        /// is then marked with Remove.
        /// </summary>
        public static int MergeStations(List<IStation> stationSrcs, IStation stationDest)
        {
            if (stationSrcs.Count < 1)
                throw new ArgumentException("No station sources were specified");

            if (stationDest == null)
                throw new ArgumentException("No station destination was specified");

            if (stationSrcs.Contains(stationDest))
                throw new ArgumentException("Station Source cannot contain source destination");

            var result = 0;
            lock (stationLst)
            {
                var destStation = stationDest as Station;

                foreach (var sta in stationSrcs)
                {
                    foreach (var server in sta.GetServerListCopy())
                        if (destStation != null)
                        {
                            if (!destStation.ServerExists(server))
                                destStation.Add(server);
                            else
                                result++;
                        }

                    Remove(sta);
                }
            }

            return result;
        }

        #endregion

        /// <summary>
        /// The server argument is null for station-level changes.
        /// </summary>
        public delegate void StationChangedEvent(IStation station, IServer server, int action);
    }

    /// <summary>
    ///     Object to store server and station relation.
    /// </summary>
    public class PlaylistAttributes
    {
        /// <summary>
        /// Set from the file name by the constructor. ServerUrls starts empty for the caller to
        /// fill.
        /// </summary>
        public string StationName;
        public List<string> ServerUrls;

        public string FullFilePath { get; }

        public string FileName { get; }

        public string BaseFilePath { get; }

        public PlaylistAttributes(string _fullFilePath)
        {
            FullFilePath = _fullFilePath;
            // Backslashes become slashes so the last "/" splits both Windows paths and URLs.
            // FullFilePath keeps the original text, while BaseFilePath gets the normalized,
            // query-free form.
            var path = _fullFilePath.Replace("\\", "/");

            if (path.LastIndexOf("?", StringComparison.Ordinal) >= 0)
                path = path.Substring(0, path.LastIndexOf("?", StringComparison.Ordinal));


            BaseFilePath = path;
            // With no slash, LastIndexOf gives -1, so the name starts at 0 and is the whole path.
            FileName = path.Substring(path.LastIndexOf("/", StringComparison.Ordinal) + 1);
            // A file name with no dot is the station name as it is. For "a/b/Jazz.pls?x=1" the
            // query is cut first, giving FileName "Jazz.pls" and StationName "Jazz".
            StationName = FileName.LastIndexOf('.') < 0 ? FileName : FileName.Substring(0, FileName.LastIndexOf('.'));
            ServerUrls = new List<string>();
        }
    }
}
