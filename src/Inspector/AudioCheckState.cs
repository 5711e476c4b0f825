using System;

namespace BrileDor.Inspector {
    /// <summary>
    /// Enum to store the state of the AudioCheck
    /// </summary>
    public enum AudioCheckState {
        /// <summary>
        /// Indicated that the AirCheck has been JUST started
        /// The minute that has to pass before it starts analysing can be also the indication 
        /// to make a lock on the starting the tracking processes
        /// </summary>
        Starting,
        /// <summary>
        /// Indicates that the AirCheck is tracking correctly
        /// </summary>
        Started,
        /// <summary>
        /// Indicates that the actual Restart has been triggered but processes are still waiting for the AirCheckinterval, or have already ended
        /// </summary>
        Restarting,
        /// <summary>
        /// Indicates that the audio is being suppressed and has not returned yet to normal levels
        /// </summary>
        Stopping,
        /// <summary>
        /// Indicates that the Stopping timespan has already passed and the signal has been off and the service has Stopped.
        /// </summary>
        Stopped
    }
}
