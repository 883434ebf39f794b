/*
 * Three line styles; Dot is an alias that holds the same value as Dotted, which is 2.
 */
namespace TALRAREL.Mobile.Utils {
    public enum LineStyles {
        Solid,
        Dashed,
        Dotted,
        Dot = Dotted
    }
}
