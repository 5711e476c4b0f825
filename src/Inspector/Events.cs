using System;
using Un4seen.Bass.Misc;

namespace BrileDor.Inspector
{
    /// <summary>
    /// Tracks change events for the name of a server object.
    /// </summary>
    public class NameChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Public field carrying the new name; this class does not validate it.
        /// </summary>
        public string NewName;

        /// <summary>
        /// Initialize the event args wrapper object.
        /// </summary>
        /// <param name="newName">The new name of the server.</param>
        public NameChangedEventArgs(string newName)
        {
            NewName = newName;
        }
    }

    /// <summary>
    /// Notifies calls about changes in the network of Server objects.
    /// Constructor: serverInstance, actionTaken.
    /// </summary>
    public class ServerChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Handlers receive the interface rather than a concrete Server, together with the action
        /// taken on it.
        /// </summary>
        public IServer Server;
        public ServerAction ActionTaken;

        /// <summary>
        /// Construct the notification wrapper object.
        /// </summary>
        /// <param name="server">The instance of the station being spoken of.</param>
        /// <param name="actionTaken">The action taken upon the station.</param>
        public ServerChangedEventArgs(IServer server, ServerAction actionTaken)
        {
            Server = server;
            ActionTaken = actionTaken;
        }
    }

    /// <summary>
    /// MetaUpdateEventArgs
    /// </summary>
    public class MetaUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// The values for Reason are set by whoever raises the event; this class does not check
        /// them.
        /// </summary>
        public int Reason;          // "Why was I called?"
        public string Payload;              // "What happened?"

        /// <summary>
        /// Constructs the wrapper for the call.
        /// </summary>
        /// <param name="reason">The wrapper reasoning as to why the call is being made.</param>
        /// <param name="payload">Optional string content.</param>
        public MetaUpdateEventArgs(int reason, string payload)
        {
            Reason = reason;
            Payload = payload;
        }
    }

    /// <summary>
    /// Contains callback identifier and argument.
    /// </summary>
    public class VUUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// The meter instance is passed on as it is, so handlers read its current levels rather
        /// than a copy.
        /// </summary>
        public DSP_PeakLevelMeter Meter;

        /// <summary>
        /// Initializes the wrapper.
        /// </summary>
        /// <param name="meter"></param>
        public VUUpdateEventArgs(DSP_PeakLevelMeter meter)
        {
            Meter = meter;
        }
    }
}
