// Tests of the shared helpers through the project's own callers: theme strings, the profile URL check,
// the import of a profile file into the connection profiles, the saved login's cookies and the string resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Resources;
using TALRAREL.Mobile.Utils;
using Xamarin.Forms;
using Xunit;

namespace TALRAREL.Mobile.Tests
{
    /// <summary>
    /// Each test that saves data first points the app at its own new data folder, so profiles and
    /// logins stored by one test are never read by another; tests run one at a time because these
    /// settings are static.
    /// </summary>
    public class UtilsTests
    {
        static void UseFreshAppFolder()
        {
            // The phone's own file system (the Droid IFileSystem) on a fresh app-data folder.
            Android.App.DeviceHost.DataDirectory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "talrarel-utils-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Android.App.DeviceHost.DataDirectory);
            DependencyService.Register<TALRAREL.Mobile.Droid.Services.talrarelFileSystem>();
            // The connection is reset last, once the new folder exists and the phone's file system
            // is registered, so the DALs that follow start from that folder.
            talrarelSystemDAL.ResetConnection();
        }

        [Fact]
        public void ThemeStrings_GiveColoursThicknessesShapesAndIcons()
        {
            // A percentage before the colour is read as its alpha: "40%#FF8000" gives red 255,
            // green 128, blue 0 and alpha 0.4. Components are compared rounded to whole bytes, and
            // alpha to four places, because Color keeps doubles.
            Color caption = Theme.GetColor("40%#FF8000");
            Assert.Equal((255, 128, 0, 0.4), ((int)Math.Round(caption.R * 255), (int)Math.Round(caption.G * 255), (int)Math.Round(caption.B * 255), Math.Round(caption.A, 4)));
            Assert.Equal(Color.White.MultiplyAlpha(0.5), Theme.GetColor("50%White"));
            Assert.Equal(Color.Default, Theme.GetColor(null));

            // Thickness strings are split on dots: four parts give left, top, right and bottom.
            // Two parts give horizontal then vertical, so "15.5" gives 15 left and right and 5 top
            // and bottom. One part gives all four sides.
            Assert.Equal(new Thickness(10, 30, 10, 10), "10.30.10.10".GetThickness());
            Assert.Equal(new Thickness(15, 5), Util.GetThickness("15.5"));
            Assert.Equal(new Thickness(8), Util.GetThickness("8"));

            Assert.Equal(Shapes.Circle, "circle".GetShape());
            // A null shape name falls back to Shapes.Default rather than failing.
            Assert.Equal(Shapes.Default, ((string)null).GetShape());

            Assert.Equal("\ue834", talrarelIcon.ToIconString(Util.GetEnum<IconSet>("md_Check_Box")));
            // GetEnum parses by the member's exact name, so a name that is not a member of the
            // enum throws ArgumentException.
            Assert.Throws<ArgumentException>(() => Util.GetEnum<LayeredIcons>("GalmeBexLogo_Border"));
            // Every IconSet member whose name starts with "layered_" must give the same icon
            // string as the LayeredIcons member named by the rest, so "layered_X" matches "X".
            foreach (IconSet layered in Enum.GetValues(typeof(IconSet)).Cast<IconSet>().Where(i => i.ToString().StartsWith("layered_")))
                Assert.Equal(talrarelIcon.ToIconString(Util.GetEnum<LayeredIcons>(layered.ToString().Substring("layered_".Length))), talrarelIcon.ToIconString(layered));
        }

        [Fact]
        public void ProfileUrlCheck_AcceptsHttpAndHttpsWebSharesOnly()
        {
            Assert.True(Util.IsURLValid("http://127.0.0.1:5080/voyager"));
            Assert.True("https://voyager.example.com/voyager".IsURLValid());
            // A bare name, a missing scheme, another scheme, a space in the host, an empty string
            // and null are all rejected. The bad value is passed as the message, so a failure
            // names it.
            foreach (string bad in new[] { "voyager", "127.0.0.1:5080/voyager", "ftp://host/voyager", "http://my host/voyager", "", null })
                Assert.False(Util.IsURLValid(bad), bad);
        }

