/*
 * Pairs an optional station with an optional server; either field may be null.
 */
using BrileDor.Inspector;

namespace BrileDor.Inspector {
    public struct TaskInfo {
        public IStation? station;
        public IServer? server;
    }
}
