using Xamarin.Forms;

namespace TALRAREL.Mobile.Views
{
    /// <summary>
    /// A popup registered by name in IPopupContainerPage.PopupViews and shown beside the control
    /// that names it through talrarelPopupViewAttached.Target.
    /// </summary>
    public class talrarelSlidePopupView : ContentView
    {
        /// <summary>
        /// The control the popup is shown beside.
        /// </summary>
        public VisualElement TargetControl { get; set; }

        public talrarelSlidePopupView()
        {
            // Starts white, as talrarelSlideMenuView does. A caller may set another colour after
            // construction.
            BackgroundColor = Color.White;
        }
    }
}
