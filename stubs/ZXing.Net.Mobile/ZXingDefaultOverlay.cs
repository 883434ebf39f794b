// Stand-in for ZXing.Net.Mobile.Forms: ZXingDefaultOverlay, the grid laid over the camera view: top text, bottom text and
// a flash button (shown when ShowFlashButton) whose Clicked raises FlashButtonClicked(button, e).
using System;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingDefaultOverlay : Grid
    {
        public delegate void FlashButtonClickedDelegate(Button sender, EventArgs e);

        readonly Label topText = new Label { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Start, AutomationId = "zxingDefaultOverlay_TopTextLabel" };
        readonly Label bottomText = new Label { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End, AutomationId = "zxingDefaultOverlay_BottomTextLabel" };
        readonly Button flash = new Button { Text = "Flash", IsVisible = false, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, AutomationId = "zxingDefaultOverlay_FlashButton" };

        public event FlashButtonClickedDelegate FlashButtonClicked;

        public ZXingDefaultOverlay()
        {
            flash.Clicked += (sender, e) => FlashButtonClicked?.Invoke(flash, e);
            Children.Add(topText);
            Children.Add(bottomText);
            Children.Add(flash);
        }

        /// <summary>
        /// Plain wrappers over child views here; the real overlay backs TopText, BottomText and
        /// ShowFlashButton with bindable properties, which bindings need.
        /// </summary>
        public string TopText { get => topText.Text; set => topText.Text = value; }
        public string BottomText { get => bottomText.Text; set => bottomText.Text = value; }
        public bool ShowFlashButton { get => flash.IsVisible; set => flash.IsVisible = value; }
    }
}
