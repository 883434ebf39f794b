using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace TALRAREL.Mobile.Droid.Interfaces
{
    /// <summary>
    /// Hooks of a page renderer that a slider handler attaches to.
    /// </summary>
    public interface IPageRenderer
    {
        Action<ElementChangedEventArgs<Page>> OnElementChangedEvent { get; set; }
        /// <summary>
        /// Arguments follow Android's OnLayout: changed, left, top, right, bottom.
        /// </summary>
        Action<bool, int, int, int, int> OnLayoutEvent { get; set; }
        /// <summary>
        /// Arguments follow Android's OnSizeChanged: width, height, old width, old height.
        /// </summary>
        Action<int, int, int, int> OnSizeChangedEvent { get; set; }
    }
}
