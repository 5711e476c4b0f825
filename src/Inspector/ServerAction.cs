/*
 * Actions on a server: delete, add, edit, play or stop.
 */
namespace BrileDor.Inspector {
    public enum ServerAction {
        DELETE,
        ADD,
        EDIT,
        PLAY,
        STOP
    }
}
