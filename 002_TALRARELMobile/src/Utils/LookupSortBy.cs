/*
 * Sort choices for lookups: default, by header or by detail; Default is 0.
 */
namespace TALRAREL.Mobile.Utils {
    public enum LookupSortBy {
        Default,
        Header,
        Detail
    }
}
