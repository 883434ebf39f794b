// The app's jobs from its start, through the phone's own commands, against stubs/Server.
using System;
using Xunit;

namespace TALRAREL.Mobile.Tests
{
    /// <summary>
    /// Each test drives one Phone through text commands and asserts on the screen text that Do and
    /// Screen return. IClassFixture makes xUnit create one Server and hand the same instance to
    /// every test of this class.
    /// </summary>
    public class AppTests : IClassFixture<Server>
    {
        readonly Server server;

        public AppTests(Server server) => this.server = server;

        [Fact]
        public void StartsOnSignInOptions_AddsAProfileByHand_AndKeepsItAfterARestart()
        {
            // Declared outside the using block so the folder path outlives the first Phone and can
            // be given to the second one.
            string data;
            using (var phone = new Phone(server))
            {
                data = phone.DataFolder;
                // A phone started without a data folder has no saved profile, so the first screen
                // expected is the sign-in options page.
                Assert.Contains("page: Sign In Options", phone.Screen);
                Assert.Contains("page: Add Profile - Voyager", phone.Do("tap Manual Setup"));
                // Tapping save with every field still empty must keep the form open and show the
                // required-field message.
                Assert.Contains("Profile is a required field.", phone.Do("tap Save & Login"));
                phone.Do("type Profile = Main office");
                // The URL is built from the fixture's own address, so the login that follows
                // reaches the test Server.
                phone.Do($"type URL = {server.Url}/voyager");
                phone.Do("type Database = voyprod");
                phone.Do("type Server = db1");
                string login = phone.Do("tap Save & Login");
                Assert.Contains("page: Login", login);
                Assert.Contains("label: Main office", login);
                // The settings icon is tapped by its icon name; the sites list must show the URL
                // exactly as typed, so the profile was stored as entered.
                string sites = phone.Do("tap md_Settings");
                Assert.Contains("page: My Sites", sites);
                Assert.Contains($"label: {server.Url}/voyager", sites);
            }
            // A new Phone on the same data folder restarts the app on the saved data: the stored
            // profile must lead straight to Login and still carry its name.
            using (var again = new Phone(server, dataFolder: data))
            {
                Assert.Contains("page: Login", again.Screen);
                Assert.Contains("label: Main office", again.Screen);
            }
        }

        [Fact]
        public void MySites_DeletingTheLastSite_AfterItsConfirmation_GoesBackToSignInOptions()
        {
            // Starts with one saved profile, which is the last one, so deleting it empties the
            // list.
            using var phone = Phone.WithProfile(server);
            phone.Do("tap md_Settings");
            Assert.Contains("Are you sure you want to delete this profile?", phone.Do("tap talrarel_Delete"));
            // No must only dismiss the confirmation and keep the site, which is why delete is
            // tapped a second time.
            Assert.DoesNotContain("Are you sure", phone.Do("tap No"));
            phone.Do("tap talrarel_Delete");
            // With no profile left the app must return to the first screen.
            Assert.Contains("page: Sign In Options", phone.Do("tap Yes"));
        }

        [Fact]
        public void PasswordLogin_ReachesHome_AndAWrongPasswordIsDenied()
        {
            using var phone = Phone.WithProfile(server);
            phone.Do("type Username = jsmith");
            // A wrong password comes first to check the denial; the right one is then typed on the
            // same page without retyping the username.
            phone.Do("type Password = not-it");
            Assert.Contains("Access Denied. Invalid username or password.", phone.Do("tap Login"));
            phone.Do("type Password = Secret#1");
            // A successful login first offers biometric setup; answering No still reaches Home,
            // and Home then asks about biometric authentication again.
            Assert.Contains("Would you like to setup Fingerprint/Face recognition for login?", phone.Do("tap Login"));
            string home = phone.Do("tap No");
            Assert.Contains("page: Home", home);
            Assert.Contains("Use Fingerprint/Face recognition for authentication?", home);
        }

