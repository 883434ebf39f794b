/*
 * Builds a lookup list panel that a host page shows to let the user pick one or several ILookup
 * items. The constructor lays out a header with a title and a done control, a Loading label and a
 * hidden list view. The caller then sets DataSource, Title, IsMultiSelect, SelectedItems and the
 * other options and calls RefreshValues. That method copies them into the list view on the main
 * thread and swaps the loading label for the list. In single-select mode, choosing an item closes
 * the panel through the host page; in multi-select mode the done control closes it, but refuses
 * when IsRequired is set and nothing is selected.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Views
{
    class talrarelLookupPage : View
    {
        #region Private Controls

        private readonly talrarelStackLayout layoutContent;
        private readonly talrarelStackLayout layoutHeader;
        private readonly talrarelStackLayout loadingLayout;
        private readonly talrarelLabel labelTitle;
        /// <summary>
        /// Created only when the theme sets ShowDoneIcon to NO and is null otherwise. RefreshValues
        /// uses that null to choose which done control to show.
        /// </summary>
        private readonly talrarelLabel labelDone;
        private readonly talrarelListView listViewLookup;
        private readonly talrarelIcon iconDone;
        #endregion

        #region Properties

        /// <summary>
        /// Backing field for HasNotch.
        /// </summary>
        private bool _hasNotch;
        /// <summary>
        /// When true, the host is cast to talrarelBaseContentPage3 and closed with HideLookup;
        /// otherwise it is closed with HideMenu.
        /// </summary>
        private bool bUsesBaseContentPage3 = false;
        private talrarelBaseContentPage ContentPage { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Exposes the root stack built by the constructor, under which every control of the panel
        /// lives.
        /// </summary>
        public View Content { get { return layoutContent; } }
        /// <summary>
        /// Width and height pass straight through to the root stack.
        /// </summary>
        public double WidthRequest
        {
            get { return layoutContent.WidthRequest; }
            set { layoutContent.WidthRequest = value; }
        }
        public double HeightRequest
        {
            get { return layoutContent.HeightRequest; }
            set { layoutContent.HeightRequest = value; }
        }
        public bool IsRequired { get; set; }
        public bool IsMultiSelect { get; set; }
        /// <summary>
        /// Only iOS reacts, and only to false. The header is pushed below the status bar and gets a
        /// right padding of screen width minus 295, for example 80 on a 375-wide screen. Setting
        /// true stores the value without undoing an earlier layout change.
        /// </summary>
        public bool HasNotch
        {
            get { return _hasNotch; }
            set
            {
                _hasNotch = value;
                if (Device.RuntimePlatform == "iOS")
                {
                    if (!value)
                    {
                        layoutHeader.Margin = new Thickness(0, talrarelConfigurations.StatusBarHeight, 0, 0);
                        double paddingValue = ScreenSizeHelper.ScreenWidth - 300 + 5;//5 is required, as we need space for / between percentage
                        layoutHeader.Padding = new Thickness(5, 0, paddingValue, 0);
                    }
                }
            }
        }
        public bool ShowSelectionOnTop { get; set; }
        /// <summary>
        /// The getter reads the live selection from the list view, unwrapping each item's Data. The
        /// setter only stores a seed list that RefreshValues later turns into checked list items.
        /// </summary>
        public IEnumerable<ILookup> SelectedItems
        {
            get
            {
                List<ILookup> selectedItems = new List<ILookup>();
                if (listViewLookup != null)
                {
                    foreach (talrarelListView.ListViewItem item in listViewLookup.SelectedItems)
                    {
                        selectedItems.Add(item.Data);
                    }
                }
                return selectedItems;
            }
            set { selectedItems = value; }
        }
        /// <summary>
        /// The seed selection, read only by RefreshValues.
        /// </summary>
        IEnumerable<ILookup> selectedItems;
        /// <summary>
        /// Forwarded to the list view.
        /// </summary>
        internal string AccessibilityID
        {
            get { return listViewLookup.AccessibilityID; }
            set { listViewLookup.AccessibilityID = value; }
        }

        /// <summary>
        /// Sets the input type that is sent to the native soft keyboard for the search bar.
        /// </summary>
        public Keyboard SearchBarInputType
        {
            // A null value is ignored, so the list view keeps its current keyboard.
            set
            {
                if (value != null)
                {
                    listViewLookup.SearchBarInputType = value;
                }
            }
        }

        /// <summary>
        /// Write-only from outside. RefreshValues hands this list to the list view as its item
        /// source.
        /// </summary>
        public List<TALRAREL.Mobile.Interfaces.ILookup> DataSource { private get; set; }
        #endregion

        #region Constructors/Destructors
        /// <summary>
        /// contentPage is kept to close the panel and show toasts. The background colour comes from
        /// an explicit non-default colour first, then the lookup list theme colour, then the
        /// content page theme default.
        /// </summary>
        public talrarelLookupPage(talrarelBaseContentPage contentPage, string sortByHeaderCaption = "", string sortByDetailCaption = "",  TALRAREL.Mobile.Utils.LookupSortBy sortBy = TALRAREL.Mobile.Utils.LookupSortBy.Default, bool usesPage3 = false, Color? backgroundColor = default(Color?))
        {
            ContentPage = contentPage;
            bUsesBaseContentPage3 = usesPage3;
            layoutContent = new talrarelStackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Spacing = 0 };

            if (backgroundColor.HasValue && backgroundColor.Value != Color.Default)
            {
                layoutContent.BackgroundColor = backgroundColor.Value;
            } else if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.BackgroundColor))
            {
                layoutContent.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.LookupList.BackgroundColor);
            } else
            {
                layoutContent.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.BackgroundColor);
            }

            // The header has a fixed height of 50 and holds the title, the done icon and, if
            // themed so, the DONE label.
            layoutHeader = new talrarelStackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, IsVisible = true, HeightRequest = 50, Padding = new Thickness(5, 0, 5, 0)};
            layoutContent.Children.Add(layoutHeader);

            labelTitle = new talrarelLabel { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, LabelType = LabelTypes.PageSubTitle };
            layoutHeader.Children.Add(labelTitle);

            // Hidden at first; RefreshValues shows it only in multi-select mode.
            iconDone = new talrarelIcon("FontAwesome_Pro_Regular.otf") { HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.Center, IsVisible = false, Icon = IconSet.md_Done, AccessibilityID = "acc_id_lookup_icon_done" };
            iconDone.IconClicked += IconDone_IconClicked;
            layoutHeader.Children.Add(iconDone);

            // Theme overrides apply only when ApplyTheme is on, and each one only when its theme
            // string is not blank.
            if (talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.Title.BackgroundColor))
                {
                    layoutHeader.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.LookupList.Title.BackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.Title.TextColor))
                {
                    labelTitle.TextColor = Theme.GetColor(Theme.talrarelStyle.LookupList.Title.TextColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.DoneButton.IconColor))
                {
                    iconDone.IconColor = Theme.GetColor(Theme.talrarelStyle.LookupList.DoneButton.IconColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.DoneButton.IconBackgroundColor))
                {
                    iconDone.IconBackgroundColor = Theme.GetColor(Theme.talrarelStyle.LookupList.DoneButton.IconBackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.DoneButton.IconSize))
                {
                    // Parses with the invariant culture, so a size such as "24.5" reads the same
                    // in every locale.
                    iconDone.IconSize = double.Parse(Theme.talrarelStyle.LookupList.DoneButton.IconSize, System.Globalization.CultureInfo.InvariantCulture);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.DoneButton.IconShape))
                {
                    iconDone.IconShape = Utils.Util.GetShape(Theme.talrarelStyle.LookupList.DoneButton.IconShape);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.Title.ShowDoneIcon))
                {
                    // A ShowDoneIcon of NO, in any letter case, replaces the icon with a DONE text
                    // label. The label uses the icon colour set above and is wired to the same
                    // handler through a tap gesture.
                    if (Theme.talrarelStyle.LookupList.Title.ShowDoneIcon.ToUpper() == "NO")
                    {
                        iconDone.IsVisible = false;
                        labelDone = new talrarelLabel { Text = "DONE", VerticalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.End, LabelType = LabelTypes.SmallText, FontAttributes = FontAttributes.Bold, IsVisible = false, AccessibilityID = "acc_id_lookup_lbl_done" };
                        labelDone.TextColor = iconDone.IconColor;
                        TapGestureRecognizer gestureIconDone = new TapGestureRecognizer();
                        gestureIconDone.Tapped += IconDone_IconClicked;
                        labelDone.GestureRecognizers.Add(gestureIconDone);
                        layoutHeader.Children.Add(labelDone);
                    }
                }
            }
            

            // The Loading label stays visible until RefreshValues hides it and reveals the list
            // view.
            loadingLayout = new talrarelStackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Orientation = StackOrientation.Vertical, IsVisible = true };
            talrarelLabel labelLoading = new talrarelLabel { Text = "Loading...", HorizontalTextAlignment = TextAlignment.Center, LabelType = LabelTypes.PageSubTitle, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
            loadingLayout.Children.Add(labelLoading);
            layoutContent.Children.Add(loadingLayout);
            listViewLookup = new Mobile.Controls.talrarelListView(true) { VerticalOptions = LayoutOptions.FillAndExpand, IsVisible = false, SortByDetailCaption = sortByDetailCaption, SortByHeaderCaption = sortByHeaderCaption, SortBy = sortBy };
            layoutContent.Children.Add(listViewLookup);

            // In single-select mode any selection closes the panel at once; in multi-select mode
            // the user closes it with the done control. Uses the constructor's usesPage3 argument
            // directly.
            listViewLookup.ItemSelected += (s, e) =>
            {
                if (!IsMultiSelect)
                {
                    if (usesPage3)
                    {
                        ((talrarelBaseContentPage3)contentPage).HideLookup();
                    }
                    else
                    {
                        contentPage.HideMenu();
                    }
                }
            };
        }

        /// <summary>
        /// Call after setting the properties. It copies their values when it runs, and later
        /// property changes are not pushed to the list view. The work is queued to the main thread,
        /// so it may run after this method returns.
        /// </summary>
        public void RefreshValues()
        {
            Device.BeginInvokeOnMainThread(() =>
                {
                    listViewLookup.IsMultiSelect = IsMultiSelect;
                    listViewLookup.ShowSelectionOnTop = ShowSelectionOnTop;
                    listViewLookup.ItemSource = DataSource;
                        listViewLookup.IsVisible = true;
                        loadingLayout.IsVisible = false;
                        // The title label is hidden when Title is blank.
                        labelTitle.IsVisible = !string.IsNullOrWhiteSpace(Title);
                        labelTitle.Text = Title;
                    // Without labelDone the icon follows IsMultiSelect; with it, the label follows
                    // IsMultiSelect and the icon stays hidden.
                    if (labelDone == null)
                    {
                        iconDone.IsVisible = IsMultiSelect;
                    }
                    else
                    {
                        labelDone.IsVisible = IsMultiSelect;
                        iconDone.IsVisible = false;
                    }

                    // Each seeded item becomes a checked list item. A null seed passes an empty
                    // collection.
                    ObservableCollection<talrarelListView.ListViewItem> selections = new ObservableCollection<talrarelListView.ListViewItem>();
                    if (selectedItems != null)
                    {
                        foreach (ILookup item in selectedItems)
                        {
                            talrarelListView.ListViewItem listItem = new talrarelListView.ListViewItem(item) { IsChecked = true };

                            selections.Add(listItem);
                        }
                    }
                    listViewLookup.SelectedItems = selections;
                });
        }

        /// <summary>
        /// Shared by the done icon and the DONE label. When IsRequired is set and the list view has
        /// no selection, it shows a warning toast and keeps the panel open; otherwise it closes the
        /// panel through the host.
        /// </summary>
        private void IconDone_IconClicked(object sender, System.EventArgs e)
        {
            if (IsRequired && listViewLookup.SelectedItems.Count <= 0)
            {
                if (bUsesBaseContentPage3)
                {
                    ((talrarelBaseContentPage3)ContentPage).DisplayToast("Select at least one item.", ToastType.Warning, "", false);
                }
                else
                {
                    ContentPage.DisplayToast("Select at least one item.", ToastType.Warning, "");
                }
            }
            else
            {
                if (bUsesBaseContentPage3)
                {
                    ((talrarelBaseContentPage3)ContentPage).HideLookup();
                }
                else
                {
                    ContentPage.HideMenu();
                }
            }
        }

        #endregion
    }
}
