// The theme file that Theme.SetTheme loads, and the slide panel of talrarelBaseContentPage, run in the test process.
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Views;
using Xunit;

namespace TALRAREL.Mobile.Tests
{
    public class ThemeTests
    {
        class SliderTestPage : talrarelBaseContentPage
        {
        }

        /// <summary>The app on the phone's own file system (the Droid IFileSystem) and a fresh app-data folder.</summary>
        static void NewApp()
        {
            Android.App.DeviceHost.DataDirectory = Path.Combine(Path.GetTempPath(), "talrarel-theme-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Android.App.DeviceHost.DataDirectory);
            DependencyService.Register<TALRAREL.Mobile.Droid.Services.talrarelFileSystem>();
            talrarelSystemDAL.ResetConnection();
            new talrarelApp();
        }

        [Fact]
        public void TheAppsThemeFileGivesTheStyleTheControlsRead()
        {
            MainLoop.Start();
            MainLoop.Invoke(() =>
            {
                // the app's pages call Theme.SetTheme as they are made; it reads talrarelTheme.mss from the app's assembly
                NewApp();
                Theme.SetTheme();
            });

            Assert.True(Theme.IsInitialized);
            Assert.Equal("#2367B2", Theme.talrarelStyle.Variables.Colors.Primary);
            // named defaults of the style sheet are replaced by the variables
            Assert.Equal("#2367B2", Theme.talrarelStyle.Button.Primary.BackgroundColor);
            Assert.Equal(Color.FromHex("#212121"), Theme.GetColor(Theme.talrarelStyle.Text.DefaultValues.TextColor));
            Assert.Equal(16, double.Parse(Theme.talrarelStyle.Button.Primary.FontSize));
            Assert.Equal(new Thickness(10, 10, 10, 10), Util.GetThickness(Theme.talrarelStyle.ContentPage.DefaultValues.Padding));
            // a frame takes the input background and the divider colour of the theme
            var frame = MainLoop.Invoke(() => new TALRAREL.Mobile.Controls.talrarelFrame());
            Assert.Equal((Color.FromHex("#FFFFFF"), Color.FromHex("#BDBDBD")), (frame.BackgroundColor, frame.BorderColor));
        }

        [Fact]
        public void APopupWaitsUntilTheShownSlidePanelIsHidden()
        {
            MainLoop.Start();
            MainLoop.Invoke(() =>
            {
                NewApp();
                var page = new SliderTestPage();
                page.DisplayPopup(new Label { Text = "first" });
                var first = page.SlideMenu;
                Assert.Equal(SliderOrientation.BottomToTop, first.SliderOrientations);

                // the platform shows the panel through its drag gesture
                var gesture = new talrarelVerticalGesture(first, 1);
                gesture.LayoutShowStatus();
                page.DisplayPopup(new Label { Text = "second" });
                Assert.Same(first, page.SlideMenu);

                gesture.LayoutHideStatus();
                page.DisplayPopup(new Label { Text = "third" });
                Assert.NotSame(first, page.SlideMenu);
            });
        }
    }
}