        [Fact]
        public void HomeMenu_OpensLogsAttachmentsSitesAndPhotos_AndLogsOut()
        {
            using var phone = Phone.OnHome(server);
            // The share command hands the app a .profile path inside the phone's data folder
            // before the menu checks begin.
            phone.Do("share " + System.IO.Path.Combine(phone.DataFolder, "none.profile"));
            Assert.Contains("page: Menu", phone.Do("menu"));
            Assert.Contains("page: Logs", phone.Do("tap Logs"));
            // The log type is set before mailing; the mail's attachment must be the log file under
            // files in the data folder.
            phone.Do("pick Log Type = ALL");
            Assert.Contains("attachments: " + System.IO.Path.Combine(phone.DataFolder, "files", "MobileAppLogs.log"), phone.Do("tap Email Logs"));
            phone.Do("menu");
            Assert.Contains("prompt: Attachments", phone.Do("tap Attachments"));
            // The attachments prompt is answered with a number, and the file listed must match it;
            // answering a different number later must not list this file.
            Assert.Contains("label: lease-101.txt", phone.Do("answer 101"));
            Assert.Contains("activity: android.intent.action.VIEW file://" + phone.DataFolder, phone.Do("tap lease-101.txt"));
            phone.Do("menu");
            phone.Do("tap Attachments");
            // Same prompt, another number: the file shown for the first number must be absent.
            Assert.DoesNotContain("lease-101.txt", phone.Do("answer 102"));
            phone.Do("menu");
            Assert.Contains("page: My Sites", phone.Do("tap My Sites"));
            phone.Do("menu");
            phone.Do("tap Home");
            phone.Do("tap md_Photo_Camera");
            string photo = System.IO.Path.Combine(phone.DataFolder, "photo.png");
            // Writes the image file that the camera command below hands to the app as the photo
            // taken.
            System.IO.File.WriteAllBytes(photo, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGM4YWQEAALyAS2saifrAAAAAElFTkSuQmCC"));
            // After the camera returns, the screen must show an image; tapping it opens a viewer
            // counting one photo of one.
            Assert.Contains("[image]", phone.Do("camera " + photo));
            Assert.Contains("label: Photo 1 of 1", phone.Do("tap image"));
            phone.Do("back");
            phone.Do("menu");
            // Logging out must return to Login with the login button, identified by its automation
            // id, shown again.
            string login = phone.Do("tap Log Out");
            Assert.Contains("page: Login", login);
            Assert.Contains("[button #acc_id_btn_login] Login", login);
        }

        [Fact]
        public void VoiceAssistant_SyncsItsActions_AndAsksTheFirstQuestionOfASpokenOne()
        {
            using var phone = Phone.OnHome(server);
            phone.Do("menu");
            Assert.Contains("label: What do you want to do?", phone.Do("tap Assistant"));
            // The mic tile is tapped twice before the first phrase and once before each later one;
            // say supplies the recognised words.
            phone.Do("tap acc_id_icontile_mic");
            phone.Do("tap acc_id_icontile_mic");
            string asked = phone.Do("say create work order");
            // The recognised phrase is echoed as a label, and the assistant asks for the first
            // field of that action.
            Assert.Contains("label: create work order", asked);
            Assert.Contains("label: Describe the problem.", asked);
            phone.Do("tap acc_id_icontile_mic");
            // The spoken description fills the first field, so the next question is about
            // priority.
            Assert.Contains("label: What priority? Low, Normal or High.", phone.Do("say the sink leaks"));
            phone.Do("tap acc_id_icontile_mic");
            string done = phone.Do("say High");
            // The last answer completes the action: the label lists both values in the order they
            // were asked, then the assistant asks for the next task.
            Assert.Contains("label: Create Work Order: BriefDesc = the sink leaks, Priority = High", done);
            Assert.Contains("label: What do you want to do next?", done);
        }

        [Fact]
        public void VoiceAssistant_SyncsAgain_AfterALogOutAndAnotherLogin()
        {
            // Sets up a second profile and logs in with another account first, so the login
            // checked later follows a log-out.
            using var phone = new Phone(server);
            phone.Do("tap Manual Setup");
            phone.Do("type Profile = Test office");
            phone.Do($"type URL = {server.Url}/voyagertest");
            phone.Do("type Database = voytest");
            phone.Do("type Server = db1");
            phone.Do("tap Save & Login");
            phone.Do("type Username = mlee");
            phone.Do("type Password = Welcome#2");
            phone.Do("tap Login");
            phone.Do("tap No");
            phone.Do("menu");
            // Log Out lands on Login for the same profile, where a second account logs in without
            // any new setup.
            Assert.Contains("page: Login", phone.Do("tap Log Out"));
            phone.Do("type Username = jsmith");
            phone.Do("type Password = Secret#1");
            phone.Do("tap Login");
            phone.Do("tap No");
            phone.Do("menu");
            phone.Do("tap Assistant");
            phone.Do("tap acc_id_icontile_mic");
            phone.Do("tap acc_id_icontile_mic");
            // The first question must still come after the second login, so the assistant's
            // actions were synced again for it.
            Assert.Contains("label: Describe the problem.", phone.Do("say create work order"));
        }

        [Fact]
        public void AddProfile_AliasRequiredUnderPlus_NoLongerBlocksTheSaveOncePlusIsUnticked()
        {
            using var phone = new Phone(server);
            phone.Do("tap Manual Setup");
            phone.Do("type Profile = Main office");
            phone.Do($"type URL = {server.Url}/voyager");
            // Ticking Plus makes the alias field required; the save is refused while it is ticked.
            phone.Do("tap Plus");
            Assert.Contains("Friendly Name (Alias) is a required field.", phone.Do("tap Save & Login"));
            // Unticking Plus must drop the alias rule, so the save succeeds with only the other
            // fields filled.
            phone.Do("tap Plus");
            phone.Do("type Database = voyprod");
            phone.Do("type Server = db1");
            Assert.Contains("page: Login", phone.Do("tap Save & Login"));
        }

        [Fact]
        public void RememberMe_Ticked_LogsInAgainAfterARestart_Unticked_DoesNot()
        {
            // Runs the same flow twice: credentials kept with Remember Me must survive the
            // restart, and without it they must not.
            foreach (bool remember in new[] { true, false })
            {
                string data;
                using (var phone = Phone.WithProfile(server))
                {
                    data = phone.DataFolder;
                    phone.Do("type Username = jsmith");
                    phone.Do("type Password = Secret#1");
                    if (!remember)
                        Assert.Contains("md_Check_Box_Outline_Blank", phone.Do("tap Remember Me"));
                    phone.Do("tap Login");
                    // Yes turns on biometric login, so Home is reached only after the finger match
                    // command.
                    phone.Do("tap Yes");
                    Assert.Contains("page: Home", phone.Do("finger match"));
                }
                // The using declaration disposes the restarted Phone at the end of each loop pass,
                // before the next pass starts.
                using var again = new Phone(server, dataFolder: data);
                if (remember)
                {
                    // With Remember Me the username is filled in after the restart and a
                    // fingerprint match alone reaches Home.
                    Assert.Contains("(Username): jsmith", again.Screen);
                    Assert.Contains("page: Home", again.Do("finger match"));
                }
                else
                    Assert.DoesNotContain("jsmith", again.Screen);
            }
        }

        [Fact]
        public void LoginInfoIcon_OpensTheInfoPage_AndBackReturnsToTheLogin()
        {
            using var phone = Phone.WithProfile(server);
            // The info icon on the login page opens the info page, and back must return to Login.
            string info = phone.Do("tap md_Info");
            Assert.Contains("page: talrarelInfoPage", info);
            Assert.Contains("label: TALRAREL Mobile ", info);
            Assert.Contains("page: Login", phone.Do("back"));
        }

        [Fact]
        public void PushNotificationSwitch_TurnsOnAndOff_AndIsKeptAfterARestart()
        {
            string data;
            using (var phone = Phone.OnHome(server))
            {
                data = phone.DataFolder;
                // Tapping the switch's label turns it on; the regex allows any whitespace between
                // the label and the switch state in the screen text.
                Assert.Matches(@"Receive push notifications\?\s+switch: on", phone.Do("tap Receive push notifications?"));
            }
            using var again = new Phone(server, dataFolder: data);
            again.Do("type Username = jsmith");
            again.Do("type Password = Secret#1");
            // After the restart the user logs in again and the switch must already read on; one
            // more tap turns it off.
            Assert.Matches(@"Receive push notifications\?\s+switch: on", again.Do("tap Login"));
            Assert.Matches(@"Receive push notifications\?\s+switch: off", again.Do("tap Receive push notifications?"));
        }

        [Fact]
        public void ForcedPasswordChange_ShowsThePopup_AndTheNewPasswordLogsIn()
        {
            using var phone = Phone.WithProfile(server);
            phone.Do("type Username = forced");
            phone.Do("type Password = Expired#3");
            // This account's login opens the change-password popup with the forced-change message
            // instead of going on.
            string popup = phone.Do("tap Login");
            Assert.Contains("label: Change Password", popup);
            Assert.Contains("Admin has forced a Password change. Please Reset your Password and Login again. Thank You.", popup);
            phone.Do("type Old Password = Expired#3");
            phone.Do("type New Password = Renewed#33");
            phone.Do("type Confirm New Password = Renewed#33");
            phone.Do("tap Change");
            // After Change the popup is gone and the new password is typed on the login page,
            // which must then offer biometric setup as a normal login does.
            phone.Do("type Password = Renewed#33");
            Assert.Contains("Would you like to setup Fingerprint/Face recognition for login?", phone.Do("tap Login"));
        }

        [Fact]
        public void CafeCompanyCode_ListsItsSites_AndAnImportedSiteLogsIn()
        {
            using var phone = new Phone(server);
            phone.Do("type Enter a Company Code = acmeproperties");
            // The near suffix picks the arrow next to the given label, since the sign-in page has
            // more than one such arrow icon.
            string sites = phone.Do("tap md_Keyboard_Arrow_Right near Cafe");
            Assert.Contains("page: Imported Sites", sites);
            Assert.Contains("label: Acme Voyager Test", sites);
            Assert.Contains($"label: {server.Url}/voyagertest", sites);
            phone.Do("tap Acme Voyager");
            // An imported site is chosen and confirmed with Done, which leads to its login page.
            phone.Do("tap Done");
            phone.Do("type Username = jsmith");
            phone.Do("type Password = Secret#1");
            phone.Do("tap Login");
            Assert.Contains("page: Home", phone.Do("tap No"));
        }

        [Fact]
        public void CaldanexOneTenant_SignsIn_ImportsItsProfiles_AndLogsIn()
        {
            using var phone = new Phone(server);
            phone.Do("type Enter Subdomain = acme");
            string imported = phone.Do("tap md_Keyboard_Arrow_Right near CaldanexOne");
            Assert.Contains("page: Imported Sites", imported);
            Assert.Contains("label: Voyager Test", imported);
            phone.Do("tap Voyager Prod");
            string login = phone.Do("tap Done");
            Assert.Contains("label: Voyager Prod", login);
            // Done logs in with the picked imported profile, so only the biometric question stands
            // between it and Home.
            Assert.Contains("page: Home", phone.Do("tap No"));

            using var typedInFull = new Phone(server);
            // A second phone types the full host instead of the short subdomain; both forms must
            // reach the imported sites.
            typedInFull.Do("type Enter Subdomain = acme.yardione.example");
            Assert.Contains("page: Imported Sites", typedInFull.Do("tap md_Keyboard_Arrow_Right near CaldanexOne"));
        }

        [Fact]
        public void ElevateLogin_PicksRoleAndDatabase_AndReachesHome()
        {
            // The extra argument makes the Phone start in another login flow, which asks for a
            // company domain and then offers role and database action sheets.
            using var phone = new Phone(server, "elevate");
            phone.Do("type Company Domain = acme.elevate.example");
            Assert.Contains("actionsheet: Role Selection", phone.Do("tap Next"));
            // Each action sheet is answered by its button text; picking a role opens the database
            // choice.
            Assert.Contains("actionsheet: Database Selection", phone.Do("answer Property Manager"));
            phone.Do("answer voyprod");
            Assert.Contains("page: Home", phone.Do("tap No"));
            string menu = phone.Do("menu");
            Assert.Contains("Log Out", menu);
            // This login flow keeps Log Out in the menu but leaves My Sites out.
            Assert.DoesNotContain("My Sites", menu);
        }

        [Fact]
        public void GalmeBexLogin_ReachesHome()
        {
            // Another login flow chosen by the Phone argument, taking an email-style username.
            using var phone = new Phone(server, "galmebex");
            phone.Do("type Username = manager@rent.example");
            phone.Do("type Password = Rent#123");
            phone.Do("tap Login");
            Assert.Contains("page: Home", phone.Do("tap No"));
            // As with the other flow, the menu here must not offer My Sites.
            Assert.DoesNotContain("My Sites", phone.Do("menu"));
        }
    }
}
