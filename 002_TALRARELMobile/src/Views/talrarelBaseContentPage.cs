/*
 * Builds an abstract Xamarin.Forms page that wraps a caller's view in a vertical scroll area with
 * an optional pinned bottom strip, and can draw its own title bar through a nested control
 * template. The title bar reads the page's bindable properties by name and reports toolbar clicks
 * through one static event. Popups, action alerts, attachments, camera prompts and lookups are all
 * shown through one slot, SlideMenu, and the DisplaySlider event. When
 * talrarelConfigurations.ApplyTheme is set, theme values are applied at construction and again on
 * every appearance, which also fixes the page's stack position and navigation icon once.
 */
using System; 
using System.Collections.Generic; 
using System.ComponentModel; 
using System.Linq; 
using System.Reflection; 
using System.Runtime.CompilerServices; 
using System.Threading.Tasks; 
using Xamarin.Forms; 
using TALRAREL.Mobile.BaseApp; 
using TALRAREL.Mobile.Controls; 
using TALRAREL.Mobile.Interfaces; 
using TALRAREL.Mobile.Utils; 

namespace TALRAREL.Mobile.Views 
{
	/// <summary>
	/// Derived pages must assign ContentScroll for their view to appear inside the scroll and
	/// bottom layout built here.
	/// </summary>
	public abstract class talrarelBaseContentPage : ContentPage, IMenuContainerPage, IPopupContainerPage, INotifyPropertyChanged
	{
		/// <summary>
		/// Zero means the page has not yet appeared; OnAppearing replaces it once with the
		/// navigation stack count and never resets it.
		/// </summary>
		public static readonly BindableProperty PageNumberInStackProperty = BindableProperty.Create("PageNumberInStack", typeof(int), typeof(Label), 0);
		public int PageNumberInStack
		{
			get
            {
				return (int)GetValue(PageNumberInStackProperty);
			}

			internal set
            {
				SetValue(PageNumberInStackProperty, value);
			}
		}

		/// <summary>
		/// Defaults to true; the skin's header frame binds its IsVisible to this property by name,
		/// so false hides the whole title bar.
		/// </summary>
		internal static readonly BindableProperty IsVisibleTitleBarProperty = BindableProperty.Create("IsVisibleTitleBar", typeof(bool), typeof(StackLayout), true);
		public bool IsVisibleTitleBar
		{
			get
            {
				return (bool)GetValue(IsVisibleTitleBarProperty);
			}

			set
            {
				SetValue(IsVisibleTitleBarProperty, value);
			}
		}

		/// <summary>
		/// Bound by name to the background of the skin's header row.
		/// </summary>
		public static readonly BindableProperty TitleBarBackgroundColorProperty = BindableProperty.Create("TitleBarBackgroundColor", typeof(Color), typeof(talrarelStackLayout), Color.Default);
		public Color TitleBarBackgroundColor
		{
			get
            {
				return (Color)GetValue(TitleBarBackgroundColorProperty);
			}

			set
            {
				SetValue(TitleBarBackgroundColorProperty, value);
			}
		}

		/// <summary>
		/// Bound by name to both the title label's text color and the navigation icon's color.
		/// </summary>
		public static readonly BindableProperty TitleBarTextColorProperty = BindableProperty.Create("TitleBarTextColor", typeof(Color), typeof(talrarelLabel), Color.Default);
		public Color TitleBarTextColor
		{
			get
            {
				return (Color)GetValue(TitleBarTextColorProperty);
			}

			set
            {
				SetValue(TitleBarTextColorProperty, value);
			}
		}

		public delegate void clickDelegate(ToolbarItemClickedEventArgs args);

