// Stand-in for the phone, its screen: walks what is on screen (the page on top, its open menu, popups and dialogs) and prints it as
// text, one thing a line; finds things by their text or id for the commands. It prints only what it reads from the app.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TALRAREL.Device
{
    public class Screen
    {
        int toastsShown, emailsShown, activitiesShown;
        Xamarin.Forms.Application watched;
        readonly HashSet<Element> layers = new HashSet<Element>(), printedLayers = new HashSet<Element>();
        readonly List<string> shown = new List<string>();

        /// <summary>Follows the layers that the app lays over its pages (a toast, a popup). One that the app takes away again before any
        /// screen showed it (a toast, on a slow or busy machine) is printed with the next screen, as "shown: ...". Runs on the UI thread.</summary>
        public void Watch()
        {
            if (Xamarin.Forms.Application.Current == null || Xamarin.Forms.Application.Current == watched)
                return;
            watched = Xamarin.Forms.Application.Current;
            layers.UnionWith(Tree(watched).Where(IsLayer));
            watched.DescendantAdded += (s, e) => { if (IsLayer(e.Element)) layers.Add(e.Element); };
            watched.DescendantRemoved += (s, e) =>
            {
                // The layer itself is taken away (not the page that holds it).
                if (e.Element.Parent == null && layers.Remove(e.Element) && !printedLayers.Remove(e.Element))
                    shown.AddRange(Walk(e.Element, 0).Select(item => Describe(item.Item1)).Where(line => line != null));
            };
        }

        static IEnumerable<Element> Tree(Element element) => element.LogicalChildren.SelectMany(Tree).Prepend(element);

        /// <summary>A view in the layout that is a page's content.</summary>
        static bool IsLayer(Element element)
        {
            if (!(element.Parent is Layout layout))
                return false;
            for (Element parent = layout.Parent; parent != null; parent = parent.Parent)
                if (parent is ContentPage page)
                    return page.Content == layout;
            return false;
        }

        /// <summary>The page on top: the modal page, else the current page of the navigation (or master-detail) stack.</summary>
        public static Page TopPage
        {
            get
            {
                Page page = Xamarin.Forms.Application.Current?.MainPage;
                if (page == null)
                    return null;
                if (page.Navigation.ModalStack.Count > 0)
                    page = page.Navigation.ModalStack.Last();
                return Unwrap(page);
            }
        }

        static Page Unwrap(Page page)
        {
            while (true)
            {
                if (page is MasterDetailPage md)
                    page = md.IsPresented ? md.Master : md.Detail;
                else if (page is NavigationPage nav && nav.CurrentPage != null)
                    page = nav.CurrentPage;
                else
                    return page;
            }
        }

        /// <summary>Every visible element on screen, in reading order, with its depth.</summary>
        public static IEnumerable<(Element element, int depth)> Visible()
        {
            Page page = TopPage;
            if (page == null)
                yield break;
            foreach (var item in Walk(page, 0))
                yield return item;
        }

        static IEnumerable<(Element, int)> Walk(Element element, int depth)
        {
            if (element is VisualElement ve && !ve.IsVisible)
                yield break;
            yield return (element, depth);
            foreach (Element child in Children(element))
                foreach (var item in Walk(child, depth + 1))
                    yield return item;
        }

        public static IEnumerable<Element> Children(Element element)
        {
            switch (element)
            {
                case ContentPage page:
                    // Its content, or the control template (title bar and all) that presents it.
                    foreach (Element child in page.LogicalChildren)
                        yield return child;
                    // The slider the page shows over itself (action alerts, popups, attachments).
                    if (page is TALRAREL.Mobile.Views.talrarelBaseContentPage basePage && basePage.SlideMenu?.GetIsShown?.Invoke() == true)
                        yield return basePage.SlideMenu;
                    break;
                case ContentPresenter presenter:
                    if (presenter.Content != null) yield return presenter.Content;
                    break;
                case ScrollView scroll:
                    if (scroll.Content != null) yield return scroll.Content;
                    break;
                case ContentView view:
                    if (view.Content != null) yield return view.Content;
                    break;
                case ListView list:
                    foreach (Cell cell in list.TemplatedItems)
                        yield return cell;
                    break;
                case ViewCell cell:
                    if (cell.View != null) yield return cell.View;
                    break;
                case Layout<View> layout:
                    foreach (View child in layout.Children.ToList())
                        yield return child;
                    break;
            }
        }

        public string Print()
        {
            var text = new StringBuilder();
            Page page = TopPage;
            if (page == null)
                return "(no page)";
            text.AppendLine("page: " + (string.IsNullOrWhiteSpace(page.Title) ? page.GetType().Name : page.Title));
            foreach (var (element, depth) in Visible())
            {
                if (layers.Contains(element))
                    printedLayers.Add(element);
                string line = Describe(element);
                if (line != null)
                    text.AppendLine(new string(' ', Math.Min(depth, 12)) + line);
            }
            foreach (string line in shown)
                text.AppendLine("shown: " + line);
            shown.Clear();
            foreach (PendingDialog dialog in Dialogs.Open)
                text.AppendLine($"{dialog.Kind}: {dialog.Title} | {dialog.Message} [{string.Join("] [", dialog.Buttons)}]");
            foreach (AlertDialog dialog in DeviceHost.OpenDialogs)
                text.AppendLine($"dialog: {dialog.Title} | {dialog.Message} [{string.Join("] [", dialog.ButtonTexts)}]");
            foreach (var (intent, _) in DeviceHost.StartedActivities.Skip(activitiesShown))
            {
                // A chooser ("Open with") shows the intent it offers.
                Android.Content.Intent shown = intent.Action == Android.Content.Intent.ActionChooser ? intent.Extras?.Get(Android.Content.Intent.ExtraIntent) as Android.Content.Intent ?? intent : intent;
                text.AppendLine($"activity: {shown.Action} {shown.DataString} {shown.Type}".TrimEnd());
            }
            activitiesShown = DeviceHost.StartedActivities.Count;
            foreach (string toast in DeviceHost.Toasts.Skip(toastsShown))
                text.AppendLine("toast: " + toast);
            toastsShown = DeviceHost.Toasts.Count;
            foreach (var mail in Xamarin.Essentials.Email.Composed.Skip(emailsShown))
                text.AppendLine($"email to {string.Join(", ", mail.To ?? new List<string>())}: {mail.Subject} | attachments: {string.Join(", ", (mail.Attachments ?? new List<Xamarin.Essentials.EmailAttachment>()).Select(a => a.FullPath))}");
            emailsShown = Xamarin.Essentials.Email.Composed.Count;
            return text.ToString().TrimEnd();
        }

        static string Describe(Element element)
        {
            string id = Id(element);
            string tag = string.IsNullOrEmpty(id) ? "" : " #" + id;
            switch (element)
            {
                case Button button:
                    return $"[button{tag}] {button.Text}";
                case Entry entry:
                    return $"field{tag} ({entry.Placeholder}): {(entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('*', entry.Text.Length) : entry.Text)}";
                case Editor editor:
                    return $"field{tag} ({editor.Placeholder}): {editor.Text}";
                case SearchBar search:
                    return $"search{tag} ({search.Placeholder}): {search.Text}";
                case Switch toggle:
                    return $"switch{tag}: {(toggle.IsToggled ? "on" : "off")}";
                case CheckBox check:
                    return $"checkbox{tag}: {(check.IsChecked ? "on" : "off")}";
                case Picker picker:
                    return $"picker{tag} ({picker.Title}): {picker.SelectedItem}";
                case DatePicker date:
                    return $"date{tag}: {date.Date:yyyy-MM-dd}";
                case TimePicker time:
                    return $"time{tag}: {time.Time}";
                case Label label:
                    string text = Text(label);
                    if (string.IsNullOrWhiteSpace(text) || IsGlyph(text))
                        return null;
                    return $"label{tag}: {text}";
                case TextCell cell:
                    return $"row: {cell.Text} {cell.Detail}".TrimEnd();
                case ViewCell _:
                    return "row:";
                case Image image:
                    return $"[image{tag}] {ImageName(image)}".TrimEnd();
                case WebView web:
                    return $"web{tag}: {(web.Source as UrlWebViewSource)?.Url ?? PlainText((web.Source as HtmlWebViewSource)?.Html)}";
                case View view when Icon(view) is string icon:
                    // An icon shows its glyph in its labels; one that was never given an icon shows nothing.
                    return ShowsGlyph(view) ? $"[icon{tag}] {icon}" : null;
                case View view when !string.IsNullOrEmpty(id) && Tappable(view):
                    return $"[tap{tag}]";
            }
            return null;
        }

        static bool ShowsGlyph(Element element) =>
            Children(element).Any(c => c is Label label && !string.IsNullOrWhiteSpace(Text(label)) || ShowsGlyph(c));

        /// <summary>The text a label shows: its formatted text's spans, else its text.</summary>
        public static string Text(Label label) => label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

        /// <summary>The file an image shows, if it shows one.</summary>
        static string ImageName(Image image) => image.Source is FileImageSource file ? System.IO.Path.GetFileName(file.File) : null;

        /// <summary>The text a page of HTML shows, without its tags.</summary>
        static string PlainText(string html) =>
            html == null ? null : System.Text.RegularExpressions.Regex.Replace(System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(html, "<[^>]*>", " ")), @"\s+", " ").Trim();

        /// <summary>Text that is only an icon font's glyph (private-use code points): the icon itself is printed instead.</summary>
        static bool IsGlyph(string text) => text.All(c => c >= '\ue000' && c <= '\uf8ff' || char.IsWhiteSpace(c));

        /// <summary>The id the app gives a view: its AccessibilityID, else AutomationId.</summary>
        public static string Id(Element element)
        {
            PropertyInfo property = element.GetType().GetProperty("AccessibilityID");
            string id = property?.GetValue(element) as string;
            return string.IsNullOrEmpty(id) ? element.AutomationId : id;
        }

        /// <summary>The name of the icon an icon control shows (its Icon property), if it is one.</summary>
        public static string Icon(Element element)
        {
            PropertyInfo property = element.GetType().GetProperty("Icon");
            return property != null && property.PropertyType.IsEnum ? property.GetValue(element)?.ToString() : null;
        }

        public static bool Tappable(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        /// <summary>Text a person sees on a thing: its text, placeholder, caption label, icon name or id.</summary>
        public static IEnumerable<string> Names(Element element)
        {
            string id = Id(element);
            if (!string.IsNullOrEmpty(id)) yield return id;
            switch (element)
            {
                case Button b: yield return b.Text; break;
                case Label l: yield return Text(l); break;
                case Entry e: yield return e.Placeholder; break;
                case Editor e: yield return e.Placeholder; break;
                case SearchBar s: yield return s.Placeholder; break;
                case Picker p: yield return p.Title; break;
                case TextCell c: yield return c.Text; break;
                case Image i: yield return ImageName(i); yield return "image"; break;
            }
            if (Icon(element) is string icon) yield return icon;
        }
    }
}
