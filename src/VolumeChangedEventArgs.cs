/*
 * Event data carrying one integer volume, fixed at construction.
 */
using System;

namespace BrileDor
{
    public class VolumeChangedEventArgs : EventArgs
    {
        public int Volume { get; private set; }

        public VolumeChangedEventArgs(int value)
        {
            Volume = value;
        }
    }
}
