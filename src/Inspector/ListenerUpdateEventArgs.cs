/*
 * Event data carrying an IListener and an integer action code, both set by the constructor and
 * left as public, writable fields.
 */
using System;

namespace BrileDor.Inspector
{
    public class ListenerUpdateEventArgs : EventArgs
    {
        public IListener Listener;
        public int Action;

        public ListenerUpdateEventArgs(IListener listener, int action)
        {
            this.Listener = listener;
            Action = action;
        }
    }

}
