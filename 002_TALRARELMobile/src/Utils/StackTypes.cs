/*
 * Two stack layout kinds: Default, which is value 0, or Cell.
 */
namespace TALRAREL.Mobile.Utils {
    public enum StackTypes {
        Default,
        Cell
    }
}
