// Stand-in for the phone, what a person does to it, one command a line:
//   screen                      show the screen again
//   tap <text|id|icon> [near <text>]   a button, icon, label or view with a tap gesture, list row, menu item, switch
//   type <field> = <text>       into an entry/editor/search bar found by its caption, placeholder or id
//   pick <field> = <item>       in a picker
//   answer <button>             the open alert, action sheet or native dialog
//   back                        the phone's back button
//   menu                        swipe from the left edge (opens the master-detail's menu)
//   camera <image file>         show an image to the camera (a scanner decodes it, else it is the photo taken)
//   finger match|nomatch|cancel answer the fingerprint sensor
//   say <words>                 speak to the listening microphone (the speech recogniser hears them)
//   permission <Name> <Granted|Denied>   the phone's answer for a permission (Camera, Media, StorageRead, ...)
//   open <uri>                  hand the activity an intent viewing a URI (a deep link)
//   share <file>                hand the activity a shared file (a content:// intent)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TALRAREL.Device
{
    public class Commands
    {
        readonly Screen screen;
        readonly Activity activity;

        public Commands(Screen screen, Activity activity)
        {
            this.screen = screen;
            this.activity = activity;
        }

        public void Execute(string line)
        {
            string verb = line.Split(' ')[0];
            string rest = line.Substring(verb.Length).Trim();
            switch (verb)
            {
                case "screen": break;
                case "tap": Tap(rest); break;
                case "type": Type(rest); break;
                case "pick": Pick(rest); break;
                case "answer": Answer(rest); break;
                case "back": Back(); break;
                case "menu": OpenMenu(); break;
                case "camera": Camera(Path.GetFullPath(rest)); break;
                case "finger": Finger(rest); break;
                case "say":
                    if (!TALRAREL.Mobile.Droid.Services.talrarelSpeechRecognizer.IsWaiting)
                        throw new CommandException("the microphone is not listening");
                    TALRAREL.Mobile.Droid.Services.talrarelSpeechRecognizer.Speak(rest);
                    break;
                case "permission":
                    string[] words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    Xamarin.Essentials.Permissions.DeviceAnswers[words[0]] = Enum.Parse<Xamarin.Essentials.PermissionStatus>(words[1], true);
                    break;
                case "open": DeviceHost.DeliverNewIntent(activity, new Intent(Intent.ActionView, Android.Net.Uri.Parse(rest))); break;
                case "share": DeviceHost.DeliverNewIntent(activity, new Intent(Intent.ActionView, Android.Net.Uri.Parse("content://files" + Path.GetFullPath(rest)))); break;
                default: throw new CommandException("unknown command: " + verb);
            }
        }

        /// <summary>A name as a person reads it: a required field's "*" is not part of its caption.</summary>
        static string Plain(string name) => name.Trim().Trim('*').Trim();

        static bool Matches(Element element, string name) =>
            Screen.Names(element).Any(n => !string.IsNullOrWhiteSpace(n) && string.Equals(Plain(n), Plain(name), StringComparison.OrdinalIgnoreCase));

        static IEnumerable<Element> Ancestors(Element element)
        {
            for (Element e = element.Parent; e != null && !(e is Page); e = e.Parent)
                yield return e;
        }

        void Tap(string name)
        {
            // "tap <thing> near <text>": the thing in the smallest part of the screen that holds both.
            int near = name.IndexOf(" near ", StringComparison.Ordinal);
            if (near > 0)
            {
                string thing = name.Substring(0, near).Trim(), text = name.Substring(near + 6).Trim();
                foreach (Element anchor in Screen.Visible().Select(v => v.element).Where(e => Matches(e, text)).Reverse())
                    foreach (Element part in Ancestors(anchor))
                        if (Descendants(part).FirstOrDefault(e => Matches(e, thing)) is Element target && TapOn(target))
                            return;
                throw new CommandException("nothing to tap: " + name);
            }
            // The thing on top wins: popups and sliders come last in reading order.
            foreach (Element element in Screen.Visible().Select(v => v.element).Where(e => Matches(e, name)).Reverse())
            {
                if (TapOn(element))
                    return;
            }
            throw new CommandException("nothing to tap: " + name);
        }

        static bool TapOn(Element element)
        {
            if (element is VisualElement ve && !ve.IsEnabled)
                throw new CommandException("not enabled: " + string.Join("/", Screen.Names(element)));
            switch (element)
            {
                case Button button: button.SendClicked(); return true;
                case Switch toggle: toggle.IsToggled = !toggle.IsToggled; return true;
                case CheckBox check: check.IsChecked = !check.IsChecked; return true;
            }
            foreach (Element e in new[] { element }.Concat(Ancestors(element)))
            {
                if (e is Cell cell && cell.Parent is ListView list)
                {
                    list.NotifyRowTapped(list.TemplatedItems.ToList().IndexOf(cell));
                    return true;
                }
                if (e is View view && Screen.Tappable(view))
                {
                    foreach (TapGestureRecognizer tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped(view);
                    return true;
                }
                if (e is Button button)
                {
                    button.SendClicked();
                    return true;
                }
            }
            // A caption beside the one thing of its row that can be tapped (the row's arrow icon, its button).
            foreach (Element row in Ancestors(element).Take(3))
            {
                var actions = Descendants(row).Where(d => d is Button || d is View v && Screen.Tappable(v)).ToList();
                if (actions.Count == 1)
                    return TapOn(actions[0]);
                if (actions.Count > 1)
                    break;
            }
            return false;
        }

        static (string name, string value) Split(string rest)
        {
            int eq = rest.IndexOf('=');
            if (eq < 0)
                throw new CommandException("expected: <field> = <value>");
            return (rest.Substring(0, eq).Trim(), rest.Substring(eq + 1).Trim());
        }

        /// <summary>The input found by its own names, an id of its composite, or the caption label beside it.</summary>
        static T FindInput<T>(string name) where T : View
        {
            var inputs = Screen.Visible().Select(v => v.element).ToList();
            var candidates = inputs.OfType<T>().ToList();
            T found = candidates.LastOrDefault(i => Matches(i, name));
            if (found != null)
                return found;
            foreach (T input in candidates.AsEnumerable().Reverse())
            {
                foreach (Element ancestor in Ancestors(input).Take(6))
                {
                    var below = Descendants(ancestor).ToList();
                    if (below.OfType<T>().Count() != 1)
                        break;
                    if (Matches(ancestor, name) || below.OfType<Label>().Any(l => Matches(l, name)))
                        return input;
                }
            }
            throw new CommandException("no field: " + name);
        }

        static IEnumerable<Element> Descendants(Element element)
        {
            foreach (Element child in Screen.Children(element))
            {
                if (child is VisualElement ve && !ve.IsVisible)
                    continue;
                yield return child;
                foreach (Element below in Descendants(child))
                    yield return below;
            }
        }

        void Type(string rest)
        {
            var (name, value) = Split(rest);
            View input;
            try { input = FindInput<InputView>(name); }
            catch (CommandException) { input = FindInput<SearchBar>(name); }
            if (!input.IsEnabled)
                throw new CommandException("not enabled: " + name);
            // A person puts the cursor in the field, types, and leaves it.
            input.Focus();
            switch (input)
            {
                case Entry entry: entry.Text = value; break;
                case Editor editor: editor.Text = value; break;
                case SearchBar search: search.Text = value; break;
            }
            input.Unfocus();
        }

        void Pick(string rest)
        {
            var (name, value) = Split(rest);
            Picker picker = FindInput<Picker>(name);
            var items = picker.ItemsSource != null ? picker.ItemsSource.Cast<object>().Select(i => i?.ToString()).ToList() : picker.Items.ToList();
            int index = items.FindIndex(i => string.Equals(i, value, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
                throw new CommandException($"no item {value} in {name}: {string.Join(", ", items)}");
            picker.SelectedIndex = index;
        }

        void Answer(string button)
        {
            if (Dialogs.Open.Count > 0)
                Dialogs.Open.Last().Answer(Dialogs.Open.Last().Buttons.FirstOrDefault(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase)) ?? button);
            else if (DeviceHost.OpenDialogs.Count > 0)
                DeviceHost.OpenDialogs.Last().Press(button);
            else
                Tap(button);
        }

        void Back()
        {
            Page main = Xamarin.Forms.Application.Current.MainPage;
            if (main.Navigation.ModalStack.Count > 0)
            {
                Page modal = main.Navigation.ModalStack.Last();
                if (!modal.SendBackButtonPressed())
                    main.Navigation.PopModalAsync();
            }
            else if (!main.SendBackButtonPressed())
                activity.Finish();
        }

        /// <summary>A swipe from the screen's left edge: opens the master-detail's menu.</summary>
        static void OpenMenu()
        {
            if (!(Xamarin.Forms.Application.Current.MainPage is MasterDetailPage masterDetail))
                throw new CommandException("no menu to open");
            masterDetail.IsPresented = true;
        }

        /// <summary>The camera sees an image: a scanner on screen decodes it, else it is the picture the app asked for.</summary>
        static void Camera(string image)
        {
            if (ZXing.Net.Mobile.Forms.ZXingScannerView.Active.Count > 0)
                ZXing.Net.Mobile.Forms.ZXingScannerView.ShowImage(image);
            else if (TALRAREL.Mobile.Droid.Services.talrarelCameraProvider.IsWaiting)
                TALRAREL.Mobile.Droid.Services.talrarelCameraProvider.Supply(image);
            else
                throw new CommandException("the camera is not on");
        }

        static void Finger(string answer)
        {
            switch (answer)
            {
                case "match": Plugin.Fingerprint.FingerprintSensor.Touch(true); break;
                case "nomatch": Plugin.Fingerprint.FingerprintSensor.Touch(false); break;
                case "cancel": Plugin.Fingerprint.FingerprintSensor.Cancel(); break;
                default: throw new CommandException("finger match|nomatch|cancel");
            }
        }
    }
}
