/*
 * Names the upper or lower thumb; Upper is 0, so an unset value means Upper.
 */
namespace TALRAREL.Mobile.Utils {
    public enum Thumb {
        Upper,
        Lower,
    }
}