        [Fact]
        public void ProfileFile_IsImportedIntoTheConnectionProfiles()
        {
            UseFreshAppFolder();
            string file = "{\"ConnectionProfiles\":[" +
                "{\"Alias\":\"Main\",\"WebShare\":\"http://127.0.0.1:5080/voyager\",\"DatabaseName\":\"live\",\"ID\":42}," +
                "{\"Alias\":\"Plus\",\"WebShare\":\"http://127.0.0.1:5080/voyagerplus\",\"DatabaseName\":\"live\"}," +
                "{\"Alias\":\"Broken\",\"WebShare\":\"not a url\",\"DatabaseName\":\"live\"}," +
                "{\"Alias\":\"NoCredential\",\"WebShare\":\"http://127.0.0.1:5080/voyager\",\"IsAdvancedSecurity\":true}]}";

            // Only the first two entries, which have a valid web share and a database name, are
            // imported. A second import of the same file adds none, so profiles already present
            // are skipped.
            Assert.Equal(2, Util.ImportProfiles(file));
            Assert.Equal(0, Util.ImportProfiles(file));

            List<ConnectionProfile> profiles = new talrarelConnectionProfileDAL().GetAllProfiles();
            Assert.Equal(new[] { "Main", "Plus" }, profiles.Select(p => p.Alias).ToArray());
            // The first imported profile becomes the default.
            Assert.Equal("Main", new talrarelConnectionProfileDAL().GetDefaultProfile().Alias);
            // The web share type follows the URL path, so the two paths give two types. Every
            // imported profile is set to QR code sign-in.
            Assert.Equal(new[] { WebshareTypes.Voyager, WebshareTypes.VoyagerPlus }, profiles.Select(p => p.WebShareType).ToArray());
            Assert.All(profiles, p => Assert.Equal(AuthenticationMethods.QRCode, p.AuthenticationMethod));
        }

        [Fact]
        public void SavedLogin_KeepsTheCaldanexOneCookies()
        {
            UseFreshAppFolder();
            // The cookies cover the Secure and HttpOnly flags and a path other than the root, so
            // the string form must keep each of them.
            CookieCollection cookies = new CookieCollection
            {
                new Cookie("session", "abc123", "/", "tenant.yardione.example") { Secure = true, HttpOnly = true },
                new Cookie("lang", "en", "/voyager", "127.0.0.1")
            };
            talrarelLoginInfoDAL dalLoginInfo = new talrarelLoginInfoDAL();
            dalLoginInfo.Save(new LoginInfo { UserName = "ann", CaldanexOneCookies = cookies.ToCookieString() });

            // The cookies go through the saved login and back, so the stored string must parse
            // into the same name, value, path, domain and flags.
            CookieCollection read = dalLoginInfo.GetLoginInfo().CaldanexOneCookies.ToCookieCollection();

            Assert.Equal(cookies.Select(c => (c.Name, c.Value, c.Path, c.Domain, c.Secure, c.HttpOnly)),
                         read.Select(c => (c.Name, c.Value, c.Path, c.Domain, c.Secure, c.HttpOnly)));
            // A null collection gives an empty string, and a null string gives an empty
            // collection, not an exception.
            Assert.Equal("", ((CookieCollection)null).ToCookieString());
            Assert.Empty(((string)null).ToCookieCollection());
        }

        [Fact]
        public void Resources_AreReadFromTheEmbeddedFile()
        {
            // The strings come from the .resources file embedded in FXResources' own assembly.
            Assert.Contains("TALRAREL.Mobile.Resources.FXResources.resources", typeof(FXResources).Assembly.GetManifestResourceNames());
            Assert.Equal("Imported Sites", FXResources.Settings_ImportedProfiles_Title);
            Assert.Equal("Invalid profile, Please select profile having valid Webshare.", FXResources.UserProfile_InvalidProfile_InvalidWebshare);
        }
    }
}
