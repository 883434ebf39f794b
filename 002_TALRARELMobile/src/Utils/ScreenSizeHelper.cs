/*
 * Shared static screen width and height, which read 0 until something assigns them.
 */
namespace TALRAREL.Mobile.Utils {
    public static class ScreenSizeHelper {
        public static double ScreenWidth;
        public static double ScreenHeight;
    }
}
