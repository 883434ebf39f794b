/*
 * Four slider directions valued 0 to 3 in order, with TopToBottom as 0.
 */
using System;

namespace TALRAREL.Mobile.Views {
    [Flags]
    public enum SliderOrientation {
        TopToBottom,
        BottomToTop,
        LeftToRight,
        RightToLeft
    }
}
