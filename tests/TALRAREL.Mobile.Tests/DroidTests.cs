// Tests of the Android app (003) in process: the activity is started by the stand-in Android host (DeviceHost) on a
// fresh app-data folder, and the project's renderers, views and platform services run as the program joins them.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Droid;
using TALRAREL.Mobile.Droid.Renderers;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace TALRAREL.Mobile.Tests
{
    /// <summary>
    /// Starts the main activity in process on a fresh data folder and checks what the Android side
    /// sets up: the status bar height, entry renderers, the sign-in web view, database logging
    /// through the logs page, imports of shared profile files and the page slider. Launch resets
    /// the database connection, sets the folder, starts the activity and waits for idle. Show
    /// replaces the main page with one that holds the view, so the view is on screen and a renderer
    /// can be fetched for it. Each test calls Launch first and then reads native state through
    /// Platform.GetRenderer.
    /// </summary>
    public class DroidTests
    {
        static talrarelMainActivity Launch()
        {
            // The reset comes before the folder changes, so the database is reopened under the new
            // folder.
            talrarelSystemDAL.ResetConnection();
            DeviceHost.DataDirectory = Path.Combine(Path.GetTempPath(), "talrarel-droid-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DeviceHost.DataDirectory);
            var activity = DeviceHost.Launch<talrarelMainActivity>(new Intent("android.intent.action.MAIN"));
            // Waiting for idle lets the work that activity start-up posts to the UI thread finish
            // before any assert.
            Assert.True(MainLoop.WaitIdle());
            return activity;
        }

        static T Show<T>(Func<T> create) where T : View
        {
            T view = MainLoop.Invoke(() =>
            {
                T created = create();
                // Making the view the main page's content puts it on screen, which is when its
                // renderer is created.
                Xamarin.Forms.Application.Current.MainPage = new ContentPage { Content = created };
                return created;
            });
            Assert.True(MainLoop.WaitIdle());
            return view;
        }

        [Fact]
        public void OnCreate_SetsStatusBarHeightInDpFromDensity()
        {
            // At this density, 24 dp corresponds to 63 px (24 × 2.625).
            DeviceHost.Resources.DisplayMetrics.Density = 2.625f;
            // Zeroed first, so a value left by an earlier test cannot satisfy the assert.
            talrarelConfigurations.StatusBarHeight = 0;

            Launch();

            Assert.Equal(24, talrarelConfigurations.StatusBarHeight);
        }

        [Fact]
        public void BorderlessEntry_GetsNativeControlWithoutUnderline()
        {
            Launch();
            // The wrapper keeps its inner entry in the private baseEntry field, and the native
            // renderer belongs to that inner entry, so reflection is used to reach it.
            FieldInfo inner = typeof(talrarelEntry).GetField("baseEntry", BindingFlags.NonPublic | BindingFlags.Instance);
            // The second entry has no border type but is not borderless, which isolates
            // IsBorderLess as the setting that removes the underline.
            var layout = Show(() => new StackLayout { Children = { new talrarelEntry { IsBorderLess = true }, new talrarelEntry { BorderType = BorderTypes.None, IsBorderLess = false } } });

            // IsType fails the test if either inner entry is not rendered by
            // talrarelEntryRenderer.
            var renderers = layout.Children.Select(entry => Assert.IsType<talrarelEntryRenderer>(Platform.GetRenderer((VisualElement)inner.GetValue(entry)))).ToList();

            Assert.Null(renderers[0].Control.Background);
            Assert.NotNull(renderers[1].Control.Background);
        }

        [Fact]
        public void CaldanexOneView_RedirectToAppScheme_CompletesWithCode()
        {
            Launch();
            var viewer = Show(() => new talrarelCaldanexOneViewer { DomainName = "127.0.0.1", ClientID = "democlient" });
            // The renderer's Control is the native view that raises Completed and Error.
            var view = ((talrarelCaldanexOneViewerRenderer)Platform.GetRenderer(viewer)).Control;
            AuthenticatorCompletedEventArgs completed = null;
            view.Completed += (sender, e) => completed = e;

            MainLoop.Invoke(() =>
            {
                viewer.Authorize();
                // After Authorize, calling OnPageStarted directly with the redirect URL plus code
                // and state simulates the web view landing on the redirect.
                view.webViewClient.OnPageStarted(new Android.Webkit.WebView(view.Context), viewer.RedirectUrl + "?code=C0DE&state=S1", null);
            });

            Assert.True(completed.IsAuthenticated);
            // The code query value is passed through unchanged in Properties["code"].
            Assert.Equal("C0DE", completed.Properties["code"]);
        }

        [Fact]
        public void CaldanexOneView_ErrorFromSignInPage_RaisesErrorOnceWithDescription()
        {
            Launch();
            var viewer = Show(() => new talrarelCaldanexOneViewer { DomainName = "127.0.0.1", ClientID = "democlient" });
            var view = ((talrarelCaldanexOneViewerRenderer)Platform.GetRenderer(viewer)).Control;
            var errors = new System.Collections.Generic.List<string>();
            view.Error += (sender, e) => errors.Add(e.Message);

            MainLoop.Invoke(() =>
            {
                viewer.Authorize();
                var webView = new Android.Webkit.WebView(view.Context);
                // A sign-in page URL that carries an error description starts first, and then a
                // successful redirect finishes.
                view.webViewClient.OnPageStarted(webView, viewer.Authority + "login?error=access_denied&error_description=Nope", null);
                view.webViewClient.OnPageFinished(webView, viewer.RedirectUrl + "?code=C0DE&state=S1");
            });

            // Exactly one error, carrying error_description, is expected, so the later redirect
            // must not raise another one or complete.
            Assert.Equal(new[] { "Nope" }, errors);
        }

        [Fact]
        public void DatabaseLog_WrittenThroughIDBLogging_IsReadByLogsPageQuery_AndDeletedByTypeWhenEmailed()
        {
            Launch();

            // A WARNING goes to the database and is read back by type; the ERROR query below must
            // not return it.
            talrarelDatabaseLogging.LogMessage("disk full", talrarelDatabaseLogging.talrarelLogType.WARNING);

            Assert.Contains(new talrarelDatabaseLogDAL().GetLogs(talrarelDatabaseLogging.talrarelLogType.WARNING), log => log.LogDescription == "disk full");
            Assert.DoesNotContain(new talrarelDatabaseLogDAL().GetLogs(talrarelDatabaseLogging.talrarelLogType.ERROR), log => log.LogDescription == "disk full");

            // Emailed with "Delete Logs on Send" ticked, the logs of the type shown go, the others stay.
            talrarelDatabaseLogging.LogMessage("no route", talrarelDatabaseLogging.talrarelLogType.ERROR);
            // Selecting the type, ticking the checkbox and clicking Email Logs all run in one UI
            // call; the idle wait after it lets the send and delete finish before the queries run.
            MainLoop.Invoke(() =>
            {
                var logs = new talrarelLogsPage();
                Xamarin.Forms.Application.Current.MainPage = logs;
                var picker = ControlsTests.Tree(logs).OfType<talrarelPicker>().Single();
                picker.SelectedIndex = picker.Items.IndexOf("WARNING");
                ControlsTests.Tree(logs).OfType<talrarelCheckBox>().Single().IsChecked = true;
                ControlsTests.Tree(logs).OfType<talrarelButton>().Single(b => b.Text == "Email Logs").SendClicked();
            });
            Assert.True(MainLoop.WaitIdle());
            // Only the WARNING type shown in the picker is deleted, and the ERROR log stays.
            Assert.Empty(new talrarelDatabaseLogDAL().GetLogs(talrarelDatabaseLogging.talrarelLogType.WARNING));
            Assert.Contains(new talrarelDatabaseLogDAL().GetLogs(talrarelDatabaseLogging.talrarelLogType.ERROR), log => log.LogDescription == "no route");
        }
        [Fact]
        public void NewIntent_SharedProfileFile_ImportsItsProfiles()
        {
            var activity = Launch();
            string file = Path.Combine(DeviceHost.DataDirectory, "shared.tprof");
            // The file holds one connection profile with an alias, web share and database name.
            File.WriteAllText(file, "{\"ConnectionProfiles\":[{\"Alias\":\"HQ\",\"WebShare\":\"http://127.0.0.1:5000/webshare\",\"DatabaseName\":\"hq_live\"}]}");

            DeviceHost.DeliverNewIntent(activity, new Intent(Intent.ActionView, Android.Net.Uri.Parse("content://downloads" + file)));

            // Single means exactly one profile was imported, and the only profile is made the
            // default.
            var profile = Assert.Single(new talrarelConnectionProfileDAL().GetAllProfiles());
            Assert.Equal("hq_live", profile.DatabaseName);
            Assert.True(profile.IsDefault);
        }

        [Fact]
        public void NewIntent_FileSchemeProfile_IsNotImported()
        {
            var activity = Launch();
            string file = Path.Combine(DeviceHost.DataDirectory, "shared.tprof");
            File.WriteAllText(file, "{\"ConnectionProfiles\":[{\"Alias\":\"HQ\",\"WebShare\":\"http://127.0.0.1:5000/webshare\",\"DatabaseName\":\"hq_live\"}]}");

            DeviceHost.DeliverNewIntent(activity, new Intent(Intent.ActionView, Android.Net.Uri.FromFile(new Java.IO.File(file))));

            Assert.Empty(new talrarelConnectionProfileDAL().GetAllProfiles());
        }
        [Fact]
        public void PageSlider_IsShownOverThePageRendererAndRemovedWhenHidden()
        {
            Launch();
            var page = MainLoop.Invoke(() =>
            {
                var logs = new talrarelLogsPage();
                Xamarin.Forms.Application.Current.MainPage = logs;
                return logs;
            });
            Assert.True(MainLoop.WaitIdle());
            var pageRenderer = Assert.IsType<talrarelBaseContentPageRenderer>(Platform.GetRenderer(page));

            // The slider slides from bottom to top with a height of 200.
            MainLoop.Invoke(() => page.DisplayPageSlider(new Label { Text = "Choose" }, SliderOrientation.BottomToTop, sliderHeight: 200));
            var menuRenderer = Assert.IsType<talrarelSlideMenuViewRenderer>(Platform.GetRenderer(page.SlideMenu));

            Assert.True(page.SlideMenu.GetIsShown());
            // The menu's renderer is attached to the page's renderer, so it is drawn over the
            // page.
            Assert.Same(pageRenderer, menuRenderer.Parent);

            MainLoop.Invoke(() => page.HideMenu());

            Assert.False(page.SlideMenu.GetIsShown());
            // Hiding the menu detaches its renderer, leaving Parent null.
            Assert.Null(menuRenderer.Parent);
        }
    }
}
