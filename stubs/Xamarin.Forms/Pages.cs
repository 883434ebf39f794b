// Stand-in for Xamarin.Forms: pages (Page lifecycle, dialogs, ContentPage, TemplatedPage/ControlTemplate, NavigationPage, FlyoutPage/MasterDetailPage, TabbedPage).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public class Page : VisualElement
    {
        bool _appeared;
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness), propertyChanged: (b, o, n) => ((Page)b).ForceLayout());

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public string BackgroundImage { get; set; }

        // Pages shown inside this one (the current page of a NavigationPage, flyout and detail of a FlyoutPage).
        internal virtual IEnumerable<Page> ShownChildren => Enumerable.Empty<Page>();
        internal bool HasAppeared => _appeared;

        public void SendAppearing()
        {
            if (_appeared) return;
            _appeared = true;
            OnAppearing();
            foreach (var p in ShownChildren.ToList()) p.SendAppearing();
            FindApplication()?.OnPageAppearing(this);
        }

        public void SendDisappearing()
        {
            if (!_appeared) return;
            _appeared = false;
            foreach (var p in ShownChildren.ToList()) p.SendDisappearing();
            OnDisappearing();
        }

        Application FindApplication() => Ancestors().OfType<Application>().FirstOrDefault() ?? Application.Current;

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }

        // The hardware back button: true when the page (or a container) handled it.
        public bool SendBackButtonPressed() => OnBackButtonPressed();

        protected virtual bool OnBackButtonPressed()
        {
            var app = Parent as Application;
            if (app == null || this == app.MainPage) return false;
            if (!app.ModalStack.Contains(this)) return false;
            app.PopModal(this);
            return true;
        }

        public void ForceLayout() { if (Width >= 0) LayoutContent(); }

        internal override void LayoutContent()
        {
            var p = Padding;
            LayoutChildren(p.Left, p.Top, Math.Max(0, Width - p.HorizontalThickness), Math.Max(0, Height - p.VerticalThickness));
        }

        protected virtual void LayoutChildren(double x, double y, double width, double height)
        {
            foreach (var c in LogicalChildren.OfType<VisualElement>().Where(v => v.IsVisible).ToList())
                if (c is Page pg) pg.Layout(new Rectangle(x, y, width, height));
                else Xamarin.Forms.Layout.LayoutChildIntoBoundingRegion(c, new Rectangle(x, y, width, height));
        }

        public Task DisplayAlert(string title, string message, string cancel) => Dialogs.Show(this, "alert", title, message, null, cancel, null, null).ContinueWith(t => { }, TaskContinuationOptions.ExecuteSynchronously);

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
            => Dialogs.Show(this, "alert", title, message, accept, cancel, null, null).ContinueWith(t => t.Result == accept && accept != null, TaskContinuationOptions.ExecuteSynchronously);

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
            => Dialogs.Show(this, "actionsheet", title, null, null, cancel, destruction, buttons);

        /// <summary>
        /// The keyboard argument is not passed on in this stub, while Xamarin.Forms uses it to pick
        /// the keyboard for the prompt's text field.
        /// </summary>
        public Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel", string placeholder = null,
            int maxLength = -1, Keyboard keyboard = default, string initialValue = "")
            => Dialogs.Show(this, "prompt", title, message, accept, cancel, null, null, placeholder, initialValue, maxLength);
    }

    public class ControlTemplate
    {
        readonly Func<object> _create;
        public ControlTemplate(Type type) { if (type == null) throw new ArgumentNullException(nameof(type)); _create = () => Activator.CreateInstance(type); }
        public object CreateContent() => _create();
    }

    public class TemplatedPage : Page
    {
        public static readonly BindableProperty ControlTemplateProperty = BindableProperty.Create(nameof(ControlTemplate), typeof(ControlTemplate), typeof(TemplatedPage), null,
            propertyChanged: (b, o, n) => ((TemplatedPage)b).ApplyTemplate((ControlTemplate)n));
        public ControlTemplate ControlTemplate { get => (ControlTemplate)GetValue(ControlTemplateProperty); set => SetValue(ControlTemplateProperty, value); }

        internal Element TemplateRoot { get; private set; }

        void ApplyTemplate(ControlTemplate template)
        {
            var content = TemplatedContent;
            if (content?.Parent is ContentPresenter cp) cp.Content = null; else RemoveLogicalChild(content);
            if (TemplateRoot != null) { RemoveLogicalChild(TemplateRoot); TemplateRoot = null; }
            if (template != null) { TemplateRoot = template.CreateContent() as Element; AddLogicalChild(TemplateRoot); }
            OnTemplatedContentChanged(null, content);
            ForceLayout();
        }

        internal virtual View TemplatedContent => null;

        // Puts the page content where the template shows it (its ContentPresenter), or straight under the page without a template.
        internal void OnTemplatedContentChanged(View old, View now)
        {
            if (old != null) { if (old.Parent is ContentPresenter cp) cp.Content = null; else RemoveLogicalChild(old); }
            if (TemplateRoot == null) { AddLogicalChild(now); ForceLayout(); return; }
            var presenter = TemplateRoot.SelfAndDescendants().OfType<ContentPresenter>().FirstOrDefault();
            if (presenter != null) presenter.Content = now;
        }
    }

    public class ContentPage : TemplatedPage
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) => ((ContentPage)b).OnTemplatedContentChanged((View)o, (View)n));
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        internal override View TemplatedContent => Content;
    }

    public class NavigationPage : Page
    {
        readonly List<Page> _stack = new List<Page>();

        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(Page), true);
        public static readonly BindableProperty BackButtonTitleProperty = BindableProperty.CreateAttached("BackButtonTitle", typeof(string), typeof(Page), null);
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create("BarBackgroundColor", typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create("BarTextColor", typeof(Color), typeof(NavigationPage), Color.Default);
        static readonly BindablePropertyKey CurrentPagePropertyKey = BindableProperty.CreateReadOnly(nameof(CurrentPage), typeof(Page), typeof(NavigationPage), null);
        public static readonly BindableProperty CurrentPageProperty = CurrentPagePropertyKey.BindableProperty;

        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static void SetBackButtonTitle(BindableObject page, string value) => page.SetValue(BackButtonTitleProperty, value);

        public NavigationPage() { }
        public NavigationPage(Page root) { Push(root); }

        public Page CurrentPage => (Page)GetValue(CurrentPageProperty);
        public Page RootPage => _stack.FirstOrDefault();
        internal IReadOnlyList<Page> Stack => _stack;
        internal override IEnumerable<Page> ShownChildren => CurrentPage == null ? Enumerable.Empty<Page>() : new[] { CurrentPage };

        /// <summary>
        /// The bar takes a fixed 56 units in this stub, so a page with a bar in a 600-high area
        /// gets 544, while in Xamarin.Forms the platform toolbar sets this height.
        /// </summary>
        const double NavigationBarHeight = 56;

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            var page = CurrentPage;
            if (page == null) return;
            double bar = GetHasNavigationBar(page) ? NavigationBarHeight : 0;
            page.Layout(new Rectangle(x, y + bar, width, Math.Max(0, height - bar)));
        }

        void Show(Page old, Page now)
        {
            SetValue(CurrentPagePropertyKey, now);
            ForceLayout();
            if (HasAppeared) { old?.SendDisappearing(); now?.SendAppearing(); }
        }

        void Push(Page page)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (_stack.Contains(page)) throw new InvalidOperationException("Page must not already be contained in the navigation stack");
            var old = CurrentPage;
            _stack.Add(page);
            AddLogicalChild(page);
            Show(old, page);
        }

        /// <summary>
        /// The animated flag is ignored and the task is already complete in this stub, while in
        /// Xamarin.Forms it completes after the platform finishes the push.
        /// </summary>
        public Task PushAsync(Page page, bool animated) { Push(page); return Task.CompletedTask; }

        public Task<Page> PopAsync() => PopAsync(true);
        public Task<Page> PopAsync(bool animated)
        {
            if (_stack.Count <= 1) return Task.FromResult<Page>(null);
            var page = _stack[_stack.Count - 1];
            _stack.RemoveAt(_stack.Count - 1);
            Show(page, _stack[_stack.Count - 1]);
            RemoveLogicalChild(page);
            return Task.FromResult(page);
        }

        internal void InsertPageBefore(Page page, Page before)
        {
            if (page == null || before == null) throw new ArgumentNullException(page == null ? nameof(page) : nameof(before));
            int i = _stack.IndexOf(before);
            if (i < 0) throw new ArgumentException("before must be a child of the NavigationPage", nameof(before));
            if (_stack.Contains(page)) throw new ArgumentException("Cannot insert page which is already in the navigation stack");
            _stack.Insert(i, page);
            AddLogicalChild(page);
        }

        internal void RemovePage(Page page)
        {
            if (page == CurrentPage && _stack.Count > 1) { PopAsync(false); return; }
            if (page == RootPage && _stack.Count == 1) throw new InvalidOperationException("Cannot remove root page when it is also the currently displayed page.");
            if (!_stack.Remove(page)) throw new ArgumentException("Page to remove must be contained on this Navigation Page");
            RemoveLogicalChild(page);
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage?.SendBackButtonPressed() == true) return true;
            if (_stack.Count > 1) { PopAsync(); return true; }
            return base.OnBackButtonPressed();
        }
    }

    public class FlyoutPage : Page
    {
        Page _flyout, _detail;
        public static readonly BindableProperty IsPresentedProperty = BindableProperty.Create(nameof(IsPresented), typeof(bool), typeof(FlyoutPage), false, BindingMode.TwoWay);
        public bool IsPresented { get => (bool)GetValue(IsPresentedProperty); set => SetValue(IsPresentedProperty, value); }

        public Page Flyout { get => _flyout; set => Replace(ref _flyout, value, true); }
        public Page Detail { get => _detail; set => Replace(ref _detail, value, false); }

        void Replace(ref Page field, Page value, bool flyout)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            if (flyout && value.Title == null) throw new InvalidOperationException("Title property must be set on Flyout page");
            if (field == value) return;
            var old = field;
            if (old != null) { if (HasAppeared) old.SendDisappearing(); RemoveLogicalChild(old); }
            field = value;
            AddLogicalChild(value);
            ForceLayout();
            if (HasAppeared) value.SendAppearing();
            OnPropertyChanged(flyout ? nameof(Flyout) : nameof(Detail));
            if (flyout) OnPropertyChanged("Master");
        }

        internal override IEnumerable<Page> ShownChildren => new[] { _flyout, _detail }.Where(p => p != null);

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            _detail?.Layout(new Rectangle(x, y, width, height));
            // The flyout width is fixed here at 80% of the width, capped at 320 (1000 wide gives
            // 320, 300 wide gives 240), and it is laid out even while IsPresented is false, while
            // in Xamarin.Forms the platform supplies the flyout and detail bounds.
            _flyout?.Layout(new Rectangle(x, y, Math.Min(width * 0.8, 320), height));
        }

        protected override bool OnBackButtonPressed()
        {
            if (IsPresented) { IsPresented = false; return true; }
            if (_detail?.SendBackButtonPressed() == true) return true;
            return base.OnBackButtonPressed();
        }
    }

    public class MasterDetailPage : FlyoutPage
    {
        public Page Master { get => Flyout; set => Flyout = value; }
    }

    /// <summary>
    /// Empty in this stub: unlike the Xamarin.Forms TabbedPage it has no Children, CurrentPage or
    /// tabs, so it acts as a plain Page that shows no child pages.
    /// </summary>
    public class TabbedPage : Page { }
}
