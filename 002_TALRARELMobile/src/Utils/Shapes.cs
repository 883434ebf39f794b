/*
 * Shape choices; Default is value 0 and comes before Circle and Square.
 */
namespace TALRAREL.Mobile.Utils {
    public enum Shapes {
        Default,
        Circle,
        Square
    }
}
