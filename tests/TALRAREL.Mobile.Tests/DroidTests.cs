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
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace TALRAREL.Mobile.Tests
{
    public class DroidTests
    {
        static talrarelMainActivity Launch()
        {
            talrarelSystemDAL.ResetConnection();
            DeviceHost.DataDirectory = Path.Combine(Path.GetTempPath(), "talrarel-droid-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DeviceHost.DataDirectory);
            var activity = DeviceHost.Launch<talrarelMainActivity>(new Intent("android.intent.action.MAIN"));
            Assert.True(MainLoop.WaitIdle());
            return activity;
        }

        static T Show<T>(Func<T> create) where T : View
        {
            T view = MainLoop.Invoke(() =>
            {
                T created = create();
                Application.Current.MainPage = new ContentPage { Content = created };
                return created;
            });
            Assert.True(MainLoop.WaitIdle());
            return view;
        }

        [Fact]
        public void OnCreate_SetsStatusBarHeightInDpFromDensity()
        {
            DeviceHost.Resources.DisplayMetrics.Density = 2.625f;
            talrarelConfigurations.StatusBarHeight = 0;

            Launch();

            Assert.Equal(24, talrarelConfigurations.StatusBarHeight);
        }

        [Fact]
        public void BorderlessEntry_GetsNativeControlWithoutUnderline()
        {
            Launch();
            FieldInfo inner = typeof(talrarelEntry).GetField("baseEntry", BindingFlags.NonPublic | BindingFlags.Instance);
            var layout = Show(() => new StackLayout { Children = { new talrarelEntry { IsBorderLess = true }, new talrarelEntry() } });

            var renderers = layout.Children.Select(entry => Assert.IsType<talrarelEntryRenderer>(Platform.GetRenderer((VisualElement)inner.GetValue(entry)))).ToList();

            Assert.Null(renderers[0].Control.Background);
            Assert.NotNull(renderers[1].Control.Background);
        }

        [Fact]
        public void CaldanexOneView_RedirectToAppScheme_CompletesWithCode()
        {
            Launch();
            var viewer = Show(() => new talrarelCaldanexOneViewer { DomainName = "127.0.0.1", ClientID = "democlient" });
            var view = ((talrarelCaldanexOneViewerRenderer)Platform.GetRenderer(viewer)).Control;
            AuthenticatorCompletedEventArgs completed = null;
            view.Completed += (sender, e) => completed = e;

            MainLoop.Invoke(() =>
            {
                viewer.Authorize();
                view.webViewClient.OnPageStarted(new Android.Webkit.WebView(view.Context), viewer.RedirectUrl + "?code=C0DE&state=S1", null);
            });

            Assert.True(completed.IsAuthenticated);
            Assert.Equal("C0DE", completed.Properties["code"]);
        }

        [Fact]
        public void DatabaseLog_WrittenThroughIDBLogging_IsReadByLogsPageQuery()
        {
            Launch();

            talrarelDatabaseLogging.LogMessage("disk full", talrarelDatabaseLogging.talrarelLogType.WARNING);

            Assert.Contains(new talrarelDatabaseLogDAL().GetLogs(talrarelDatabaseLogging.talrarelLogType.WARNING), log => log.LogDescription == "disk full");
            Assert.DoesNotContain(new talrarelDatabaseLogDAL().GetLogs(talrarelDatabaseLogging.talrarelLogType.ERROR), log => log.LogDescription == "disk full");
        }
    }
}
