// The camera and fingerprint jobs through the app's own pages from its start: adding a profile by scanning its QR code
// (Sign In Options → QR Code), the scanner's and the camera permission's messages, and the biometric login switch on Home.
using System;
using System.IO;
using Xunit;
using ZXing;
using ZXing.Common;
using ZXing.Rendering;

namespace TALRAREL.Mobile.Tests
{
    /// <summary>
    /// Drives the phone process against a server fixture shared by the class, sending commands and
    /// asserting on the screen text printed after each one. QR codes are fed as BMP files written
    /// into the phone's data folder and passed with "camera", and biometric results are sent with
    /// "finger match" or "finger cancel". The biometric tests start a second phone on the first
    /// one's data folder, so what persists across a restart can be checked.
    /// </summary>
    public class ScannerTests : IClassFixture<Server>
    {
        readonly Server server;

        /// <summary>
        /// xunit creates one Server for the class and passes it to each test instance.
        /// </summary>
        public ScannerTests(Server server) => this.server = server;

        /// <summary>A QR code of the text, written as a 24-bit BMP in the phone's folder, as a picture held up to the camera.</summary>
        static string QrImage(Phone phone, string text)
        {
            // A 240 × 240 QR code with a four-module margin; PixelData holds four bytes per pixel.
            PixelData qr = new BarcodeWriterPixelData { Format = BarcodeFormat.QR_CODE, Options = new EncodingOptions { Width = 240, Height = 240, Margin = 4 } }.Write(text);
            // BMP rows are padded to a multiple of four bytes: 240 × 3 = 720 needs none, while a
            // width of 241 gives 723, which rounds up to 724.
            int stride = (qr.Width * 3 + 3) & ~3;
            var bmp = new BinaryWriter(new MemoryStream());
            // File header: "BM", total size, a reserved zero and the pixel offset 54, which is
            // this 14-byte header plus the 40-byte info header.
            bmp.Write((byte)'B'); bmp.Write((byte)'M'); bmp.Write(54 + stride * qr.Height); bmp.Write(0); bmp.Write(54);
            // Info header: header size 40, width, height, one plane and 24 bits per pixel.
            bmp.Write(40); bmp.Write(qr.Width); bmp.Write(qr.Height); bmp.Write((short)1); bmp.Write((short)24);
            // No compression, the image size, 2835 pixels per metre on both axes, and no palette.
            bmp.Write(0); bmp.Write(stride * qr.Height); bmp.Write(2835); bmp.Write(2835); bmp.Write(0); bmp.Write(0);
            // A positive height means rows are stored bottom-up, so the last row is written first.
            for (int y = qr.Height - 1; y >= 0; y--)
            {
                for (int x = 0; x < qr.Width; x++)
                    bmp.Write(qr.Pixels, (y * qr.Width + x) * 4, 3);
                // Pads each row out to the stride.
                bmp.Write(new byte[stride - qr.Width * 3]);
            }
            // A unique name keeps several images for the same phone from overwriting each other.
            string path = Path.Combine(phone.DataFolder, "qr-" + Guid.NewGuid().ToString("N") + ".bmp");
            File.WriteAllBytes(path, ((MemoryStream)bmp.BaseStream).ToArray());
            return path;
        }

        [Fact]
        public void ScanningAProfileQrCode_ShowsItsFields_AndSaveAndLoginLogsInThroughIt()
        {
            using var phone = new Phone(server);
            // "near QR Code" picks the arrow icon that sits next to that label.
            Assert.Contains("Hold your phone up to the QR Code", phone.Do("tap md_Keyboard_Arrow_Right near QR Code"));
            // One connection profile whose web share points at the server, so the login after
            // saving reaches it.
            string json = "{\"ConnectionProfiles\":[{\"Alias\":\"Scanned office\",\"WebShare\":\"" + server.Url + "/voyager\",\"DatabaseName\":\"voyprod\",\"DatabaseServer\":\"db1\"}]}";
            string scanned = phone.Do("camera " + QrImage(phone, json));
            Assert.Contains("label: Scanned office", scanned);
            Assert.Contains($"label: WebShare : {server.Url}/voyager", scanned);
            Assert.Contains("label: Database Name : voyprod", scanned);
            string login = phone.Do("tap SAVE AND LOGIN");
            Assert.Contains("page: Login", login);
            Assert.Contains("label: Scanned office", login);
            phone.Do("type Username = jsmith");
            phone.Do("type Password = Secret#1");
            // The fingerprint-setup question only appears after a successful login through the
            // scanned profile.
            Assert.Contains("Would you like to setup Fingerprint/Face recognition for login?", phone.Do("tap Login"));
        }

