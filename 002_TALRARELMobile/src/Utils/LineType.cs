/*
 * Orientation of a line; an unset value reads as Vertical, which is 0.
 */
namespace TALRAREL.Mobile.Utils {
    public enum LineType {
        Vertical,
        Horizontal
    }
}
