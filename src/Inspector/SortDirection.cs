/*
 * Two-valued sort order: ascending (Asc) or descending (Desc).
 */
namespace BrileDor.Inspector {
    public enum SortDirection {
        Asc,
        Desc
    }
}