        [Fact]
        public void GalmeBex_ACaldanexOneTenantQrCode_SignsInThroughCaldanexOne_AndReachesHome()
        {
            // Started with the "galmebex" login; a QR code with a tenant subdomain signs in
            // without further typing.
            using var phone = new Phone(server, "galmebex");
            phone.Do("tap md_Settings");
            phone.Do("tap Scan QR Code");
            string signedIn = phone.Do("camera " + QrImage(phone, "{\"TenantSubdomain\":\"acme\",\"CompanyName\":\"Acme\"}"));
            Assert.Contains("Would you like to setup Fingerprint/Face recognition for login?", signedIn);
            Assert.Contains("page: Home", phone.Do("tap No"));

            // A second phone types the subdomain in full instead of scanning and reaches the same
            // prompt.
            using var typedInFull = new Phone(server, "galmebex");
            typedInFull.Do("tap md_Settings");
            typedInFull.Do("type Enter Subdomain = Acme.YardiOne.example");
            Assert.Contains("Would you like to setup Fingerprint/Face recognition for login?", typedInFull.Do("tap md_Keyboard_Arrow_Right near OR"));
        }

        [Fact]
        public void AQrCodeOfOtherText_IsAnInvalidQrCode()
        {
            using var phone = new Phone(server);
            phone.Do("tap md_Keyboard_Arrow_Right near QR Code");
            // Text that is not a profile is rejected, the scanner stays open and no save button
            // appears.
            string screen = phone.Do("camera " + QrImage(phone, "https://example.com"));
            Assert.Contains("Invalid QR Code. Please scan a valid QR Code.", screen);
            Assert.Contains("Hold your phone up to the QR Code", screen);
            Assert.DoesNotContain("SAVE AND LOGIN", screen);
        }

        [Fact]
        public void ARefusedCameraPermission_KeepsSignInOptions_WithThePermissionMessage()
        {
            using var phone = new Phone(server);
            // The denial is set before the tap, so the permission request that the tap triggers is
            // refused.
            phone.Do("permission Camera Denied");
            string screen = phone.Do("tap md_Keyboard_Arrow_Right near QR Code");
            Assert.Contains("page: Sign In Options", screen);
            Assert.Contains("The App requires camera permission to scan the QRCode. Please grant the permission and try again.", screen);
        }

        [Fact]
        public void BiometricSwitch_AMatchingFingerTurnsFingerprintLoginOn()
        {
            string data;
            // The using block disposes the first phone, sending quit, before the second phone
            // opens the same data folder.
            using (var phone = Phone.OnHome(server))
            {
                data = phone.DataFolder;
                phone.Do("tap Use Fingerprint/Face recognition for authentication?");
                string on = phone.Do("finger match");
                Assert.Contains("switch: on", on);
                Assert.Contains("You can now login to your account using Fingerprint/Face recognition.", on);
            }
            using var again = new Phone(server, dataFolder: data);
            // After the restart, the login screen shows the fingerprint icon, and a matching
            // finger goes straight to Home.
            Assert.Contains("[icon #acc_id_icon_biometric] md_Fingerprint", again.Screen);
            string home = again.Do("finger match");
            Assert.Contains("page: Home", home);
            Assert.Contains("switch: on", home);
        }

        [Fact]
        public void BiometricSwitch_ACancelledFingerLeavesItOff()
        {
            string data;
            using (var phone = Phone.OnHome(server))
            {
                data = phone.DataFolder;
                // The tap turns the switch on while the finger prompt is pending; a cancelled
                // finger turns it back off without an error.
                Assert.Contains("switch: on", phone.Do("tap Use Fingerprint/Face recognition for authentication?"));
                string cancelled = phone.Do("finger cancel");
                Assert.DoesNotContain("error:", cancelled);
                Assert.Contains("switch: off", cancelled);
                Assert.Contains("authentication has now been disabled.", cancelled);
            }
            using var again = new Phone(server, dataFolder: data);
            // With biometric login off, the restart stays on Login with no fingerprint icon.
            Assert.Contains("page: Login", again.Screen);
            Assert.DoesNotContain("md_Fingerprint", again.Screen);
        }
    }
}
