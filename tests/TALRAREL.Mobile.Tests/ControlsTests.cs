// Tests of the base page and controls through the project's own pages: the layered page (talrarelBaseContentPage3)
// with its title bar, the required-field check, the switch, the lookup list and its search bar, the action alert; and the
// number inputs' errors, a custom icon and the endless animations, on their own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace TALRAREL.Mobile.Tests
{
    /// <summary>
    /// Tests do their UI work through Ui, so elements are built and changed on the main loop and
    /// queued follow-ups have run before an assertion reads them. Tests that need the app, its
    /// theme or its data start with NewProfilePage; the others only start the loop.
    /// </summary>
    public class ControlsTests
    {
        /// <summary>Runs <paramref name="action"/> on the app's UI thread, then waits until the app is idle, as the phone does.</summary>
        static T Ui<T>(Func<T> action)
        {
            // The result is taken on the loop, then the test waits for idle before returning it.
            // If idle is never reached, the assertion fails the test instead of letting later
            // checks read a half-updated tree.
            T result = MainLoop.Invoke(action);
            Assert.True(MainLoop.WaitIdle());
            return result;
        }

        /// <summary>
        /// Wraps the action as a Func that returns null, so both overloads share the same
        /// invoke-then-wait path.
        /// </summary>
        static void Ui(Action action) => Ui<object>(() => { action(); return null; });

        /// <summary>
        /// Pre-order, depth-first and lazy: the element comes first, then each logical child's
        /// subtree. Callers that need a fixed snapshot call ToList. A page holding a grid of two
        /// labels yields page, grid, label, label.
        /// </summary>
        internal static IEnumerable<Element> Tree(Element element) => new[] { element }.Concat(element.LogicalChildren.SelectMany(Tree));

        /// <summary>
        /// Null texts are dropped, so Contains and DoesNotContain compare only strings a label
        /// actually shows.
        /// </summary>
        static List<string> Texts(Page page) => Tree(page).OfType<Label>().Select(l => l.Text).Where(t => t != null).ToList();

        static void Tap(View view)
        {
            // The recognizers are copied before firing, so a handler that changes the list cannot
            // break the loop. Every tap recognizer on the view fires, not only the first.
            foreach (TapGestureRecognizer tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                tap.SendTapped(view);
        }

        /// <summary>A new "Add Profile" page (talrarelBaseContentPage3) of the app, on a fresh app-data folder.</summary>
        static talrarelAddEditProfile NewProfilePage()
        {
            MainLoop.Start();
            // The phone's own file system (the Droid IFileSystem) on a fresh app-data folder.
            Android.App.DeviceHost.DataDirectory = Path.Combine(Path.GetTempPath(), "talrarel-controls-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Android.App.DeviceHost.DataDirectory);
            DependencyService.Register<TALRAREL.Mobile.Droid.Services.talrarelFileSystem>();
            // The file system is registered and the connection reset before the app is built, so
            // the app starts on the new folder rather than one left by an earlier test.
            talrarelSystemDAL.ResetConnection();
            return Ui(() =>
            {
                // The app is constructed only when Application.Current is not already a
                // talrarelApp; repeated calls reuse it.
                if (!(Application.Current is talrarelApp))
                    new talrarelApp();
                return new talrarelAddEditProfile(null, null);
            });
        }

        [Fact]
        public void ProfilePage_IsBuiltWithItsTitleBarAboveItsFields()
        {
            talrarelAddEditProfile page = NewProfilePage();

            List<Element> tree = Tree(page).ToList();
            Assert.Equal("Add Profile - Voyager", page.PageTitle.Text);
            Assert.Contains(page.PageTitle, tree);
            Assert.Contains(page.PageIcon, tree);
            // The Profile entry must be both present in the tree and marked required.
            Assert.Contains(tree.OfType<talrarelEntry>(), entry => entry.Caption == "Profile" && entry.IsRequired);
            Assert.Contains(tree.OfType<talrarelButton>(), button => button.Text == "Save & Login");
        }

        [Fact]
        public void ProfilePage_SavedWithRequiredFieldsEmpty_ShowsTheFirstMissingField()
        {
            talrarelAddEditProfile page = NewProfilePage();
            talrarelButton save = Tree(page).OfType<talrarelButton>().Single(button => button.Text == "Save & Login");

            // Saving with every field empty must show the Profile message, and ValidateControls
            // must also report failure.
            Ui(() => save.SendClicked());
            Assert.Contains("Profile is a required field.", Texts(page));
            Assert.False(Ui(() => page.ValidateControls()));

            // Once Profile is filled, the next save reports URL instead, so each save names only
            // the first field still missing.
            Ui(() => Tree(page).OfType<talrarelEntry>().Single(entry => entry.Caption == "Profile").Text = "Office");
            Ui(() => save.SendClicked());
            Assert.Contains("URL is a required field.", Texts(page));
        }

        [Fact]
        public void Switch_TappedOnItsCaptionOrSetByCode_TogglesAndRaisesToggled()
        {
            MainLoop.Start();
            var toggles = new List<string>();
            talrarelSwitch biometric = Ui(() =>
            {
                var created = new talrarelSwitch { Caption = "Use Touch ID for authentication?", CaptionPosition = talrarelBaseInput.CaptionPositions.Left };
                // Each change is recorded as the string NewValue, which lets the expected order be
                // checked below.
                created.Toggled += (sender, e) => toggles.Add(e.NewValue);
                return created;
            });

            // Tapping the caption label turns the switch on, and setting IsToggled in code turns
            // it off. Both paths raise Toggled, giving "True" then "False", and Value follows as a
            // string.
            Ui(() => Tap(biometric.labelCaption));
            Assert.True(biometric.IsToggled);
            Ui(() => biometric.IsToggled = false);

            Assert.Equal(new[] { "True", "False" }, toggles);
            Assert.Equal("False", biometric.Value);
        }

        [Fact]
        public void Lookup_SearchBarFiltersTheListAndATappedRowBecomesTheValue()
        {
            talrarelAddEditProfile page = NewProfilePage();
            // Builds a tenant row whose hMy is the id and whose company and tenant names are the
            // searchable texts.
            CaldanexOneTenant Tenant(long id, string company, string name) => new CaldanexOneTenant { hMy = id, CompanyName = company, TenantName = name };
            talrarelLookup lookup = Ui(() => new talrarelLookup(page)
            {
                Title = "Company",
                Placeholder = "Select a company",
                DataSource = new List<ILookup> { Tenant(1, "Acme Corp", "acme"), Tenant(2, "Globex", "globex"), Tenant(3, "Initech", "initech") }
            });

            Ui(() => lookup.ShowLookupList());
            talrarelSearchBar search = Tree(page).OfType<talrarelSearchBar>().Single();
            ListView list = Tree(page).OfType<ListView>().Single();
            // All three rows are listed before any filter is applied.
            Assert.Equal(3, list.TemplatedItems.Count);

            // The upper-case "GLOB" still matches "Globex", so the filter ignores case.
            Ui(() => search.Text = "GLOB");
            Assert.Equal(new[] { "Globex" }, list.TemplatedItems.Select(cell => ((talrarelListView.ListViewItem)cell.BindingContext).LookupHeader));

            // Row 0 is counted in the filtered list, so the tap selects Globex, not Acme. Closing
            // the list also removes its search bar.
            Ui(() => list.NotifyRowTapped(0));
            Assert.Equal("Globex", lookup.Text);
            Assert.Empty(Tree(page).OfType<talrarelSearchBar>());

            // A row without a company name is searched by its tenant name.
            Ui(() => lookup.DataSource = new List<ILookup> { Tenant(4, null, "umbrella") });
            Ui(() => lookup.ShowLookupList());
            Ui(() => Tree(page).OfType<talrarelSearchBar>().Single().Text = "umb");
            // "umb" matches only through the tenant name "umbrella", leaving exactly one row.
            Assert.Single(Tree(page).OfType<ListView>().Single().TemplatedItems);
        }

        [Fact]
        public void Lookup_ClosedByATappedRowOrOutside_LeavesBackToThePage()
        {
            talrarelAddEditProfile page = NewProfilePage();
            talrarelLookup lookup = Ui(() => new talrarelLookup(page) { Title = "Company", DataSource = new List<ILookup> { new CaldanexOneTenant { hMy = 1, CompanyName = "Acme Corp", TenantName = "acme" } } });
            // The page is made to appear before the back-button checks, as it would on the phone.
            Ui(() => page.SendAppearing());

            Ui(() => lookup.ShowLookupList());
            Ui(() => Tree(page).OfType<ListView>().Single().NotifyRowTapped(0));
            // Back returning false shows that no popup was left for the page to close after the
            // row tap.
            Assert.False(Ui(() => page.SendBackButtonPressed()));

            Ui(() => lookup.ShowLookupList());
            // The first child of the popup grid is the area around the list; tapping it must close
            // the popup as a row tap does.
            Ui(() => Tap(((Grid)page.activePopups.Single()).Children[0]));
            Assert.False(Ui(() => page.SendBackButtonPressed()));
        }

        [Fact]
        public void TimePicker_TimePickedOnItsDialog_BecomesItsValueInItsFormat()
        {
            talrarelAddEditProfile page = NewProfilePage();
            // The main activity is launched so the picker's dialog has a host; the test then
            // presses OK on the most recently opened dialog.
            Android.App.DeviceHost.Launch<TALRAREL.Mobile.Droid.talrarelMainActivity>(new Android.Content.Intent("android.intent.action.MAIN"));
            talrarelTimePicker picker = Ui(() => new talrarelTimePicker { Caption = "Start", Format = "HH:mm", Time = new TimeSpan(14, 30, 0) });
            Ui(() => { Application.Current.MainPage = page; page.DisplayPopup(picker); });

            Ui(() => Tap(picker.CaptionLabelLayout));
            Ui(() => Android.App.DeviceHost.OpenDialogs.Last().Press("OK"));

            // OK keeps the preset 14:30, and the HH:mm format turns it into "14:30".
            Assert.Equal("14:30", picker.Value);
        }

        [Fact]
        public void ActionAlert_AnsweredByItsButtons_RunsTheChosenActionAndCloses()
        {
            talrarelAddEditProfile page = NewProfilePage();
            string answer = null;

            // Each button text is paired with its own action; the message must be shown before any
            // answer is given.
            Ui(() => page.DisplayActionAlert("Delete this profile?", ActionAlertTypes.Question, "YES", () => answer = "yes", "NO", () => answer = "no"));
            Assert.Contains("Delete this profile?", Texts(page));

            // Pressing NO must run only its action and remove the message from the page.
            Ui(() => Tree(page).OfType<talrarelButton>().Single(button => button.Text == "NO").SendClicked());
            Assert.Equal("no", answer);
            Assert.DoesNotContain("Delete this profile?", Texts(page));
        }

        [Fact]
        public void NumberInputs_AValueOutsideTheRangeOrNotANumber_IsAnError()
        {
            NewProfilePage();
            talrarelEntry entry = Ui(() => new talrarelEntry { Caption = "Offset", InputType = talrarelEntry.talrarelInputType.Number, MinValue = -10, MaxValue = 10 });
            // 20 lies outside -10..10, so the error names the caption and both bounds.
            Ui(() => entry.Text = "20");
            Assert.Contains("Offset: valid range is -10 - 10", entry.ErrorMessages);

            talrarelNumberRange range = Ui(() => new talrarelNumberRange { MinValue = 0, MaxValue = 100 });
            // The first value is valid and the second is not a number, so the error refers to the
            // second value.
            Ui(() => { range.TextFrom = "5"; range.TextTo = "x"; });
            Assert.Contains("Second value is not a number.", range.ErrorMessages);
        }

        [Fact]
        public void Icon_GivenACustomIconName_ShowsThatGlyph()
        {
            NewProfilePage();
            talrarelIcon icon = Ui(() => new talrarelIcon { CustomIcon = "md_Check_Box" });
            Assert.Equal("\ue834", icon.Layers[0].Text);
        }

        [Fact]
        public void Animations_StoppedWhileTheEnergySaverIsOn_EndTheirLoops()
        {
            MainLoop.Start();
            var animations = new talrarelAnimations();
            BoxView view = Ui(() => new BoxView());
            // Each call returns a task for a loop that runs until it is cancelled; the tasks are
            // kept so the test can wait on them.
            Task[] loops = Ui(() => new[] { animations.RotateContinously(view, Easing.Linear, 10), animations.StartBeatAnimation(view, 10), animations.StartBounce(view, Easing.Linear) });
            // Energy saver is switched on before the loops are cancelled. The finally block sets
            // it back to Off so this static setting cannot carry into other tests.
            Xamarin.Essentials.Battery.EnergySaverStatus = Xamarin.Essentials.EnergySaverStatus.On;
            try
            {
                Ui(() => { animations.CancelRotation(view); animations.StopBeatAnimation(view); animations.CancelBounce(view); });
            }
            finally
            {
                Xamarin.Essentials.Battery.EnergySaverStatus = Xamarin.Essentials.EnergySaverStatus.Off;
            }
            // WaitAll returns false if any loop is still running after 10 seconds, which fails the
            // test.
            Assert.True(Task.WaitAll(loops, TimeSpan.FromSeconds(10)));
        }
    }
}