		/// <summary>
		/// Each new list is pushed into pageBar by OnPageToolbarChanged; the skin's own toolbar
		/// binds to this property separately by name.
		/// </summary>
		public static readonly BindableProperty PageToolbarItemsProperty = BindableProperty.Create("PageToolbarItems", typeof(List<talrarelToolbarItem>),
			typeof(talrarelBaseContentPage),
			default(List<talrarelToolbarItem>),
			BindingMode.OneWay,
			propertyChanged: OnPageToolbarChanged);
		/// <summary>
		/// A null new value is passed through to pageBar unchanged.
		/// </summary>
		private static void OnPageToolbarChanged(BindableObject bindable, object oldValue, object newValue)
		{
			((talrarelBaseContentPage)bindable).pageBar.ToolbarItems = (List<talrarelToolbarItem>)newValue;
		}
		public List<talrarelToolbarItem> PageToolbarItems
		{
			get
            {
				return (List<talrarelToolbarItem>)GetValue(PageToolbarItemsProperty);
			}
			set
            {
				SetValue(PageToolbarItemsProperty, value);
			}
		}
		/// <summary>
		/// Static, so one subscription receives toolbar clicks from every page that uses the skin,
		/// and it stays attached until removed.
		/// </summary>
		public static event clickDelegate PageToolbarItemClicked;
		/// <summary>
		/// Called by the skin's toolbar handler; with no subscribers nothing happens.
		/// </summary>
		internal static void callPageToolbarClickEvent(ToolbarItemClickedEventArgs args)
		{
			PageToolbarItemClicked?.Invoke(args);
		}

		/// <summary>
		/// Starts as the home icon; OnAppearing picks back arrow, menu or brand icon on first
		/// appearance.
		/// </summary>
		public static readonly BindableProperty TitleBarNavIconProperty = BindableProperty.Create("TitleBarNavIcon", typeof(IconSet), typeof(talrarelIcon), IconSet.md_Home);
		public IconSet TitleBarNavIcon
		{
			get
            {
				return (IconSet)GetValue(TitleBarNavIconProperty);
			}

			set
            {
				SetValue(TitleBarNavIconProperty, value);
			}
		}
		/// <summary>
		/// Theme arguments kept from the constructor so OnAppearing can call Theme.SetTheme again
		/// with the same values.
		/// </summary>
		private readonly long PropertyhMy;
		private readonly string ThemeFileName = "", VariationThemeName = "";
		private bool isDetailPage;
		private talrarelSlideMenuView slideMenu;
		/// <summary>
		/// Raised after SlideMenu has been replaced; showing the slider is left to whoever
		/// subscribes, so without a subscriber nothing is displayed.
		/// </summary>
		internal event EventHandler DisplaySlider;
		/// <summary>
		/// The slider built by the latest DisplayPageSlider call; the alert and popup methods ask
		/// it whether it is still shown before opening another.
		/// </summary>
		internal talrarelSliderPage sliderPage;

		/// <summary>
		/// maincontentStack holds the scroll view followed by the bottom strip; usercontentStack
		/// sits inside the scroll and holds the caller's single view.
		/// </summary>
		private readonly talrarelStackLayout maincontentStack, usercontentStack;
        private readonly ScrollView contentscroll;

        /// <summary>
        /// Hidden until a child is added; the add and remove handlers that toggle it are attached
        /// in the ContentScroll setter.
        /// </summary>
        public talrarelStackLayout FixedContentAtBottom;

		/// <summary>
		/// Returns the caller's view, the first child of the inner stack, or null before anything
		/// is assigned.
		/// </summary>
		public View ContentScroll
		{
			get
			{
				if (usercontentStack.Children.Count > 0)
					return usercontentStack.Children[0];
				return null;
			}

			// Each assignment replaces the inner view, appends the scroll view and bottom strip to
			// the outer stack, makes that stack the page content and subscribes the bottom strip
			// handlers.
			set
			{
				usercontentStack.Children.Clear();
				usercontentStack.Children.Add(value);
				// With theming, padding moves from the page to the inner stack so the scroll view
				// spans the whole page and the content is padded inside it.
				if (talrarelConfigurations.ApplyTheme)
				{
					Padding = 0;
					usercontentStack.Padding = Util.GetThickness(Theme.talrarelStyle.ContentPage.DefaultValues.Padding);
					// Copies the left, right and bottom insets with a zero top, so a theme padding
					// of 10 on each side gives the bottom strip 10,0,10,10.
					FixedContentAtBottom.Padding = new Thickness(usercontentStack.Padding.Left, 0, usercontentStack.Padding.Right, usercontentStack.Padding.Bottom);
				}
				maincontentStack.Children.Add(contentscroll);
				maincontentStack.Children.Add(FixedContentAtBottom);
				contentscroll.Content = usercontentStack;
				Content = maincontentStack;
				FixedContentAtBottom.ChildAdded += FixedContentAtBottom_ChildAdded;
				FixedContentAtBottom.ChildRemoved += FixedContentAtBottom_ChildRemoved;
			}
		}

