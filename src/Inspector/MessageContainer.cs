/*
 * Pairs a brief summary with the full message text.
 */
namespace BrileDor.Inspector {
    public struct MessageContainer {
        public string brief;
        public string message;
    }
}
