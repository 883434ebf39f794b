/*
 * Builds an abstract page base with a custom title bar drawn over the content, plus popups,
 * toasts, action alerts, a lookup panel and context menus. All of these are views stacked in the
 * single cell of the root grid, so anything added later is drawn on top of earlier views. Content
 * is routed into an inner stack, either wrapped in a scroll view or added directly, and padding is
 * shifted down by the title-bar height so content starts below the bar. Popups go into
 * activePopups. The back button closes the newest popup of the current page before normal back
 * navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.BaseApp;

namespace TALRAREL.Mobile.Views
{
    public abstract class talrarelBaseContentPage3 : talrarelBaseContentPage
    {
        /// <summary>
        /// Chooses where AddLayer and RemoveLayer work: ContentLayer is the root grid over the
        /// whole page, TitleLayer is the grid inside the title bar.
        /// </summary>
        public enum LayerType { ContentLayer, TitleLayer };

        /// <summary>
        /// Set by SetContent. When true, padding goes on mainContent; when false it goes on
        /// pageContentScroll, because that is the element holding the content.
        /// </summary>
        bool ContentHasScrollableView = false;
        /// <summary>
        /// Null until the Padding setter runs while ApplyBasePadding is true. ApplySmartPadding
        /// falls back to the theme's default padding while it is null.
        /// </summary>
        Thickness? callerPadding;
        
        /// <summary>
        /// Last touch position in page coordinates. Phone popups grow from it, the context menu
        /// opens at it, and a tapped toast shrinks toward it. It stays 0,0 unless something assigns
        /// it.
        /// </summary>
        public double TouchX { get; set; } = 0;
        public double TouchY { get; set; } = 0;
        public bool SetTouchGesture { get; set; } = false;
        public class ToastEventArgs : EventArgs
        {
            public string ToastHeading { get; internal set; }
            public string ToastMessage { get; internal set; }

        }
        /// <summary>
        /// Raised only by toasts shown with waitAndShowOkButton, when their OK label is tapped,
        /// before the toast slides away.
        /// </summary>
        public event EventHandler<ToastEventArgs> ToastOkButtonClicked;
        public bool HasNotch { get; set; }
        public bool ApplyBasePadding { get; set; } = true;

        /// <summary>
        /// Hides the base Content, which the constructor sets to the layered root grid, so page
        /// code only ever swaps the inner content area.
        /// </summary>
        public new View Content
        {
            get { return mainContent; }
            set { SetContent(value); }
        }


        /// <summary>
        /// Replaces whatever was shown before. Pass hasScrollableView = true when the view scrolls
        /// by itself; it is then added directly instead of being nested in pageContentScroll. The
        /// flag must match the content, since padding is applied to a different element for each
        /// case.
        /// </summary>
        public void SetContent(View content, bool hasScrollableView = false)
        {
            mainContent.Children.Clear();
            mainContent.BackgroundColor = Color.Transparent;
            ContentHasScrollableView = hasScrollableView;
            if (hasScrollableView)
                mainContent.Children.Add(content);
            else
            {
                pageContentScroll.Content = content;
                mainContent.Children.Add(pageContentScroll);
            }
        }

        readonly Grid pageContent, titleLayerGrid;
        readonly talrarelStackLayout titleBar;
        readonly talrarelFrame elevationFrame;

        /// <summary>
        /// Hiding the bar changes the Padding calculation only the next time padding is applied;
        /// setting this does not call ApplySmartPadding.
        /// </summary>
        public bool SetTitleBarVisibility
        {
            get { return titleBar.IsVisible; }
            set
            {
                titleBar.IsVisible = value;
            }
        }
        /// <summary>
        /// Applies the colour to the bar and its elevation frame as well as the base property. A
        /// transparent colour makes the padding logic stop reserving the bar's height, so content
        /// then shows through under the bar.
        /// </summary>
        public new Color TitleBarBackgroundColor
        {
            get { return base.TitleBarBackgroundColor; }
            set
            {
                base.TitleBarBackgroundColor = value;
                titleBar.BackgroundColor = value;
                elevationFrame.BackgroundColor = value;
            }
        }
        /// <summary>
        /// Negative heights are ignored, but padding is still re-applied. Zero is accepted.
        /// </summary>
        public void SetTitleBarHeight(double titleBarHeight)
        {
            if (titleBarHeight >= 0)
                titleBar.HeightRequest = titleBarHeight;
            ApplySmartPadding();
        }
        /// <summary>
        /// Returns the laid-out Height, not the requested height, so it can differ from the value
        /// last passed to SetTitleBarHeight until layout has run.
        /// </summary>
        public double GetTitleBarHeight()
        {
            return titleBar.Height;
        }

        /// <summary>
        /// The theme title-bar padding with the icon width added to the left when the icon is
        /// visible. With theme left 8 and a 40-wide icon, left is 48; top, right and bottom are
        /// unchanged.
        /// </summary>
        public Thickness TitleAreaSafePadding
        {
            get
            {
                var _padding = Util.GetThickness(Theme.talrarelStyle.ContentPage.DefaultValues.TitleBarPadding);
                return new Thickness(_padding.Left + (PageIcon.IsVisible ? PageIcon.Width : 0), _padding.Top, _padding.Right, _padding.Bottom);
            }
        }

        /// <summary>
        /// One-time guards for OnSizeAllocated: navigationLoaded for the icon's click handler,
        /// isLoaded for the title alignment.
        /// </summary>
        bool navigationLoaded = false;
        bool isLoaded = false;
        public talrarelIcon PageIcon;
        public talrarelLabel PageTitle;
        readonly talrarelStackLayout mainContent;
        readonly talrarelScrollView pageContentScroll;

        /// <summary>
        /// Hides the platform navigation bar and zeroes base padding, because this page draws its
        /// own bar. The icon and the title share grid cell 0,0 and are kept apart later through the
        /// title's margin. mainContent is added to pageContent before elevationFrame, so the bar is
        /// drawn over the content.
        /// </summary>
        protected talrarelBaseContentPage3(long PropertyhMy = 0, string ThemeFileName = "", string VariationThemeName = "") : base(PropertyhMy, ThemeFileName, VariationThemeName)
        {
            talrarelNavigationPage.SetHasNavigationBar(this, false);
            base.Padding = 0;
            // Holds the theme's title-bar padding; the icon's left, top and bottom margins come
            // from it.
            var _padding = Util.GetThickness(Theme.talrarelStyle.ContentPage.DefaultValues.TitleBarPadding);
            PageIcon = new talrarelIcon("FontAwesome_Pro_Regular.otf") { Icon = IconSet.md_Menu, IconBackgroundColor = Color.Transparent, BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(_padding.Left, _padding.Top, 0, _padding.Bottom), AccessibilityID = "acc_id_icon_page_nav" };
            PageTitle = new talrarelLabel { LabelType = LabelTypes.PageTitle, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Center, AccessibilityID = "acc_id_lbl_page_title" };
            titleLayerGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, RowSpacing = 0, ColumnSpacing = 0, Padding = 0 };
            titleLayerGrid.Children.Add(PageIcon, 0, 1, 0, 1);
            titleLayerGrid.Children.Add(PageTitle, 0, 1, 0, 1);
            titleBar = new talrarelStackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, Padding = 0, Spacing = 0, AccessibilityID = "acc_id_stk_title_bar" };
            titleBar.Children.Add(titleLayerGrid);
            elevationFrame = new talrarelFrame { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, Padding = 0, Margin = 0, Content = titleBar };
            mainContent = new talrarelStackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Padding = 0, Spacing = 0, BackgroundColor = Color.Transparent };
            pageContentScroll = new talrarelScrollView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Orientation = ScrollOrientation.Vertical };
            pageContent = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, RowSpacing = 0, ColumnSpacing = 0, Padding = 0 };
            pageContent.Children.Add(mainContent, 0, 1, 0, 1);
            pageContent.Children.Add(elevationFrame, 0, 1, 0, 1);
            base.Content = pageContent;
            // Theme colours and icon size are applied only when theming is enabled. Blank theme
            // values leave the control defaults in place.
            if (talrarelConfigurations.ApplyTheme)
            {
                // Goes through the overriding setter, so the bar, the elevation frame and the base
                // property all get the colour.
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.ContentPage.DefaultValues.TitleBarBackgroundColor))
                    TitleBarBackgroundColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.TitleBarBackgroundColor);
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.ContentPage.DefaultValues.TitleBarTextColor))
                    PageTitle.TextColor = PageIcon.IconColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.TitleBarTextColor);
                // Parsed with the invariant culture, so "24.5" reads as 24.5 whatever the device
                // locale.
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.ContentPage.DefaultValues.PageBarIconSize))
                    PageIcon.IconSize = double.Parse(Theme.talrarelStyle.ContentPage.DefaultValues.PageBarIconSize, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Runs on every layout pass. The icon click handler and the title alignment are set up
        /// once, but the title margin and the padding are recomputed each time, since icon width
        /// and bar height are only known after layout.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (!navigationLoaded)
            {
                // A stack deeper than the root means this page was pushed: the icon becomes a back
                // arrow that runs OnBackButtonPressed and then pops. A root page instead toggles
                // the master-detail menu if ParentMasterDetail exists.
                if (Navigation.NavigationStack.Count > 1)
                {
                    PageIcon.Icon = IconSet.md_Arrow_Back;
                    PageIcon.IconClicked += (a, c) => { OnBackButtonPressed(); Navigation.PopAsync(); };
                }
                else
                    PageIcon.IconClicked += (a, c) => { if (ParentMasterDetail != null) ParentMasterDetail.IsPresented = !ParentMasterDetail.IsPresented; };
                // Handlers are only added once. Without this flag every resize would attach
                // another handler, and one tap would pop several times.
                navigationLoaded = true;
            }
            if (PageTitle.IsVisible)
            {
                var _padding = Util.GetThickness(Theme.talrarelStyle.ContentPage.DefaultValues.TitleBarPadding);
                // The icon width is added to both the left and the right margin, so a centred
                // title stays centred on the page rather than on the space beside the icon.
                // Example: padding 8 and icon 40 gives left 48 and right 48.
                PageTitle.Margin = new Thickness(_padding.Left + (PageIcon.IsVisible ? PageIcon.Width : 0), _padding.Top, _padding.Right + (PageIcon.IsVisible ? PageIcon.Width : 0), _padding.Bottom);
                if (!isLoaded)
                {
                    // Any value other than "right" or "center", in any letter case, falls back to
                    // start alignment.
                    switch (Theme.talrarelStyle.ContentPage.DefaultValues.TitleBarTextAlignment.ToLower())
                    {
                        case "right":
                            PageTitle.HorizontalOptions = LayoutOptions.EndAndExpand;
                            PageTitle.HorizontalTextAlignment = TextAlignment.End;
                            break;
                        case "center":
                            PageTitle.HorizontalOptions = LayoutOptions.CenterAndExpand;
                            PageTitle.HorizontalTextAlignment = TextAlignment.Center;
                            break;
                        default:
                            PageTitle.HorizontalOptions = LayoutOptions.StartAndExpand;
                            PageTitle.HorizontalTextAlignment = TextAlignment.Start;
                            break;
                    }
                    isLoaded = true;
                }
            }

            ApplySmartPadding();
        }
        /// <summary>
        /// Hides the base Padding, which the constructor fixes at 0. The getter subtracts the bar
        /// height that the setter added. With a caller top of 10 and a visible, non-transparent bar
        /// 56 high, the stored top is 66 and the getter returns 10.
        /// </summary>
        public Thickness Padding
        {
            get
            {
                if (ContentHasScrollableView)
                    return new Thickness(mainContent.Padding.Left, mainContent.Padding.Top - (titleBar.IsVisible && titleBar.BackgroundColor != Color.Transparent ? titleBar.Height : 0), mainContent.Padding.Right, mainContent.Padding.Bottom);
                return new Thickness(pageContentScroll.Padding.Left, pageContentScroll.Padding.Top - (titleBar.IsVisible && titleBar.BackgroundColor != Color.Transparent ? titleBar.Height : 0), pageContentScroll.Padding.Right, pageContentScroll.Padding.Bottom);
            }
            set
            {
                // While ApplyBasePadding is false, the value is dropped entirely and not
                // remembered for later.
                if (ApplyBasePadding)
                {
                    var _padding = value;
                    callerPadding = value;
                    if (ContentHasScrollableView)
                        mainContent.Padding = new Thickness(_padding.Left, _padding.Top + (titleBar.IsVisible && titleBar.BackgroundColor != Color.Transparent ? titleBar.Height : 0), _padding.Right, _padding.Bottom);
                    else
                        pageContentScroll.Padding = new Thickness(_padding.Left, _padding.Top + (titleBar.IsVisible && titleBar.BackgroundColor != Color.Transparent ? titleBar.Height : 0), _padding.Right, _padding.Bottom);
                }
            }
        }

        /// <summary>
        /// Re-applies the remembered or theme padding with the current bar height. It is called
        /// after layout, after a bar-height change, and when a title-layer frame reports its
        /// dimensions, so the content offset follows the bar's real size.
        /// </summary>
        void ApplySmartPadding()
        {
            if (ApplyBasePadding)
            {
                var _padding = callerPadding ?? Util.GetThickness(Theme.talrarelStyle.ContentPage.DefaultValues.Padding);
                if (ContentHasScrollableView)
                    mainContent.Padding = new Thickness(_padding.Left, _padding.Top + (titleBar.IsVisible && titleBar.BackgroundColor != Color.Transparent ? titleBar.Height : 0), _padding.Right, _padding.Bottom);
                else
                    pageContentScroll.Padding = new Thickness(_padding.Left, _padding.Top + (titleBar.IsVisible && titleBar.BackgroundColor != Color.Transparent ? titleBar.Height : 0), _padding.Right, _padding.Bottom);
            }
        }

        /// <summary>
        /// Keeps the custom title label and the base page Title in step; reading returns the label
        /// text.
        /// </summary>
        public new string Title
        {
            get { return PageTitle.Text; }
            set
            {
                PageTitle.Text = value;
                base.Title = value;
            }
        }

        /// <summary>
        /// Title-layer views were wrapped in a frame by AddLayer, so the wrapper (the layer's
        /// parent) is removed. A view with no parent is removed directly.
        /// </summary>
        public void RemoveLayer(View layer, LayerType layerType = LayerType.ContentLayer)
        {
            switch (layerType)
            {
                case LayerType.ContentLayer:
                    pageContent.Children.Remove(layer);
                    break;
                case LayerType.TitleLayer:
                    // The cast assumes the parent is a View; for title layers added through
                    // AddLayer it is the wrapping frame.
                    var frame = (View)layer.Parent;
                    if (frame != null)
                        titleLayerGrid.Children.Remove(frame);
                    else
                        titleLayerGrid.Children.Remove(layer);
                    break;
            }
        }

        /// <summary>
        /// Layers go into cell 0,0 and are drawn over everything added before them. Title layers
        /// get a transparent wrapper frame whose dimension event re-applies padding, so a layer
        /// that changes the bar's size shifts the content too.
        /// </summary>
        public void AddLayer(View layer, LayerType layerType = LayerType.ContentLayer)
        {
            switch (layerType)
            {
                case LayerType.ContentLayer:
                    pageContent.Children.Add(layer, 0, 1, 0, 1);
                    break;
                case LayerType.TitleLayer:
                    var layerFrame = new talrarelFrame { Elevation = 0, Padding = 0, Margin = 0, BackgroundColor = Color.Transparent };
                    layerFrame.Content = layer;
                    titleLayerGrid.Children.Add(layerFrame, 0, 1, 0, 1);
                    layerFrame.OnDimensionApplied += (a, c) => { ApplySmartPadding(); };
                    break;
            }
        }

        /// <summary>
        /// Records this page as the global current page; OnBackButtonPressed consults that record
        /// to find popups to close.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (talrarelConfigurations.CurrentPage != this)
                talrarelConfigurations.CurrentPage = this;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Clears the record only if it still points here, so a page that has already appeared
            // is not cleared by the one leaving.
            if (talrarelConfigurations.CurrentPage == this)
                talrarelConfigurations.CurrentPage = null;
        }

        protected override bool OnBackButtonPressed()
        {
            // Closes just the newest popup, the last entry of activePopups, of whichever page is
            // current, and consumes the back press. With no popups open, normal back handling
            // runs.
            if (talrarelConfigurations.CurrentPage != null && talrarelConfigurations.CurrentPage.activePopups.Count > 0)
            {
                talrarelConfigurations.CurrentPage.ClosePopup(talrarelConfigurations.CurrentPage.activePopups[talrarelConfigurations.CurrentPage.activePopups.Count - 1], true);
                return true;
            }
            else
                return base.OnBackButtonPressed();
        }

        /// <summary>
        /// The third argument is passed on as ShowPopup's autoCenterPopup; overlay transparency
        /// keeps its default of 90.
        /// </summary>
        public View DisplayPopup(View view, bool isModal = false, bool swipeToClose = true)
        {
            return ShowPopup(view, isModal, swipeToClose);
        }
        /// <summary>
        /// Returns the popup grid, which is the handle for ClosePopup. The background area is added
        /// at index 0 and the content frame at index 1, and ClosePopup, HideLookup and the context
        /// menu rely on those positions.
        /// </summary>
        public View ShowPopup(View view, bool isModal = false, bool autoCenterPopup = true, int overlayTransparency = 90)
        {
            Grid popupGrid = new Grid() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            // The overlay transparency percentage is embedded in the colour string passed to
            // Theme.GetColor. The square's side is half the screen height.
            talrarelImage popupBackgroundArea = new talrarelImage()
            { FillColor = Theme.GetColor($"{overlayTransparency}%#4a4a4a"), HeightRequest = ScreenSizeHelper.ScreenHeight / 2, WidthRequest = ScreenSizeHelper.ScreenHeight / 2, Opacity = 0.1 };
            // On phones the overlay is a circle centred on the touch point. Later it scales 4x
            // while sliding to 0,0, giving a reveal that starts at the touch. Elsewhere it fills
            // the grid and fades in from 0.1.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                popupBackgroundArea.HorizontalOptions = LayoutOptions.Start;
                popupBackgroundArea.VerticalOptions = LayoutOptions.Start;
                popupBackgroundArea.Shape = Shapes.Circle;
                popupBackgroundArea.TranslationX = TouchX - (popupBackgroundArea.HeightRequest / 2);
                popupBackgroundArea.TranslationY = TouchY - (popupBackgroundArea.WidthRequest / 2);
                popupBackgroundArea.Opacity = 1;
            }
            else
            {
                popupBackgroundArea.HorizontalOptions = LayoutOptions.FillAndExpand;
                popupBackgroundArea.VerticalOptions = LayoutOptions.FillAndExpand;
            }
            talrarelFrame popupContent = new talrarelFrame() { Padding = 0 };
            // Modal popups get no tap handler on the overlay, so they close only through
            // ClosePopup or the back button.
            if (!isModal)
            {
                TapGestureRecognizer popupBackgroundAreaTap = new TapGestureRecognizer();
                popupBackgroundAreaTap.Tapped += async (a, c) =>
                {
                    // Not awaited, so the fade runs alongside the slide or shrink that follows.
                    popupBackgroundArea.FadeTo(0, 250);
                    // The exact type is compared, so subclasses of talrarelLookupPage take the
                    // ordinary popup path.
                    if (view.GetType() == typeof(talrarelLookupPage))
                        await popupContent.TranslateTo(ScreenSizeHelper.ScreenWidth, 0, 250);
                    else
                    {
                        if (Device.RuntimePlatform == "Android")
                            await Task.Yield();
                        await popupContent.ScaleTo(0.1, 250);
                    }
                    RemoveLayer(popupGrid);
                    activePopups.Remove(popupGrid);
                    actionAlert = null;
                };
                popupBackgroundArea.GestureRecognizers.Add(popupBackgroundAreaTap);
            }

            // A lookup page is not embedded itself: its Content is moved into the frame, and the
            // panel is at most 300 wide. When the screen width is not yet known (0 or below), 300
            // is used.
            if (view.GetType() == typeof(talrarelLookupPage))
            {
                popupContent.HorizontalOptions = view.HorizontalOptions;
                popupContent.VerticalOptions = view.VerticalOptions;
                popupContent.Content = ((talrarelLookupPage)view).Content;
                if (((talrarelLookupPage)view).Content.BackgroundColor == Color.Transparent)
                    popupContent.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.BackgroundColor);

                if (ScreenSizeHelper.ScreenWidth <= 0)
                    popupContent.WidthRequest = 300;
                else
                    popupContent.WidthRequest = ScreenSizeHelper.ScreenWidth > 300 ? 300 : ScreenSizeHelper.ScreenWidth;
            }
            else
            {
                popupContent.CornerRadius = 10f;
                // When autoCenterPopup is false, the frame uses the view's own layout options. The
                // context menu uses this and then positions itself by translation.
                if (autoCenterPopup)
                {
                    popupContent.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    popupContent.VerticalOptions = LayoutOptions.CenterAndExpand;
                }
                else
                {
                    popupContent.HorizontalOptions = view.HorizontalOptions;
                    popupContent.VerticalOptions = view.VerticalOptions;
                }
                popupContent.Content = view;
                if (view.BackgroundColor == Color.Transparent)
                    popupContent.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.BackgroundColor);
            }
            // The grid is added as a layer before it has children; its children are added right
            // after.
            AddLayer(popupGrid);
            popupGrid.Children.Add(popupBackgroundArea, 0, 1, 0, 1);
            popupGrid.Children.Add(popupContent, 0, 1, 0, 1);
            // These animations are started without awaiting, so the popup is returned and tracked
            // at once.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                popupBackgroundArea.ScaleTo(4, 500);
                popupBackgroundArea.TranslateTo(0, 0, 500);
            }
            else
            {
                // On larger screens a lookup panel slides in from the right edge, starting one
                // screen width away.
                if (view.GetType() == typeof(talrarelLookupPage))
                {
                    popupContent.TranslationX = ScreenSizeHelper.ScreenWidth;
                    popupContent.TranslateTo(0, 0, 500);
                }
                popupBackgroundArea.FadeTo(1, 500);
            }
            activePopups.Add(popupGrid);
            return popupGrid;
        }

        /// <summary>
        /// Async void: callers go on before the animation ends and the popup leaves activePopups.
        /// The animation targets child 0, the overlay, while the whole grid fades. A null popup
        /// does nothing.
        /// </summary>
        public async void ClosePopup(View popup, bool animate = true)
        {
            if (popup != null)
            {
                popup.FadeTo(0, 400);
                if (animate)
                    await ((Grid)popup).Children[0].ScaleTo(0.1, 250);
                else
                    await ((Grid)popup).Children[0].FadeTo(0.1, 500);
                RemoveLayer(popup);
                activePopups.Remove(popup);
            }
        }

        /// <summary>
        /// Open popups in opening order; the back button closes the last one.
        /// </summary>
        public List<View> activePopups = new List<View>();
        /// <summary>
        /// Set while an action alert is open; its buttons clear it. The overlay tap of a non-modal
        /// popup also clears it.
        /// </summary>
        View actionAlert;
        /// <summary>
        /// Does nothing while an alert is already open. Blank captions fall back to "OK" and
        /// "CANCEL".
        /// </summary>
        public void DisplayActionAlert(string message, ActionAlertTypes alertType, string positiveButtonCaption = "OK", Action actionOnPositiveButton = null, string negativeButtonCaption = "CANCEL", Action actionOnNegativeButton = null, bool isModal = false)
        {
            if (actionAlert == null)
                actionAlert = DisplayPopup(ActionAlertView(message, alertType, actionOnPositiveButton, actionOnNegativeButton, string.IsNullOrWhiteSpace(positiveButtonCaption) ? "OK" : positiveButtonCaption, string.IsNullOrWhiteSpace(negativeButtonCaption) ? "CANCEL" : negativeButtonCaption), isModal);
        }

        /// <summary>
        /// Shows a bottom-anchored bar coloured and animated by toast type. Without an OK button it
        /// slides away after ToastDuration seconds, so 3 gives a 3000 ms wait. With the button it
        /// stays until tapped. Tapping the bar itself closes it at any time.
        /// </summary>
        public async void DisplayToast(string ToastMessage, TALRAREL.Mobile.Controls.ToastType type = TALRAREL.Mobile.Controls.ToastType.Information, string ToastHeading = "", bool waitAndShowOkButton = false)
        {
            talrarelStackLayout msgBox = new talrarelStackLayout()
            { Orientation = StackOrientation.Horizontal, Padding = Util.GetThickness("15.5.15.5"), VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = 10 };
            talrarelLabel msgHeading = new talrarelLabel { Text = ToastHeading, LabelType = LabelTypes.ItemTitle };
            talrarelLabel msgText = new talrarelLabel { Text = ToastMessage, LabelType = LabelTypes.ItemSubTitle };
            talrarelStackLayout msg = new talrarelStackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Transparent };
            talrarelLabel okButton = new talrarelLabel { Text = " OK ", VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.End, VerticalTextAlignment = TextAlignment.Center };
            talrarelStackLayout iconSet = new talrarelStackLayout() { BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.FillAndExpand };
            talrarelIcon icon = new talrarelIcon("FontAwesome_Pro_Regular.otf") { IconBackgroundColor = Color.Transparent, IconSize = msgHeading.FontSize * 2, VerticalOptions = LayoutOptions.StartAndExpand };

            if (Device.Idiom == TargetIdiom.Phone)
                msgBox.HorizontalOptions = LayoutOptions.FillAndExpand;

            // Only an exact empty string counts as no heading. The heading label is then left out,
            // and the text and icon are centred, with the icon twice the text size.
            if (ToastHeading == "")
            {
                msgText.VerticalOptions = LayoutOptions.CenterAndExpand;
                icon.IconSize = msgText.FontSize * 2;
                icon.VerticalOptions = LayoutOptions.CenterAndExpand;
            }
            else
                msg.Children.Add(msgHeading);
            msg.Children.Add(msgText);

            msgBox.Children.Add(iconSet);
            msgBox.Children.Add(msg);
            if (waitAndShowOkButton)
            {
                TapGestureRecognizer okButtonTap = new TapGestureRecognizer();
                okButton.GestureRecognizers.Add(okButtonTap);
                okButtonTap.Tapped += async (a, c) =>
                {
                    var args = new ToastEventArgs { ToastHeading = ToastHeading, ToastMessage = ToastMessage };
                    ToastOkButtonClicked?.Invoke(this, args);
                    await msgBox.TranslateTo(0, msgBox.Height, 250);
                    RemoveLayer(msgBox);
                };
                msgBox.Children.Add(okButton);
            }
            AddLayer(msgBox);

            talrarelAnimations animations = new talrarelAnimations();
            talrarelAnimator vwIconSet;

            // Success uses a fixed "Done" animation with the icon attached afterwards; it is the
            // only branch that does not set icon.Icon. The other types set an icon and start a
            // beat or a shake on it.
            switch (type)
            {
                case Mobile.Controls.ToastType.Information:
                    msgBox.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Info);
                    icon.Icon = IconSet.md_Info_Outline;
                    vwIconSet = new talrarelAnimator(icon) { HorizontalOptions = LayoutOptions.Start };
                    vwIconSet.BackgroundColor = msgBox.BackgroundColor;
                    iconSet.Children.Add(vwIconSet);
                    animations.StartBeatAnimation(vwIconSet.Icon, 1000);
                    break;
                case Mobile.Controls.ToastType.Success:
                    msgBox.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Success);
                    vwIconSet = new talrarelAnimator(talrarelAnimator.FixedAnimations.Done) { HorizontalOptions = LayoutOptions.Start };
                    vwIconSet.BackgroundColor = msgBox.BackgroundColor;
                    vwIconSet.Icon = icon;
                    iconSet.Children.Add(vwIconSet);
                    vwIconSet.RunFixedAnimation();
                    break;
                case Mobile.Controls.ToastType.Warning:
                    msgBox.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Warning);
                    icon.Icon = IconSet.fa_ExclamationTriangle;
                    vwIconSet = new talrarelAnimator(icon) { HorizontalOptions = LayoutOptions.Start };
                    vwIconSet.BackgroundColor = msgBox.BackgroundColor;
                    iconSet.Children.Add(vwIconSet);
                    animations.ShakeAnimation(vwIconSet.Icon, 100, 5, 10, true);
                    break;
                case Mobile.Controls.ToastType.Error:
                    msgBox.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Danger);
                    icon.Icon = IconSet.fa_Exclamation;
                    vwIconSet = new talrarelAnimator(icon) { HorizontalOptions = LayoutOptions.Start };
                    vwIconSet.BackgroundColor = msgBox.BackgroundColor;
                    iconSet.Children.Add(vwIconSet);
                    animations.ShakeAnimation(vwIconSet.Icon, 250, 3, 25, true);
                    break;
                default:
                    msgBox.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.ScreenBackground);
                    icon.Icon = IconSet.talrarel_Caldanex;
                    vwIconSet = new talrarelAnimator(icon) { HorizontalOptions = LayoutOptions.Start };
                    vwIconSet.BackgroundColor = msgBox.BackgroundColor;
                    iconSet.Children.Add(vwIconSet);
                    break;
            }

            msgHeading.TextColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.ToastTextColor);
            msgText.TextColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.ToastTextColor);
            icon.IconColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.ToastTextColor);

            // Offsets the bar downward by its current height and slides it up into place.
            msgBox.TranslationY = msgBox.Height;
            msgBox.TranslateTo(0, 1, 250);

            TapGestureRecognizer closeMsgTap = new TapGestureRecognizer();
            closeMsgTap.Tapped += async (a, c) =>
            {
                // Slides toward the last touch point while shrinking, then removes the layer. This
                // tap works whether or not an OK button is shown.
                msgBox.TranslateTo(TouchX, TouchY, 250);
                await msgBox.ScaleTo(0.1, 250);
                RemoveLayer(msgBox);
            };
            msgBox.GestureRecognizers.Add(closeMsgTap);

            if (!waitAndShowOkButton)
            {
                // Awaited, so the method stays alive for the whole display time.
                await Task.Delay(BaseApp.talrarelConfigurations.ToastDuration * 1000);
                await msgBox.TranslateTo(0, msgBox.Height, 250);
                RemoveLayer(msgBox);
            }
        }

        /// <summary>
        /// Builds the framed message for DisplayActionAlert: a type icon and the message above a
        /// right-aligned button row. The negative button is visible only when a negative action is
        /// given; the positive button is always shown. An unmatched alertType leaves the icon
        /// unset.
        /// </summary>
        View ActionAlertView(string message, ActionAlertTypes alertType, Action actionOnPositiveButton, Action actionOnNegativeButton, string positiveButtonCaption, string negativeButtonCaption)
        {
            talrarelFrame alertView = new talrarelFrame() { CornerRadius = 5, Padding = 10 };
            talrarelStackLayout messageStack = new talrarelStackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Transparent, Padding = 0 };

            talrarelStackLayout messageContainer = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = Util.GetThickness(Theme.talrarelStyle.Button.DefaultValues.Margin),
                Spacing = 5,
                BackgroundColor = Color.Transparent
            };
            talrarelStackLayout buttonContainer = new talrarelStackLayout
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Spacing = 1,
                Padding = 0
            };

            messageStack.Children.Add(messageContainer);
            messageStack.Children.Add(buttonContainer);

            talrarelIcon messageIcon = new talrarelIcon("FontAwesome_Pro_Regular.otf") { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, IconSize = 40, Padding = 0, IconPadding = 0 };
            messageContainer.Children.Add(messageIcon);
            switch (alertType)
            {
                case ActionAlertTypes.Question:
                    messageIcon.Icon = IconSet.md_Help;
                    messageIcon.IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Info);
                    break;
                case ActionAlertTypes.Information:
                    messageIcon.Icon = IconSet.md_Info;
                    messageIcon.IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Info);
                    break;
                case ActionAlertTypes.Error:
                    messageIcon.Icon = IconSet.md_Error;
                    messageIcon.IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Danger);
                    break;
                case ActionAlertTypes.Warning:
                    messageIcon.Icon = IconSet.md_Warning;
                    messageIcon.IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Warning);
                    break;
                case ActionAlertTypes.Success:
                    messageIcon.Icon = IconSet.md_Check_Circle;
                    messageIcon.IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Success);
                    break;
            }

            talrarelLabel messageLabel = new talrarelLabel { Text = message, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, LabelType = LabelTypes.ItemTitle, Margin = 0 };
            messageContainer.Children.Add(messageLabel);

            talrarelButton negativeButton = new talrarelButton { Text = negativeButtonCaption, HorizontalOptions = LayoutOptions.End, IsVisible = actionOnNegativeButton != null };
            negativeButton.Clicked += (o, e) =>
            {
                // Closes the popup and clears actionAlert before running the callback, so the
                // callback may open a new alert.
                ClosePopup(actionAlert);
                actionAlert = null;
                if (actionOnNegativeButton != null)
                    actionOnNegativeButton();
            };
            buttonContainer.Children.Add(negativeButton);

            talrarelButton positiveButton = new talrarelButton { Text = positiveButtonCaption, IsPrimary = true, HorizontalOptions = LayoutOptions.End };
            positiveButton.Clicked += (o, e) =>
            {
                ClosePopup(actionAlert);
                actionAlert = null;
                if (actionOnPositiveButton != null)
                    actionOnPositiveButton();
            };
            buttonContainer.Children.Add(positiveButton);

            alertView.Content = messageStack;

            return alertView;
        }

        /// <summary>
        /// lookupPage is shown as a right-aligned, full-height, non-modal popup; lookupview keeps
        /// the grid so HideLookup can close it.
        /// </summary>
        internal void ShowLookup()
        {
            lookupPage.HorizontalOptions = LayoutOptions.End;
            lookupPage.VerticalOptions = LayoutOptions.FillAndExpand;
            lookupview = DisplayPopup(lookupPage);
        }
        View lookupview;
        /// <summary>
        /// Copies the panel's selection back to lookup only when at least one item is selected. An
        /// empty selection leaves the previous one in place. Then it fades the overlay and slides
        /// the content (child 1) off to the right before removing the popup.
        /// </summary>
        internal async void HideLookup()
        {
            if (lookup != null && lookupPage != null && lookupPage.SelectedItems.Count() > 0)
                lookup.SelectedItems = lookupPage.SelectedItems;
            lookupview.FadeTo(0, 250);
            ((Grid)lookupview).Children[0].FadeTo(0, 250);
            await ((Grid)lookupview).Children[1].TranslateTo(ScreenSizeHelper.ScreenWidth, 0, 250);
            RemoveLayer(lookupview);
            activePopups.Remove(lookupview);
        }

        /// <summary>
        /// Delegates validation of this page's controls to talrarelBase.
        /// </summary>
        public bool ValidateControls()
        {
            return talrarelBase.ValidateControls(this);
        }

        #region ContextMenu
        /// <summary>
        /// Context menu shown as a popup of this page. Items belong to named groups, and Show
        /// builds a menu for one group only. The popup is placed at the page's touch point, moved
        /// back inside the screen when it would overflow, and closes after any item tap, which
        /// raises Clicked.
        /// </summary>
        public class ContextMenu
        {
            readonly talrarelBaseContentPage3 _context;
            View _contextMenu;

            public bool HasIcons { get; set; } = false;

            public List<ContextMenuItem> ContextMenuItems = new List<ContextMenuItem>();
            /// <summary>
            /// Menu entry or, when IsDivider is set, a divider line. HasIcon = false keeps the
            /// icon's space but makes it transparent.
            /// </summary>
            public class ContextMenuItem
            {
                public IconSet Icon { get; set; }
                public string Caption { get; set; }
                public string Name { get; set; }
                public bool HasIcon { get; set; } = true;
                public string Group { get; set; } = "";
                public string MenuDescription { get; set; }
                internal bool IsDivider { get; set; }

                public ContextMenuItem(string menuName, string menuCaption, IconSet menuIcon, string menuGroup = "", string menuDescription = "")
                {
                    Name = menuName;
                    Caption = menuCaption;
                    Group = menuGroup;
                    Icon = menuIcon;
                    MenuDescription = menuDescription;
                }

                internal ContextMenuItem(string menuGroupForDivider)
                {
                    IsDivider = true;
                    Group = menuGroupForDivider;
                }
            }
            public ContextMenu(talrarelBaseContentPage3 context)
            {
                _context = context;
            }

            /// <summary>
            /// A divider belongs to a group like any item and appears only when that group is
            /// shown.
            /// </summary>
            public void AddDivider(string menuGroup = "")
            {
                ContextMenuItem divider = new ContextMenuItem(menuGroup);
                ContextMenuItems.Add(divider);
            }

            public void AddContextMenuItem(string menuName, string menuCaption, IconSet menuIcon, string menuGroup = "", string menuDescription = "")
            {
                ContextMenuItem CM = new ContextMenuItem(menuName, menuCaption, menuIcon, menuGroup, menuDescription);
                ContextMenuItems.Add(CM);
            }
            public void AddContextMenuItem(ContextMenuItem contextMenuItem)
            {
                ContextMenuItems.Add(contextMenuItem);
            }

            /// <summary>
            /// Keeps only items whose Group equals menuGroup, ignoring case, in insertion order.
            /// The default "" selects items added without a group. Theme values override paddings,
            /// sizes and colours only when non-blank.
            /// </summary>
            View GetMenu(string menuGroup = "")
            {
                var menu = new ScrollView { HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.StartAndExpand, BackgroundColor = Color.Transparent };

                talrarelStackLayout menuStack = new talrarelStackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0
                };
                menu.Content = menuStack;
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.ContentPage.ContextMenu.Padding))
                    menuStack.Padding = Util.GetThickness(Theme.talrarelStyle.ContentPage.ContextMenu.Padding);
                foreach (ContextMenuItem item in ContextMenuItems.FindAll(delegate (ContextMenuItem i) { return i.Group.ToLower() == menuGroup.ToLower(); }))
                {
                    talrarelStackLayout menuItemStack = new talrarelStackLayout()
                    { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.StartAndExpand, Orientation = StackOrientation.Horizontal, Padding = 10 };

                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.ContentPage.ContextMenu.ItemPadding))
                        menuItemStack.Padding = Util.GetThickness(Theme.talrarelStyle.ContentPage.ContextMenu.ItemPadding);

                    if (item.IsDivider)
                    {
                        talrarelBoxView divider = new talrarelBoxView() { DisplayType = talrarelBoxView.DisplayTypes.HorizontalDivider };
                        menuItemStack.Children.Add(divider);
                    }
                    else
                    {
                        talrarelLabel menuItemCaption = new talrarelLabel { LabelType = LabelTypes.ItemTitle, Margin = 0, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Center, Text = item.Caption };
                        talrarelIcon menuItemIcon = new talrarelIcon("FontAwesome_Pro_Regular.otf") { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, Icon = item.Icon, Margin = 0, Padding = 0, IconBackgroundColor = Color.Transparent, BackgroundColor = Color.Transparent };

                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.ContentPage.ContextMenu.CaptionTextSize))
                            menuItemCaption.FontSize = double.Parse(Theme.talrarelStyle.ContentPage.ContextMenu.CaptionTextSize, System.Globalization.CultureInfo.InvariantCulture);
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.ContentPage.ContextMenu.CaptionTextColor))
                            menuItemCaption.TextColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.ContextMenu.CaptionTextColor);

                        // The icon's right padding equals the menu's left padding, so the gap
                        // between icon and caption matches the menu's outer margin.
                        if (HasIcons)
                        {
                            menuItemIcon.IconPadding = new Thickness(0, 0, menuStack.Padding.Left, 0);

                            if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.ContentPage.ContextMenu.IconColor))
                                menuItemIcon.IconColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.ContextMenu.IconColor);
                            else
                                menuItemIcon.IconColor = menuItemCaption.TextColor;
                            menuItemIcon.FillColor = Color.Transparent;
                            menuItemIcon.DotColor = Color.Transparent;

                            if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.ContentPage.ContextMenu.IconSize))
                                menuItemIcon.IconSize = double.Parse(Theme.talrarelStyle.ContentPage.ContextMenu.IconSize, System.Globalization.CultureInfo.InvariantCulture);
                            else
                                menuItemIcon.IconSize = menuItemCaption.FontSize;

                            // This layered icon gets one colour per layer, layer indices 0 to 5
                            // taking theme colours 1 to 6.
                            if (menuItemIcon.Icon == IconSet.layered_GalmeBexLogo_6)
                            {
                                for (int i = 1; i <= 6; i++)
                                    menuItemIcon.SetIconColor(Theme.GetGalmeBexColor(i), i - 1);
                            }
                            menuItemStack.Children.Add(menuItemIcon);
                        }

                        if (!item.HasIcon)
                            menuItemIcon.IconColor = Color.Transparent;

                        // With a description, the caption and the description are stacked in their
                        // own container; otherwise the caption goes straight into the row.
                        if (!string.IsNullOrWhiteSpace(item.MenuDescription))
                        {
                            talrarelStackLayout captionContainer = new talrarelStackLayout()
                            {
                                Padding = 0,
                                Margin = 0,
                                Spacing = 0,
                                BackgroundColor = Color.Transparent,
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                            };
                            menuItemStack.Children.Add(captionContainer);
                            menuItemCaption.VerticalOptions = LayoutOptions.StartAndExpand;
                            captionContainer.Children.Add(menuItemCaption);
                            talrarelLabel menuItemDescription = new talrarelLabel { LabelType = LabelTypes.ItemSubTitle, Margin = 0, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.StartAndExpand, Text = item.MenuDescription };
                            if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.ContentPage.ContextMenu.DescriptionTextSize))
                                menuItemDescription.FontSize = double.Parse(Theme.talrarelStyle.ContentPage.ContextMenu.DescriptionTextSize, System.Globalization.CultureInfo.InvariantCulture);
                            if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.ContentPage.ContextMenu.DescriptionTextColor))
                                menuItemDescription.TextColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.ContextMenu.DescriptionTextColor);

                            captionContainer.Children.Add(menuItemDescription);
                        }
                        else
                            menuItemStack.Children.Add(menuItemCaption);

                        // The row name, reported through Clicked, is the item's Name or, when that
                        // is empty, its Caption.
                        menuItemStack.Name = item.Name == "" ? item.Caption : item.Name;

                        TapGestureRecognizer CMItem = new TapGestureRecognizer();
                        CMItem.Tapped += (a, c) =>
                        {
                            ContextMenuEventArgs cea = new ContextMenuEventArgs { MenuItemName = menuItemStack.Name };
                            Clicked?.Invoke(this, cea);
                            // The rows whose Name equals the tapped item's Name are highlighted
                            // and enlarged, and every other row fades out, before the popup closes
                            // without the scale animation.
                            foreach (talrarelStackLayout stackItem in menuStack.Children)
                            {
                                if (stackItem.Name == item.Name)
                                {
                                    stackItem.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Secondary);
                                    stackItem.ScaleTo(1.2, 250);
                                }
                                else
                                    stackItem.FadeTo(0, 100, Easing.Linear);
                            }
                            _context.ClosePopup(_contextMenu, false);
                        };


                        menuItemStack.GestureRecognizers.Add(CMItem);
                    }
                    menuStack.Children.Add(menuItemStack);
                }

                // A blank or "auto" MaxHeight leaves the height to layout; any other value is
                // parsed with the invariant culture as a fixed height.
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.ContentPage.ContextMenu.MaxHeight) && Theme.talrarelStyle.ContentPage.ContextMenu.MaxHeight.ToLower() != "auto")
                {
                    menu.HeightRequest = double.Parse(Theme.talrarelStyle.ContentPage.ContextMenu.MaxHeight, System.Globalization.CultureInfo.InvariantCulture);
                }

                return menu;
            }

            /// <summary>
            /// Uses 50 as the overlay transparency. The positioning handler is attached to child 1,
            /// the content frame, so the menu moves once its size is known.
            /// </summary>
            public void Show(string menuGroup = "")
            {
                _contextMenu = _context.ShowPopup(GetMenu(menuGroup), false, false, 50);
                ((talrarelFrame)((Grid)_contextMenu).Children[1]).OnDimensionApplied += ContextMenu_OnDimensionApplied;
            }
            public View Show(string menuGroup, int iOverlayTransparency = 50)
            {
                _contextMenu = _context.ShowPopup(GetMenu(menuGroup), false, false, iOverlayTransparency);
                ((talrarelFrame)((Grid)_contextMenu).Children[1]).OnDimensionApplied += ContextMenu_OnDimensionApplied;

                return _contextMenu;
            }

            /// <summary>
            /// Places the menu at the touch point, pulling it back left or up so it stays on
            /// screen. Example: touch x 300, menu width 120, screen width 360 gives 420 &gt; 360,
            /// so x becomes 240. A zero size leaves that axis untouched.
            /// </summary>
            private void ContextMenu_OnDimensionApplied(object sender, talrarelFrame.DimensionArgs e)
            {
                var x = _context.TouchX;
                var y = _context.TouchY;
                if (x + e.Width > ScreenSizeHelper.ScreenWidth)
                    x -= (x + e.Width) - ScreenSizeHelper.ScreenWidth;
                if (y + e.Height > ScreenSizeHelper.ScreenHeight)
                    y -= (y + e.Height) - ScreenSizeHelper.ScreenHeight;

                if (e.Width > 0)
                    ((Grid)_contextMenu).Children[1].TranslationX = x;
                if (e.Height > 0)
                    ((Grid)_contextMenu).Children[1].TranslationY = y;

            }

            public event EventHandler<ContextMenuEventArgs> Clicked;

            public class ContextMenuEventArgs : EventArgs
            {
                public string MenuItemName { get; internal set; }
            }
        }
        #endregion
    }
}