		/// <summary>
		/// Hides the strip once its last child is removed, so an empty strip takes no space.
		/// </summary>
		private void FixedContentAtBottom_ChildRemoved(object sender, ElementEventArgs e)
		{
			if (FixedContentAtBottom.Children.Count <= 0)
				FixedContentAtBottom.IsVisible = false;
		}

		private void FixedContentAtBottom_ChildAdded(object sender, ElementEventArgs e)
		{
			FixedContentAtBottom.IsVisible = true;
		}

		/// <summary>
		/// Each call builds a new slider page around the view and installs it through the SlideMenu
		/// setter, which detaches the previous one.
		/// </summary>
		public void DisplayPageSlider(View view, SliderOrientation sliderOrientation, double sliderHeight = 0, double sliderWidth = 0, bool isFullScreen = false, double leftMargin = 0, bool swipeToClose = true, Color? sliderBackgroundColor = null)
		{
			sliderPage = new talrarelSliderPage(view, sliderOrientation, sliderHeight, sliderWidth, isFullScreen, leftMargin)
			{
				Content = view
			};
			// Left null, the slider keeps whatever background its own constructor sets.
			if (sliderBackgroundColor != null)
				sliderPage.BackgroundColor = (Color)sliderBackgroundColor;
			SlideMenu = sliderPage;
			// Set after SlideMenu is assigned, on the same slider object just stored there.
			SlideMenu.SwipeToClose = swipeToClose;
			DisplaySlider?.Invoke(this, null);
		}

		/// <summary>
		/// Shows an error toast and returns when the current slider still reports itself as shown,
		/// so only one alert or popup is open at a time.
		/// </summary>
		public void DisplayActionAlert(string message, ActionAlertTypes alertType, string positiveButtonCaption = "OK", Action actionOnPositiveButton = null, string negativeButtonCaption = "CANCEL", Action actionOnNegativeButton = null, bool isModal = false)
		{
			if (sliderPage != null && sliderPage.GetIsShown.Invoke())
			{
				DisplayToast("Cannot display Action Alert when another instance (of Action Alert or Popup) is already open", ToastType.Error, "ERROR");
				return;
			}
			// Blank or whitespace captions fall back to the defaults, so a caption of "  " becomes
			// "OK" or "CANCEL".
			talrarelActionAlertPage actionAlert = new talrarelActionAlertPage(this, message, alertType, actionOnPositiveButton, actionOnNegativeButton, string.IsNullOrWhiteSpace(positiveButtonCaption) ? "OK" : positiveButtonCaption, string.IsNullOrWhiteSpace(negativeButtonCaption) ? "CANCEL" : negativeButtonCaption, isModal);

			DisplayPageSlider(actionAlert.Content, SliderOrientation.BottomToTop, isFullScreen: true);
			// Applied after DisplayPageSlider because that call has just replaced sliderPage with
			// a new object.
			sliderPage.BackgroundColor = Color.Transparent;
		}

		/// <summary>
		/// Uses the same one-at-a-time guard as DisplayActionAlert, but also treats a missing
		/// GetIsShown delegate as not shown.
		/// </summary>
		public void DisplayPopup(View view, bool isModal = false, bool swipeToClose = true)
		{
			if (sliderPage != null && sliderPage.GetIsShown != null && sliderPage.GetIsShown.Invoke())
			{
				DisplayToast("Cannot display Popup when another instance (of Popup or Action Alert) is already open", ToastType.Error, "ERROR");
				return;
			}
			talrarelPopupView popupView = new talrarelPopupView(this, view, isModal);

			DisplayPageSlider(popupView.Content, SliderOrientation.BottomToTop, isFullScreen: true, swipeToClose: swipeToClose);
			sliderPage.BackgroundColor = Color.Transparent;
		}

