/*
 * Groups a notifier with a Notifier.Conditions value, a start time and a thread.
 */
using System;
using BrileDor.Notifiers;

namespace BrileDor.Inspector {
    public struct NotifierThreadData {
        public Notifier? notifier;
        public Notifier.Conditions cond;
        public DateTime start;
        public System.Threading.Thread? thread;
    }
}
