// Stand-in for Xamarin.Forms.Platform.Android (and Xamarin.Forms.Forms.Init, which lives in that assembly): renderers that
// pair a Forms element with native Android views. FormsAppCompatActivity.LoadApplication shows the application: for every
// element on screen (the main page's tree, elements added later, pages that appear) it creates the renderer registered with
// [assembly: ExportRenderer(typeof(Element), typeof(Renderer))] (most derived registered element type wins; elements without
// one get none), runs SetElement → OnElementChanged, forwards the element's PropertyChanged to OnElementPropertyChanged and
// places the renderer's view in its parent renderer's view (or the activity's content view). Base renderers create their
// native control as Forms does (Label → TextView, Button → Button, Entry/Editor → FormsEditText, Date/TimePicker → EditText,
// WebView → WebView) and keep it in step with the element. Device/test side: Platform.GetRenderer(element).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Widget;
using AView = Android.Views.View;
using AColor = Android.Graphics.Color;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>Starts Forms in the activity: registers the renderers exported by the loaded assemblies.</summary>
        public static void Init(Context activity, Bundle bundle)
        {
            // Both arguments are ignored and only the renderer registrations are collected;
            // Xamarin.Forms' Init also sets up the activity context and device information.
            Platform.Android.Platform.Register();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer : IDisposable
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
        void UpdateLayout();
    }

    /// <summary>The renderers of the elements, and the registered renderer types.</summary>
    public static class Platform
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        static Dictionary<Type, Type> registered;

        internal static void Register()
        {
            var map = new Dictionary<Type, Type>();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                foreach (var data in assembly.GetCustomAttributesData().Where(a => a.AttributeType == typeof(ExportRendererAttribute)))
                    map[(Type)data.ConstructorArguments[0].Value] = (Type)data.ConstructorArguments[1].Value;
            registered = map;
        }

        public static IVisualElementRenderer GetRenderer(VisualElement bindable) =>
            bindable != null && renderers.TryGetValue(bindable, out var renderer) ? renderer : null;

        public static void SetRenderer(VisualElement bindable, IVisualElementRenderer value)
        {
            renderers.Remove(bindable);
            if (value != null) renderers.Add(bindable, value);
        }

        /// <summary>The renderer type registered for the element: its own type's, else the nearest base type's (if that renderer takes this element).</summary>
        internal static Type RendererTypeFor(VisualElement element)
        {
            if (registered == null) Register();
            for (var type = element.GetType(); type != null; type = type.BaseType)
                if (registered.TryGetValue(type, out var renderer) && ElementTypeOf(renderer).IsInstanceOfType(element)) return renderer;
            return null;
        }

        static Type ElementTypeOf(Type renderer)
        {
            for (var t = renderer; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(VisualElementRenderer<>)) return t.GetGenericArguments()[0];
            return typeof(VisualElement);
        }

        /// <summary>Creates the element's registered renderer (a DefaultRenderer when none is registered) and gives it the element.</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var type = RendererTypeFor(element);
            var renderer = type == null ? new DefaultRenderer(context) : (IVisualElementRenderer)Activator.CreateInstance(type, context);
            renderer.SetElement(element);
            return renderer;
        }

        /// <summary>Gives the element (and, when asked, every element below it) its registered renderer if it has none yet, parents first.</summary>
        internal static void Render(Element element, Context context, global::Android.Views.ViewGroup root, bool subtree = true)
        {
            // An element whose type has no registered renderer gets no renderer and no native view
            // here, so its children attach to the nearest rendered ancestor or the root; in
            // Xamarin.Forms every visual element gets one, a DefaultRenderer at least.
            if (element is VisualElement visual && GetRenderer(visual) == null && RendererTypeFor(visual) != null)
            {
                var renderer = CreateRendererWithContext(visual, context);
                var parent = element.Parent;
                while (parent != null && !(parent is VisualElement v && GetRenderer(v) != null)) parent = parent.Parent;
                var host = parent == null ? root : GetRenderer((VisualElement)parent).View as global::Android.Views.ViewGroup ?? root;
                renderer.View.RemoveFromParent();
                host.AddView(renderer.View);
            }
            if (subtree) foreach (var child in ((IElementController)element).LogicalChildren.ToList()) Render(child, context, root);
        }

        internal static void Unrender(Element element)
        {
            if (element is VisualElement visual && GetRenderer(visual) is IVisualElementRenderer renderer)
            {
                renderer.View.RemoveFromParent();
                renderer.Dispose();
                SetRenderer(visual, null);
            }
        }
    }

    /// <summary>The activity that hosts a Forms application.</summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;

        /// <summary>Shows the application's main page and keeps renderers for what appears on screen.</summary>
        protected void LoadApplication(Application application)
        {
            if (application == null) throw new ArgumentNullException(nameof(application));
            this.application = application;
            var root = new FrameLayout(this);
            application.DescendantAdded += (s, e) => Platform.Render(e.Element, this, root, false);
            application.DescendantRemoved += (s, e) => Platform.Unrender(e.Element);
            application.PageAppearing += (s, page) => Platform.Render(page, this, root);
            application.ModalPopped += (s, e) => Unrender(e.Modal);
            if (application.MainPage != null) Platform.Render(application.MainPage, this, root);
        }

        static void Unrender(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren.ToList()) Unrender(child);
            Platform.Unrender(element);
        }

        bool started;
        protected internal override void OnStart()
        {
            base.OnStart();
            if (!started && application != null) { started = true; application.SendStart(); }
        }
    }

    /// <summary>A native view group showing a Forms element; subclasses react in OnElementChanged / OnElementPropertyChanged.</summary>
    public class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        public VisualElementRenderer(Context context) : base(context) { }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        AView IVisualElementRenderer.View => this;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var old = Element;
            if (old == element) return;
            if (old != null) old.PropertyChanged -= ElementPropertyChanged;
            Element = element;
            if (element != null)
            {
                element.PropertyChanged += ElementPropertyChanged;
                Platform.SetRenderer(element, this);
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
            if (element != null) { UpdateState(); UpdateLayout(); }
        }

        void ElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "X" || e.PropertyName == "Y" || e.PropertyName == "Width" || e.PropertyName == "Height") UpdateLayout();
            if (e.PropertyName == "IsVisible" || e.PropertyName == "IsEnabled") UpdateState();
            OnElementPropertyChanged(sender, e);
        }

        void UpdateState()
        {
            Visibility = Element.IsVisible ? global::Android.Views.ViewStates.Visible : global::Android.Views.ViewStates.Gone;
            Enabled = Element.IsEnabled;
        }

        bool laying, relayout;
        /// <summary>Places the view at the element's bounds (converted to px); a layout asked for during OnLayout runs after it.</summary>
        public void UpdateLayout()
        {
            if (Element == null || Element.Width < 0 || Element.Height < 0) return;
            if (laying) { relayout = true; return; }
            laying = true;
            try
            {
                int passes = 0;
                do
                {
                    relayout = false;
                    Layout((int)Context.ToPixels(Element.X), (int)Context.ToPixels(Element.Y),
                        (int)Context.ToPixels(Element.X + Element.Width), (int)Context.ToPixels(Element.Y + Element.Height));
                } while (relayout && ++passes < 3);
            }
            finally { laying = false; }
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                Element.PropertyChanged -= ElementPropertyChanged;
                if (Platform.GetRenderer(Element) == this) Platform.SetRenderer(Element, null);
            }
            base.Dispose(disposing);
        }
    }

    public class DefaultRenderer : VisualElementRenderer<VisualElement>
    {
        public DefaultRenderer(Context context) : base(context) { }
    }

    /// <summary>A renderer that shows its element with one native control (Control), set by SetNativeControl.</summary>
    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        public ViewRenderer(Context context) : base(context) { }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null) RemoveView(Control);
            Control = control;
            if (control == null) return;
            control.RemoveFromParent();
            AddView(control, 0);
            control.Enabled = Element?.IsEnabled ?? true;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == "IsEnabled" && Control != null) Control.Enabled = Element.IsEnabled;
        }
    }

    public class ViewRenderer : ViewRenderer<View, AView>
    {
        public ViewRenderer(Context context) : base(context) { }
    }

    public class PageRenderer : VisualElementRenderer<Page>
    {
        public PageRenderer(Context context) : base(context) { }
    }

    public class FrameRenderer : VisualElementRenderer<Frame>
    {
        public FrameRenderer(Context context) : base(context) { }
    }

    /// <summary>Label → TextView with the label's text (spans for FormattedText) and colour.</summary>
    public class LabelRenderer : ViewRenderer<Label, TextView>
    {
        public LabelRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            if (Control == null) SetNativeControl(new TextView(Context));
            UpdateText();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Label.TextProperty.PropertyName || e.PropertyName == Label.FormattedTextProperty.PropertyName
                || e.PropertyName == Label.TextColorProperty.PropertyName) UpdateText();
        }

        /// <summary>
        /// Only the text and text colour are copied, and TextView.SetTextColor has an empty body in
        /// these stubs; Forms' LabelRenderer also applies the font, alignment and line breaking.
        /// </summary>
        void UpdateText()
        {
            if (Element.FormattedText != null) Control.TextFormatted = Element.FormattedText.ToAttributed(Element, Control);
            else Control.Text = Element.Text;
            if (!Element.TextColor.IsDefault) Control.SetTextColor(Element.TextColor.ToAndroid());
        }
    }

    /// <summary>Button → Android Button with the button's text; a click of it is a click of the element.</summary>
    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        public ButtonRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            if (Control == null)
            {
                SetNativeControl(new global::Android.Widget.Button(Context));
                Control.Click += (s, a) => Element?.SendClicked();
            }
            // Only the text is copied; Forms' ButtonRenderer also applies the button's colours,
            // font and image.
            Control.Text = Element.Text;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Button.TextProperty.PropertyName) Control.Text = Element.Text;
        }
    }

    public class FormsEditText : EditText
    {
        public FormsEditText(Context context) : base(context) { }
    }

    /// <summary>Keeps a FormsEditText and an InputView's text, placeholder and password flag in step (both ways for the text).</summary>
    static class InputBinder
    {
        internal static void Bind(InputView element, FormsEditText control)
        {
            control.Text = element.Text;
            control.Hint = element.Placeholder;
            // The password flag is read once, when binding; Update does not follow later
            // IsPassword changes, unlike Forms' EntryRenderer.
            if (element is Entry entry && entry.IsPassword) control.InputType = InputTypes.ClassText | InputTypes.TextVariationPassword;
            control.TextChanged += (s, e) =>
            {
                if ((element.Text ?? "") != control.Text) ((IElementController)element).SetValueFromRenderer(InputView.TextProperty, control.Text);
            };
        }

        internal static void Update(InputView element, FormsEditText control, string property)
        {
            if (property == InputView.TextProperty.PropertyName && (element.Text ?? "") != control.Text) control.Text = element.Text;
            else if (property == InputView.PlaceholderProperty.PropertyName) control.Hint = element.Placeholder;
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        public EntryRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null || Control != null) return;
            SetNativeControl(new FormsEditText(Context));
            InputBinder.Bind(e.NewElement, Control);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (Control != null) InputBinder.Update(Element, Control, e.PropertyName);
        }
    }

    public class EditorRenderer : ViewRenderer<Editor, FormsEditText>
    {
        public EditorRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null || Control != null) return;
            SetNativeControl(new FormsEditText(Context) { InputType = InputTypes.ClassText | InputTypes.TextFlagMultiLine });
            InputBinder.Bind(e.NewElement, Control);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (Control != null) InputBinder.Update(Element, Control, e.PropertyName);
        }
    }

    /// <summary>DatePicker → EditText showing the date in the element's format.</summary>
    public class DatePickerRenderer : ViewRenderer<DatePicker, EditText>
    {
        public DatePickerRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null || Control != null) return;
            SetNativeControl(new EditText(Context));
            // The text is set once, when the element arrives; a later Date change is not shown and
            // a tap opens no dialog, whereas Forms' DatePickerRenderer updates the text and opens
            // a DatePickerDialog.
            Control.Text = e.NewElement.Date.ToString(e.NewElement.Format);
        }
    }

    /// <summary>TimePicker → EditText showing the time in the element's format.</summary>
    public class TimePickerRenderer : ViewRenderer<TimePicker, EditText>
    {
        public TimePickerRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<TimePicker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null || Control != null) return;
            SetNativeControl(new EditText(Context));
            // As with the date picker, the time text is written once; Forms' TimePickerRenderer
            // also updates it when Time changes and opens a TimePickerDialog.
            Control.Text = DateTime.Today.Add(e.NewElement.Time).ToString(e.NewElement.Format);
        }
    }

    /// <summary>WebView → Android WebView loading the element's Source; navigation events, Eval and EvaluateJavaScriptAsync go through it.</summary>
    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
            {
                e.OldElement.EvalRequested -= OnEvalRequested;
                e.OldElement.GoBackRequested -= OnGoBackRequested;
                e.OldElement.ReloadRequested -= OnReloadRequested;
                e.OldElement.EvaluateJavaScriptRequested = null;
            }
            if (e.NewElement == null) return;
            if (Control == null)
            {
                var webView = new global::Android.Webkit.WebView(Context);
                webView.Settings.JavaScriptEnabled = true;
                webView.Settings.DomStorageEnabled = true;
                webView.SetWebViewClient(new FormsWebViewClient(this));
                SetNativeControl(webView);
            }
            e.NewElement.EvalRequested += OnEvalRequested;
            e.NewElement.GoBackRequested += OnGoBackRequested;
            e.NewElement.ReloadRequested += OnReloadRequested;
            e.NewElement.EvaluateJavaScriptRequested = EvaluateJavaScript;
            Load();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == WebView.SourceProperty.PropertyName) Load();
        }

        void Load()
        {
            if (Element.Source is UrlWebViewSource url && !string.IsNullOrEmpty(url.Url)) Control.LoadUrl(url.Url);
            else if (Element.Source is HtmlWebViewSource html) Control.LoadDataWithBaseURL(html.BaseUrl, html.Html, "text/html", "UTF-8", null);
        }

        void OnEvalRequested(object sender, EvalRequested e) => Control.EvaluateJavascript(e.Script, null);
        void OnGoBackRequested(object sender, EventArgs e) => Control.GoBack();
        void OnReloadRequested(object sender, EventArgs e) => Control.Reload();

        System.Threading.Tasks.Task<string> EvaluateJavaScript(string script)
        {
            var result = new System.Threading.Tasks.TaskCompletionSource<string>();
            Control.EvaluateJavascript(script, new JavascriptResult(result));
            return result.Task;
        }

        class JavascriptResult : Java.Lang.Object, global::Android.Webkit.IValueCallback
        {
            readonly System.Threading.Tasks.TaskCompletionSource<string> result;
            public JavascriptResult(System.Threading.Tasks.TaskCompletionSource<string> result) { this.result = result; }
            public void OnReceiveValue(Java.Lang.Object value) => result.TrySetResult(value?.ToString());
        }

        class FormsWebViewClient : global::Android.Webkit.WebViewClient
        {
            readonly WebViewRenderer renderer;
            public FormsWebViewClient(WebViewRenderer renderer) { this.renderer = renderer; }

            public override void OnPageStarted(global::Android.Webkit.WebView view, string url, global::Android.Graphics.Bitmap favicon)
            {
                var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
                renderer.Element?.SendNavigating(args);
                if (args.Cancel) view.StopLoading();
            }

            public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
            {
                if (renderer.Element == null) return;
                ((IElementController)renderer.Element).SetValueFromRenderer(WebView.CanGoBackProperty, view.CanGoBack());
                renderer.Element.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url, WebNavigationResult.Success));
            }
        }
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self)
        {
            static byte C(double v) => (byte)(Math.Max(0, Math.Min(1, v)) * 255);
            return new AColor(C(self.R), C(self.G), C(self.B), C(self.A));
        }
    }

    public static class ContextExtensions
    {
        /// <summary>
        /// A null context falls back to DeviceHost.Resources; Forms' ToPixels reads the context's
        /// own display metrics and has no such fallback.
        /// </summary>
        public static float ToPixels(this Context self, double dp) => (float)(dp * (self?.Resources ?? global::Android.App.DeviceHost.Resources).DisplayMetrics.Density);
    }

    public static class ViewExtensions
    {
        public static void RemoveFromParent(this AView view) => (view?.Parent as global::Android.Views.ViewGroup)?.RemoveView(view);
    }

    /// <summary>FormattedString → SpannableString: each span's text carries a FontSpan with the span's font.</summary>
    public static class FormattedStringExtensions
    {
        class FontSpan : Java.Lang.Object
        {
            /// <summary>
            /// The TextView argument is ignored and the span only carries the font; in Forms the
            /// FontSpan applies the font's typeface and size to the text paint when the text is
            /// drawn.
            /// </summary>
            public FontSpan(Font font, TextView view) { Font = font; }
            public Font Font { get; }
        }

        internal static SpannableString ToAttributed(this FormattedString formatted, Label label, TextView view)
        {
            var result = new SpannableString(formatted.ToString());
            int start = 0;
            foreach (var span in formatted.Spans)
            {
                int end = start + (span.Text ?? "").Length;
                var font = Font.OfSize(span.FontFamily ?? label.FontFamily, span.FontSize > 0 ? span.FontSize : label.FontSize)
                    .WithAttributes(span.FontAttributes);
                if (end > start) result.SetSpan(new FontSpan(font, view), start, end, SpanTypes.InclusiveExclusive);
                start = end;
            }
            return result;
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    /// <summary>
    /// The renderer adds nothing to the base view group, so no drawer or detail layout is built,
    /// unlike Forms' MasterDetailPageRenderer, which shows the master in a drawer.
    /// </summary>
    public class MasterDetailPageRenderer : VisualElementRenderer<MasterDetailPage>
    {
        public MasterDetailPageRenderer(Context context) : base(context) { }
    }
}