		/// <summary>
		/// Created lazily by ShowLookup and then reused, so its SelectedItems persist between
		/// openings until HideMenu copies them to lookup.
		/// </summary>
		internal talrarelLookupPage lookupPage;
		internal void ShowAttachments(AttachmentObjectType AttachmentObjectType, long RecordId)
		{
			talrarelAttachmentPage attach = new talrarelAttachmentPage(this, AttachmentObjectType, RecordId);
			// Attachments are loaded before the slider is shown, using the default size and not
			// full screen.
			attach.LoadAttachments();
			DisplayPageSlider(attach.Content, SliderOrientation.BottomToTop);
		}
		/// <summary>
		/// Waits for a source choice, then shows a confirmation slider only when the camera
		/// produced a picture or a file path; otherwise it returns without calling either action.
		/// </summary>
		internal async void ShowCamera(Action<CameraResult> actionOK, Action actionCancel)
		{
			talrarelCamera camera = new talrarelCamera();
			// The result is compared with the literal button captions, so changing a caption here
			// means changing the matching comparison.
			string buttonChoice = await DisplayActionSheet("Photos?", "Cancel", null, "Take a Picture", "Select from Gallery");
			if (buttonChoice == "Take a Picture")
			{
				await camera.TakePicture();
			}
			else if (buttonChoice == "Select from Gallery")
			{
				await camera.ShowGallery();
			}
			// A result with only a file path still opens the confirmation slider.
			if (camera.Picture != null || !string.IsNullOrWhiteSpace(camera.FilePath))
			{
				talrarelStackLayout cameraMainLayout = new talrarelStackLayout() { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand };

				talrarelImage photo = new talrarelImage
				{
					WidthRequest = 100,
					HeightRequest = 100,
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.Start,
					Source = camera.Picture
				};
				cameraMainLayout.Children.Add(photo);

				talrarelStackLayout cameraLayout = new talrarelStackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
				cameraMainLayout.Children.Add(cameraLayout);

				talrarelLabel Title = new talrarelLabel()
				{
					Text = "Would you like to upload this image?",
					LabelType = LabelTypes.ItemTitle
				};

				cameraLayout.Children.Add(Title);
				talrarelStackLayout cameraButtonLayout = new talrarelStackLayout() { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand };
				cameraLayout.Children.Add(cameraButtonLayout);

				// OK hands both the file path and the picture to the caller, then closes the
				// slider through HideMenu.
				talrarelButton btn1 = new talrarelButton() { Caption = "OK" };
				btn1.Clicked += (object o, EventArgs e) =>
				{
					actionOK(new CameraResult { FilePath = camera.FilePath, Picture = camera.Picture });
					HideMenu();
				};

				cameraButtonLayout.Children.Add(btn1);
				// Cancel runs the caller's action before closing the slider.
				talrarelButton btn2 = new talrarelButton() { Caption = "Cancel" };
				btn2.Clicked += (object o, EventArgs e) =>
				{
					actionCancel();
					HideMenu();
				};
				cameraButtonLayout.Children.Add(btn2);

				DisplayPageSlider(cameraMainLayout, SliderOrientation.BottomToTop);
			}
		}

		internal void ShowLookup()
		{
			// Created once per page and reused; it slides in from the right, unlike the other
			// sliders, which rise from the bottom.
			if (lookupPage is null)
				lookupPage = new talrarelLookupPage(this);
			DisplayPageSlider(lookupPage.Content, SliderOrientation.RightToLeft);
		}
		/// <summary>
		/// Assigned from outside; HideMenu does nothing while HideMenuAction is null.
		/// </summary>
		public Action ShowMenuAction { get; set; }
		public Action HideMenuAction { get; set; }
		/// <summary>
		/// After hiding, copies the lookup page's selections into the lookup control only when
		/// there is at least one, so an empty selection leaves the control's earlier value
		/// unchanged.
		/// </summary>
		public void HideMenu()
		{
			if (HideMenuAction is object)
            {
				HideMenuAction();
				if (lookup != null && lookupPage != null && lookupPage.SelectedItems.Count() > 0)
					lookup.SelectedItems = lookupPage.SelectedItems;
            }
		}

		/// <summary>
		/// Named popups; the dictionary is created in Initialize, so it stays null if an exception
		/// is thrown before that line runs.
		/// </summary>
		public Dictionary<string, talrarelSlidePopupView> PopupViews { get; set; }
		public Action<string> ShowPopupAction { get; set; }
		public Action HidePopupAction { get; set; }
		/// <summary>
		/// Forwards the name to ShowPopupAction, and does nothing when no action is assigned.
		/// </summary>
		public void ShowPopup(string name)
		{
			if (ShowPopupAction is object)
				ShowPopupAction(name);
		}
		public void HidePopup()
		{
			if (HidePopupAction is object)
				HidePopupAction();
		}

		/// <summary>
		/// The control that receives lookupPage's selections when HideMenu runs.
		/// </summary>
		internal talrarelLookup lookup;
		public bool ValidateControls()
		{
			return talrarelBase.ValidateControls(this);
		}

		public void DisplayToast(string ToastMessage, ToastType type, string ToastHeading = "")
		{
			talrarelBase.DisplayToast(this, ToastMessage, type, ToastHeading);
		}

		/// <summary>
		/// The layout objects are built before the try block so that they exist even if theming or
		/// Initialize throws; errors are then shown as a toast instead of being thrown.
		/// </summary>
		public talrarelBaseContentPage(long PropertyhMy = 0, string ThemeFileName = "", string VariationThemeName = "")
		{
			maincontentStack = new talrarelStackLayout()
			{
				Padding = 0,
				Spacing = 0,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};

			contentscroll = new ScrollView()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Orientation = ScrollOrientation.Vertical,
				BackgroundColor = Color.Transparent
			};

			usercontentStack = new talrarelStackLayout()
			{
				BackgroundColor = Color.Transparent,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0
			};
			
			FixedContentAtBottom = new talrarelStackLayout()
			{
				BackgroundColor = Color.Transparent,
				Padding = 0,
				Spacing = 0,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End,
				Orientation = StackOrientation.Vertical,
				IsVisible = false
			};

			pageBar = new talrarelToolbar();

			try
			{
				this.PropertyhMy = PropertyhMy;
				this.ThemeFileName = ThemeFileName;
				this.VariationThemeName = VariationThemeName;
				if (talrarelConfigurations.ApplyTheme)
					Theme.SetTheme(this.PropertyhMy, this.ThemeFileName, this.VariationThemeName);
				Initialize();
			}
			catch (Exception ex)
			{
				// The toast carries the message with its stack trace, headed by the exception
				// source.
				DisplayToast(ex.Message + " TRACE:" + ex.StackTrace, ToastType.Error, ex.Source);
			}
		}
		/// <summary>
		/// Chooses between the custom title bar skin and the native navigation bar, and creates
		/// PopupViews; any exception becomes an error toast.
		/// </summary>
		public void Initialize()
		{
			try
			{
				if (talrarelConfigurations.UseTALRARELNavigationBar)
				{
					// Hides the native bar so that the skin's own header replaces it.
					NavigationPage.SetHasNavigationBar(this, false);
					ControlTemplate = new ControlTemplate(typeof(talrarelAppSkin));
				}
				else
				{
					NavigationPage.SetHasNavigationBar(this, true);
					// Without the skin, theme padding is applied directly to the page, and only
					// when the theme sets a padding value.
					if (talrarelConfigurations.ApplyTheme)
						if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.ContentPage.DefaultValues.Padding))
							Padding = Util.GetThickness(Theme.talrarelStyle.ContentPage.DefaultValues.Padding);
				}
				PopupViews = new Dictionary<string, talrarelSlidePopupView>();
			}
			catch (Exception ex)
			{
				DisplayToast(ex.Message + " TRACE:" + ex.StackTrace, ToastType.Error, ex.Source);
			}
		}

		/// <summary>
		/// On every appearance: plays the entrance animation, closes any open slider, reapplies the
		/// theme and background, then on first appearance only records the stack position and picks
		/// the navigation icon.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();
			talrarelBase.AnimateOnAppear(this);
			HideMenu();
			if (talrarelConfigurations.ApplyTheme)
			{
				Theme.SetTheme(PropertyhMy, ThemeFileName, VariationThemeName);
				if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.ContentPage.DefaultValues.BackgroundColor))
					BackgroundColor = Util.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.BackgroundColor);
			}
			if (PageNumberInStack == 0)//the first instance of content page in the stack
			{
				// For example, a stack count of 3 stores 3 and shows a back arrow, while a count
				// of 1 shows the menu icon for a detail page and the brand icon otherwise.
				PageNumberInStack = Navigation.NavigationStack.Count;
				if (PageNumberInStack > 1)//pages displayed from master detail are also included in stack. So we check greater than 1
					TitleBarNavIcon = IconSet.md_Arrow_Back;
				else if (IsDetailPage)
					TitleBarNavIcon = IconSet.md_Menu;
				else
					TitleBarNavIcon = IconSet.talrarel_Caldanex;
			}
			SetSelectedMenuItemBackground();
			// The status bar is shown again on every appearance, even if a page hid it.
			SetStatusBarVisibility(true);
		}
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Calls HideMenuAction directly, so lookup selections are not copied back here as they
			// are in HideMenu.
			HideMenuAction?.Invoke();
		}

		/// <summary>
		/// When the stack holds more than one page, marks the shared master-detail menu entry whose
		/// page type matches this page and clears the background of every other entry.
		/// </summary>
		private void SetSelectedMenuItemBackground()
		{
			if (Navigation.NavigationStack.Count > 1)//may be a menu page
			{
				if (talrarelNavigationPage.ParentMasterDetail != null)
				{
					talrarelMenuSet Menu = talrarelNavigationPage.ParentMasterDetail.Menu;
					for (int k = 0; k < Menu.MenuItems.Count; k++)
					{
						if (Menu.MenuItems[k].MenuPage == this.GetType())
						{
							if (talrarelConfigurations.ApplyTheme)
							{
								if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.SelectedItem))
									Menu.MenuItems[k].BackgroundColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.SelectedItem);
								if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.StatusIconColor))
									Menu.MenuItems[k].MenuVerticalHighlighter.BorderColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.StatusIconColor);
							}
						}
						else
						{
							Menu.MenuItems[k].BackgroundColor = Color.Transparent;
							if (talrarelConfigurations.ApplyTheme)
							{
								if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.BackgroundColor))
									Menu.MenuItems[k].MenuVerticalHighlighter.BorderColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.SelectedItem);
							}
						}
						// Records this page's type as the menu's home type; the value is written
						// on each pass through the loop.
						talrarelNavigationPage.ParentMasterDetail.Menu.MenuHome = GetType();
					}
				}
			}
		}
		/// <summary>
		/// Per-page reference, separate from the static talrarelNavigationPage.ParentMasterDetail;
		/// SetMenuStatusIcon fills it in on demand.
		/// </summary>
		public talrarelMasterDetail ParentMasterDetail { get; set; }

		public bool IsDetailPage
		{
			get
			{
				return isDetailPage;
			}

			// Any assignment, true or false, sets the navigation icon to the menu icon;
			// OnAppearing may change it again on first appearance.
			internal set
			{
				isDetailPage = value;
				TitleBarNavIcon = IconSet.md_Menu;
			}
		}

		/// <summary>
		/// Uses the platform IStatusBar implementation registered with DependencyService.
		/// </summary>
		public void SetStatusBarVisibility(bool isVisible)
		{
			if (isVisible)
				DependencyService.Get<IStatusBar>().ShowStatusBar();
			else
				DependencyService.Get<IStatusBar>().HideStatusBar();
		}

		public void SetStatusBarColor(Color color)
		{
			DependencyService.Get<IStatusBar>().SetStatusBarColor(color);
		}

		/// <summary>
		/// Builds a checkmark icon styled from the theme's status icon color and size, then applies
		/// it through the other overload.
		/// </summary>
		public void SetMenuStatusIcon(talrarelBaseContentPage detailPage)
		{
			talrarelIcon statusIcon = new talrarelIcon("FontAwesome_Pro_Regular.otf");
			statusIcon.Icon = IconSet.talrarel_Checkmark_Alt;
			statusIcon.IconBackgroundColor = Color.Transparent;

			if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.StatusIconColor))
			{
				statusIcon.IconColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.StatusIconColor);
			}
			if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.StatusIconSize))
			{
				// Parsed with the invariant culture, so "18.5" gives 18.5 whatever the device
				// locale.
				statusIcon.IconSize = double.Parse(Theme.talrarelStyle.MasterDetailPage.MenuSet.StatusIconSize, System.Globalization.CultureInfo.InvariantCulture);
			}
			SetMenuStatusIcon(detailPage, statusIcon);
		}

		/// <summary>
		/// Finds the menu entry whose page type matches detailPage and copies only Icon, IconColor,
		/// IconBackgroundColor and IconSize onto that entry's existing status icon, stopping at the
		/// first match.
		/// </summary>
		public void SetMenuStatusIcon(talrarelBaseContentPage detailPage, talrarelIcon statusIcon)
		{
			// A non-detail page pushed above the root takes the shared master-detail reference the
			// first time this is called.
			if (ParentMasterDetail == null && !IsDetailPage &&
				Navigation.NavigationStack.Count > 1 && talrarelNavigationPage.ParentMasterDetail != null)
			{
				ParentMasterDetail = talrarelNavigationPage.ParentMasterDetail;
			}
			if (ParentMasterDetail != null)
			{
				talrarelMenuSet Menu = ParentMasterDetail.Menu;
				for (int k = 0; k < Menu.MenuItems.Count; k++)
				{
					if (Menu.MenuItems[k].MenuPage == detailPage.GetType())
					{
						// GetRuntimeProperties includes inherited properties, so the four names
						// are found even when they are declared on a base type.
						List<PropertyInfo> PropertyList = statusIcon.GetType().GetRuntimeProperties().ToList<PropertyInfo>();
						foreach (PropertyInfo property in PropertyList)
						{
							if (property.Name == "Icon" || property.Name == "IconColor" || property.Name == "IconBackgroundColor" || property.Name == "IconSize")
							{
								Menu.MenuItems[k].MenuStatusIcon.GetType().GetRuntimeProperty(property.Name).SetValue(Menu.MenuItems[k].MenuStatusIcon, property.GetValue(statusIcon));
							}
						}
						break;
					}
				}
			}
		}

        /// <summary>
        /// Records every size this page is given in the static helper before base layout runs.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
			ScreenSizeHelper.ScreenWidth = width;
			ScreenSizeHelper.ScreenHeight = height;
			base.OnSizeAllocated(width, height);
		}

        /// <summary>
        /// Returns without navigating for a null destination or an empty stack.
        /// </summary>
        internal async Task PopToPage(Page destination)
		{
			List<Page> pages = Navigation.NavigationStack.ToList();
			if (destination == null)
			{
				return;
			}
			if (pages == null || pages.Count() == 0)
			{
				return;
			}
			// Walking from the top, pages are removed until one of the destination's type is
			// reached, and the top page is kept for PopAsync; for A,B,C,D with destination B, C is
			// removed and D is popped, leaving B on top.
			if (pages.Contains(destination))
			{
				pages.Reverse();
				foreach (Page p in pages)
				{
					if (p.GetType() == destination.GetType())
					{
						// Matches by type, so the first page of the same type from the top stops
						// the walk even if it is a different instance.
						break;
					}
					if (p != pages[0])
					{
						Navigation.RemovePage(p);
					}
				}
			}
			else
			{
				pages.Reverse();
				// A destination not in the stack is inserted under the current top page, so for
				// A,B with X the stack becomes A,X,B and the pop leaves X showing.
				Navigation.InsertPageBefore(destination, pages[0]);
			}
			await Navigation.PopAsync();
		}
		/// <summary>
		/// Reassigning detaches the old slide view from this page and parents the new one to it, so
		/// only the current slider belongs to the page.
		/// </summary>
		public talrarelSlideMenuView SlideMenu
		{
			get
            {
				return slideMenu;
			}

			set
            {
				if (slideMenu != null)
				{
					slideMenu.Parent = null;
				}
				slideMenu = value;
				if (slideMenu != null)
				{
					slideMenu.Parent = this;
				}
			}
		}
		/// <summary>
		/// Private toolbar that receives each PageToolbarItems list; it is created in the
		/// constructor before Initialize runs.
		/// </summary>
		talrarelToolbar pageBar;
		/// <summary>
		/// Starts with an empty handler so invoking it needs no subscriber; it is raised with null
		/// event arguments.
		/// </summary>
		internal event PropertyChangedEventHandler PushNotificationEnabledPropertyChanged = (s, e) => { };
		internal void TogglePushNotification()
        {
			PushNotificationEnabledPropertyChanged?.Invoke(this, null);
		}


		/// <summary>
		/// Control template root: a header with navigation icon, title and toolbar, followed by a
		/// ContentPresenter where the page's Content is placed.
		/// </summary>
		class talrarelAppSkin : StackLayout
		{
			public talrarelAppSkin()
			{
				StackLayout headerLayout = new StackLayout();

				HorizontalOptions = LayoutOptions.FillAndExpand;
				VerticalOptions = LayoutOptions.FillAndExpand;
				Spacing = 0;

				talrarelFrame headerframe = new talrarelFrame //to simulate drop shadow which is disabled on iOS
				{
					HasShadow = true,
					Padding = new Thickness(0, 0, 0, 0),
					HorizontalOptions = LayoutOptions.FillAndExpand,
				};
				// All header bindings use page property names, so renaming those properties breaks
				// the bindings silently.
				headerframe.SetBinding(IsVisibleProperty, new Binding("IsVisibleTitleBar"));

				headerLayout.Spacing = 0;
				headerLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
				headerLayout.VerticalOptions = LayoutOptions.Start;
				headerLayout.Orientation = StackOrientation.Horizontal;
				headerLayout.Padding = new Thickness(0, 10);
				headerLayout.SetBinding(BackgroundColorProperty, new Binding("TitleBarBackgroundColor"));

				talrarelLabel TitleLabel = new talrarelLabel
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Center,
					LabelType = LabelTypes.ItemTitle,
				};
				// The title text comes from the page's Title property.
				TitleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
				TitleLabel.SetBinding(Label.TextColorProperty, new Binding("TitleBarTextColor"));

				talrarelToolbar tbar = new talrarelToolbar()
				{
					IconSize = 20,
					IconColor = Color.White,
					BackgroundColor = Color.Transparent,
					IconBackgroundColor = Color.Transparent,
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center,
				};
				tbar.SetBinding(talrarelToolbar.ToolbarItemsProperty, new Binding("PageToolbarItems"));
				// Toolbar clicks are forwarded to the page's static PageToolbarItemClicked event.
				tbar.OnToolbarLinkClicked += TBar_OnToolbarLinkClicked;

                talrarelIcon btn = new talrarelIcon("FontAwesome_Pro_Regular.otf")
                {
                    IconSize = 24,
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.Center,
                    IconColor = Color.White,
                };
                btn.SetBinding(talrarelIcon.IconProperty, new Binding("TitleBarNavIcon"));
				btn.SetBinding(talrarelIcon.IconColorProperty, new Binding("TitleBarTextColor"));

                // The navigation icon's click handler either goes back or opens the menu.
                btn.IconClicked += OnBackButtonClicked;

				headerLayout.Children.Add(btn);
				headerLayout.Children.Add(TitleLabel);
				headerLayout.Children.Add(tbar);
				headerframe.Content = headerLayout;
				Children.Add(headerframe);

				// Content area padding comes from the theme when theming is on and a padding is
				// set, otherwise it is zero.
				Children.Add(new ContentPresenter
				{
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					HeightRequest = 0,
					Margin = 0,
					Padding = talrarelConfigurations.ApplyTheme
									? string.IsNullOrWhiteSpace(Theme.talrarelStyle.ContentPage.DefaultValues.Padding)
										? 0
										: Util.GetThickness(Theme.talrarelStyle.ContentPage.DefaultValues.Padding)
									: 0
				});
			}

			private void TBar_OnToolbarLinkClicked(object sender, ToolbarItemClickedEventArgs e)
			{
				callPageToolbarClickEvent(e);
			}

			/// <summary>
			/// Pops when there is more than one page; on the root it opens the master-detail menu.
			/// Any exception, such as a root that is not a base page or has no master-detail set,
			/// is caught and ignored.
			/// </summary>
			async void OnBackButtonClicked(object sender, EventArgs e)
			{
				try
				{
					if (Navigation.NavigationStack.Count > 1)
					{
						await Navigation.PopAsync();
					}
					else
					{
						talrarelBaseContentPage page = Navigation.NavigationStack[0] as talrarelBaseContentPage;
						page.ParentMasterDetail.IsPresented = true;
						page.ParentMasterDetail.Focus();
					}
				}
				catch
				{ }
			}
		}


	}
}
