/*
 * Builds a searchable, sortable lookup list: a framed search bar, a Xamarin.Forms ListView whose
 * cells show an initials badge or image, a check mark and header/detail labels, plus an optional
 * sort bar that the theme places above, between or below them. Callers assign ILookup records
 * through ItemSource, which wraps each in a ListViewItem held in itemSource. SortListView and
 * SearchListView then point the ListView at a sorted or filtered view of that collection. Taps
 * change the ListView's SelectedItem, which OnPropertyChanged turns into toggling the item's
 * IsChecked flag; that flag's notification comes back through OnPropertyChanged to keep
 * selectedItems, currentSelection and lastSelection in step, and in single-select mode to uncheck
 * the previous item. Sort mode and per-column direction live in fields shared by the sort bar
 * handlers, ItemSource and SelectedItems, so a second tap on the active column reverses it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Xamarin.Forms;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.BaseApp.talrarelConfigurations;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// Stacks its parts vertically with zero spacing. listView and searchBar are readonly and
    /// assigned in the constructor, so every member below can use them without a null check.
    /// </summary>
    public class talrarelListView : talrarelStackLayout
    {
        /// <summary>
        /// Set by the item template each time it builds a cell, so it refers to the most recently
        /// built cell's label stack. It stays null until the first cell is built, which is why
        /// ReOrderViewCell checks it.
        /// </summary>
        talrarelStackLayout layoutData;
        /// <summary>
        /// Like layoutData, these two labels are replaced with each new cell's labels, and they are
        /// what ReOrderViewCell reorders.
        /// </summary>
        talrarelLabel labelHeader;
        talrarelLabel labelDetail;
        /// <summary>
        /// Column the list is currently sorted by. SortListView compares it with the requested
        /// column to choose between switching column and reversing direction, and ReOrderViewCell
        /// puts the detail label first only when it is Detail.
        /// </summary>
        CurrentSortModes CurrentSortMode = CurrentSortModes.Default;
        /// <summary>
        /// Direction is kept per column, so switching from header to detail and back restores the
        /// header's last direction; both start ascending.
        /// </summary>
        bool bIsHeaderSortedAsc = true, bIsDetailSortedAsc = true;
        /// <summary>
        /// Readonly fields can still be assigned inside the constructor, which is where theme
        /// colours replace these defaults.
        /// </summary>
        readonly Color ActiveSortColor = Color.Blue, InactiveSortColor = Color.Gray;
        readonly talrarelSearchBar searchBar;
        readonly ListView listView;
        /// <summary>
        /// Master list of wrapped items in load order. The ListView shows either this collection
        /// itself or a LINQ view over it, so sorting and filtering never reorder or remove entries
        /// here.
        /// </summary>
        readonly talrarelRangeObservableCollection<ListViewItem> itemSource = new talrarelRangeObservableCollection<ListViewItem>();
        /// <summary>
        /// Hidden until both sort captions hold non-blank text; see SortByHeaderCaption and
        /// SortByDetailCaption.
        /// </summary>
        readonly talrarelStackLayout layoutSortBar = new talrarelStackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.FillAndExpand, IsVisible = false, AccessibilityID = "acc_id_lookup_stk_sortBar" };
        readonly talrarelIcon iconSortBar = new talrarelIcon("FontAwesome_Pro_Regular.otf") { Icon = IconSet.md_Sort_By_Alpha, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, IconShape = Shapes.Circle, AccessibilityID = "acc_id_icon_default_sort" };
        readonly talrarelStackLayout layoutHeaderSort = new talrarelStackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = 0, AccessibilityID = "acc_id_stk_header_sort" };
        readonly talrarelIcon iconHeaderSort = new talrarelIcon("FontAwesome_Pro_Regular.otf") { Icon = IconSet.fa_SortAlphaAsc, IconBackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Center, AccessibilityID = "acc_id_icon_header_sort" };
        readonly talrarelLabel labelHeaderSort = new talrarelLabel { LabelType = LabelTypes.SmallText, HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.Center, AccessibilityID = "acc_id_lbl_header_sort" };
        readonly talrarelStackLayout layoutDetailSort = new talrarelStackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = 0, AccessibilityID = "acc_id_stk_detail_sort" };
        readonly talrarelIcon iconDetailSort = new talrarelIcon("FontAwesome_Pro_Regular.otf") { Icon = IconSet.fa_SortAlphaAsc, IconBackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Center, AccessibilityID = "acc_id_icon_detail_sort" };
        readonly talrarelLabel labelDetailSort = new talrarelLabel() { LabelType = LabelTypes.SmallText, HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.Center, AccessibilityID = "acc_id_lbl_detail_sort" };
        readonly talrarelLabel labelClearSort = new talrarelLabel { Text = "Clear Sort", LabelType = LabelTypes.SmallText, HorizontalOptions = LayoutOptions.Center, AccessibilityID = "acc_id_lbl_clear_sort" };

        /// <summary>
        /// Checked items, kept up to date by OnPropertyChanged as IsChecked flags change, replaced
        /// as a whole by the SelectedItems setter, and read by Value.
        /// </summary>
        private ObservableCollection<ListViewItem> selectedItems = new ObservableCollection<ListViewItem>();

        public event EventHandler ItemTapped;
        public event EventHandler ItemSelected;

        /// <summary>
        /// Raised at the end of OnPropertyChanged with the forwarded PropertyChangedEventArgs,
        /// after the selection bookkeeping has run, for both ListView property changes and item
        /// IsChecked changes.
        /// </summary>
        public event EventHandler PropertyChanged;

        /// <summary>
        /// isRecycled selects the RecycleElement caching strategy, under which the ListView reuses
        /// cells and rebinds them instead of building one per row.
        /// </summary>
        public talrarelListView(bool isRecycled = false)
        { 
            labelHeaderSort.LabelType = TALRAREL.Mobile.Utils.LabelTypes.SmallText;
            labelDetailSort.LabelType = LabelTypes.SmallText;
            // Each sort icon takes its label's font size so the icon matches its caption's text
            // height.
            iconHeaderSort.IconSize = labelHeaderSort.FontSize;
            iconDetailSort.IconSize = labelDetailSort.FontSize;

            layoutHeaderSort.Children.Add(labelHeaderSort);
            layoutHeaderSort.Children.Add(iconHeaderSort);
            layoutDetailSort.Children.Add(labelDetailSort);
            layoutDetailSort.Children.Add(iconDetailSort);

            // Sort bar order, left to right: decorative icon, header sort group, divider, detail
            // sort group, divider, Clear Sort.
            layoutSortBar.Children.Add(iconSortBar);
            layoutSortBar.Children.Add(layoutHeaderSort);
            layoutSortBar.Children.Add(new talrarelBoxView { DisplayType = talrarelBoxView.DisplayTypes.VerticalDivider });
            layoutSortBar.Children.Add(layoutDetailSort);
            layoutSortBar.Children.Add(new talrarelBoxView { DisplayType = talrarelBoxView.DisplayTypes.VerticalDivider });
            layoutSortBar.Children.Add(labelClearSort);
            layoutSortBar.Padding = new Thickness(3, 3, 3, 1);

            talrarelFrame frame = new talrarelFrame
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                CornerRadius = Device.RuntimePlatform == Device.Android ? 50 : 10,
                BorderColor = Color.DarkGray,
                BorderThickness = 2,
                Margin = Device.RuntimePlatform == Device.Android ? new Thickness(15, 5, 15, 5) : new Thickness(15, 5, 15, 5),
                BackgroundColor = Color.Transparent
            };

            searchBar = new talrarelSearchBar
            {
                Placeholder = "Search",
                SearchIconColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Variables.Colors.SecondaryText),
                HeightRequest = Device.RuntimePlatform == Device.Android ? 40 : 25,
                Margin = new Thickness(5, 5, 5, 5),
                SearchCancelIcon = false,
                AccessibilityID = "acc_id_lookup_searchbar",
                FontSize = 15,
                BackgroundColor = Color.Transparent
            };

            frame.Content = searchBar;
            // Default placement when the theme gives none. The theme value is upper-cased, so
            // 'top' and 'Top' both match the checks below.
            string SortBarLocation = "BOTTOM";

            // ApplyTheme comes from the statically imported configuration class; when it is false,
            // every colour and the placement keep the defaults set above.
            if (ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Variables.Colors.Secondary))
                {
                    layoutSortBar.BackgroundColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.LookupList.SortBar.BackgroundColor);
                    iconSortBar.IconBackgroundColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.LookupList.SortBar.BarIconBackgroundColor);
                    iconSortBar.IconColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.LookupList.SortBar.BarIconColor);
                }

                if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.LookupList.SortBar.ActiveColor))
                {
                    // For example, a theme ActiveColor makes SortListView paint the selected
                    // column's caption and icon in that colour instead of blue.
                    ActiveSortColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.LookupList.SortBar.ActiveColor);
                }

                if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.LookupList.SortBar.InactiveColor))
                {
                    InactiveSortColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.LookupList.SortBar.InactiveColor);
                }

                if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.LookupList.SearchBar.TextColor))
                {
                    searchBar.TextColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.LookupList.SearchBar.TextColor);
                }

                if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.LookupList.SearchBar.PlaceholderColor))
                {
                    searchBar.PlaceholderColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.LookupList.SearchBar.PlaceholderColor);
                }

                if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.LookupList.SearchBar.PlaceholderColor))
                {
                    searchBar.BackgroundColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.LookupList.SearchBar.BackgroundColor);
                }

                if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.LookupList.SortBar.Placement))
                {
                    SortBarLocation = TALRAREL.Mobile.Utils.Theme.talrarelStyle.LookupList.SortBar.Placement.ToUpper();
                }
            }

            if (isRecycled)
            {
                listView = new ListView(ListViewCachingStrategy.RecycleElement);
            }
            else
            {
                listView = new ListView();
            }

            // Make ListView not accessible, since it messes automation IDs of the cells.
            AutomationProperties.SetIsInAccessibleTree(listView, false);

            listView.Margin = new Thickness(5, 0, 5, 0);

            // The icon and the caption of each column share the same action. Wrapping SortListView
            // in BeginRefresh/EndRefresh puts the ListView in its refreshing state while
            // ItemsSource is swapped.
            iconHeaderSort.IconClicked += (s, e) =>
            {
                listView.BeginRefresh();
                SortListView("ByHeader");
                listView.EndRefresh();
            };

            TapGestureRecognizer sortHeaderLabelGesture = new TapGestureRecognizer();
            sortHeaderLabelGesture.Tapped += (s, e) =>
            {
                listView.BeginRefresh();
                SortListView("ByHeader");
                listView.EndRefresh();
            };

            labelHeaderSort.GestureRecognizers.Add(sortHeaderLabelGesture);

            iconDetailSort.IconClicked += (s, e) =>
            {
                listView.BeginRefresh();
                SortListView("ByDetail");
                listView.EndRefresh();
            };

            TapGestureRecognizer sortDetailLabelGesture = new TapGestureRecognizer();
            sortDetailLabelGesture.Tapped += (s, e) =>
            {
                listView.BeginRefresh();
                SortListView("ByDetail");
                listView.EndRefresh();
            };

            labelDetailSort.GestureRecognizers.Add(sortDetailLabelGesture);

            // Clear Sort returns to load order, or checked-first when ShowSelectionOnTop is set,
            // and leaves both stored directions unchanged.
            TapGestureRecognizer clearSortLabelGesture = new TapGestureRecognizer();
            clearSortLabelGesture.Tapped += (s, e) =>
            {
                listView.BeginRefresh();
                SortListView("ByDefault");
                listView.EndRefresh();
            };

            labelClearSort.GestureRecognizers.Add(clearSortLabelGesture);

            Spacing = 0;

            // Children are added in visual order, so the sort bar's position depends on where it
            // is inserted. A Placement other than TOP, CENTER, MIDDLE or BOTTOM leaves the sort
            // bar out of the layout entirely.
            if (SortBarLocation == "TOP")
            {
                Children.Add(layoutSortBar);
            }

            Children.Add(frame);

            if (SortBarLocation == "CENTER" || SortBarLocation == "MIDDLE")
            {
                Children.Add(layoutSortBar);
            }

            Children.Add(listView);

            if (SortBarLocation == "BOTTOM")
            {
                Children.Add(layoutSortBar);
            }

            // Typing and the search button run the same filter. Clearing the text from code, as
            // ItemSource and SortListView do, also raises TextChanged when the text was non-empty.
            searchBar.TextChanged += (sender, e) => { SearchListView(searchBar.Text); };
            searchBar.SearchButtonPressed += (sender, e) => { SearchListView(searchBar.Text); };

            // Binds the ListView's selection to a SelectedItem property on whatever binding
            // context this control passes down.
            listView.SetBinding(ListView.SelectedItemProperty, "SelectedItem");
            // Events are raised again with this control as sender, so subscribers see the wrapper
            // and not the inner ListView.
            listView.ItemTapped += (o, e) => { OnItemTapped(this, e); };
            listView.ItemSelected += (o, e) => { OnItemSelected(this, e); };

            // SelectedItem changes on the ListView arrive here and drive the IsChecked toggling in
            // OnPropertyChanged.
            listView.PropertyChanged += (s, e) => { OnPropertyChanged(this, e); };

            // Lets each row size to its content, so the row height follows the themed badge size
            // and the labels it holds.
            listView.HasUnevenRows = true;

            // The factory runs once for each cell the ListView creates, so theme values are read
            // again for every cell. Each cell's views bind to a ListViewItem by property name.
            listView.ItemTemplate = new DataTemplate(() =>
            {
                double decorationRadius = 50;
                double decorationBadgeFontSize = 14;
                Color decorationBadgeFontColor = Color.White;
                Color decorationBadgeBackgroundColor = Color.DarkSlateGray;
                Color decorationCheckBoxColor = Color.White;
                Color decorationCheckBoxBackgroundColor = Color.Green;
                Thickness decorationPadding = new Thickness();

                if (ApplyTheme)
                {
                    if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.LookupList.DecorationSize))
                    {
                        // Parsed with the invariant culture, so a theme value such as '48.5' reads
                        // as 48.5 on any device locale. A non-numeric value makes double.Parse
                        // throw a FormatException while the cell is being built.
                        decorationRadius = double.Parse(TALRAREL.Mobile.Utils.Theme.talrarelStyle.LookupList.DecorationSize, System.Globalization.CultureInfo.InvariantCulture);
                    }

                    if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.LookupList.InitialBadge.FontColor))
                    {
                        decorationBadgeFontColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.LookupList.InitialBadge.FontColor);
                    }

                    if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.LookupList.InitialBadge.BackgroundColor))
                    {
                        decorationBadgeBackgroundColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.LookupList.InitialBadge.BackgroundColor);
                    }

                    if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.LookupList.InitialBadge.FontSize))
                    {
                        decorationBadgeFontSize = double.Parse(TALRAREL.Mobile.Utils.Theme.talrarelStyle.LookupList.InitialBadge.FontSize, System.Globalization.CultureInfo.InvariantCulture);
                    }

                    if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.LookupList.CheckBox.Color))
                    {
                        decorationCheckBoxColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.LookupList.CheckBox.Color);
                    }

                    if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.LookupList.CheckBox.BackgroundColor))
                    {
                        decorationCheckBoxBackgroundColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.LookupList.CheckBox.BackgroundColor);
                    }

                    if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.LookupList.ListItemPadding))
                    {
                        decorationPadding = TALRAREL.Mobile.Utils.Util.GetThickness(TALRAREL.Mobile.Utils.Theme.talrarelStyle.LookupList.ListItemPadding);
                    }
                }

                // Leading Image Badge
                AbsoluteLayout layoutLeadingImageBadge = new AbsoluteLayout();
                layoutLeadingImageBadge.VerticalOptions = LayoutOptions.CenterAndExpand;
                layoutLeadingImageBadge.HorizontalOptions = LayoutOptions.Start;

                // The badge area is a square with decorationRadius on each side, 50 by default.
                layoutLeadingImageBadge.HeightRequest = decorationRadius;
                layoutLeadingImageBadge.WidthRequest = decorationRadius;
                layoutLeadingImageBadge.MinimumHeightRequest = decorationRadius;
                layoutLeadingImageBadge.MinimumWidthRequest = decorationRadius;

                if (Device.RuntimePlatform == Device.iOS)
                {
                    layoutLeadingImageBadge.Margin = new Thickness(2, 5, 2, 5);
                }

                talrarelBadge initialBadge = new talrarelBadge(true)
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BoxColor = decorationBadgeBackgroundColor,
                    TextColor = decorationBadgeFontColor,
                    FontSize = decorationBadgeFontSize,
                    AccessibilityID = "acc_id_lookup_badge"
                };

                // With the default radius of 50, the corner radius is 25 on iOS and 125 on other
                // platforms.
                initialBadge.CornerRadius = Device.RuntimePlatform == Device.iOS ? (float)decorationRadius / 2 : (float)(decorationRadius * 2.5);

                initialBadge.SetBinding(talrarelBadge.TextProperty, "Initials");

                // Hide the badge when there is an image to show.
                initialBadge.SetBinding(IsVisibleProperty, "HasImage", BindingMode.Default, new InvertBooleanConverter());

                // Add a way for the QA team to find the badge.
                initialBadge.SetBinding(talrarelBadge.AccessibilityIDProperty, "LookupHeader");

                // The proportional rectangle (0,0,1,1) with AbsoluteLayoutFlags.All makes the
                // badge fill the whole square. The image stack below takes the same space, and the
                // HasImage bindings make only one of the two visible.
                layoutLeadingImageBadge.Children.Add(initialBadge, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

                // Stack for the image.
                talrarelStackLayout stackImage = new talrarelStackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, AccessibilityID = "acc_id_lookup_stk_Image" };
                stackImage.SetBinding(IsVisibleProperty, "HasImage");
                layoutLeadingImageBadge.Children.Add(stackImage, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

                talrarelImage iconImageBadge = new talrarelImage
                {
                    Shape = Shapes.Circle,
                    Aspect = Aspect.AspectFill,
                    FillColor = decorationBadgeBackgroundColor,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    AccessibilityID = "acc_id_lookup_image"
                };

                // ArrayToImageConverter turns the item's ImageArray bytes into the image source.
                // Items built from initials have no ImageArray.
                Binding imageLookupBinding = new Binding("ImageArray", BindingMode.Default, new ArrayToImageConverter(), null);
                iconImageBadge.SetBinding(Image.SourceProperty, imageLookupBinding);

                iconImageBadge.SetBinding(talrarelImage.AccessibilityIDProperty, "LookupHeader");
                stackImage.Children.Add(iconImageBadge);

                // Selected icon indicator
                talrarelIcon iconSelectedBadgeIndicator = new talrarelIcon("FontAwesome_Pro_Regular.otf")
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Icon = TALRAREL.Mobile.Utils.IconSet.md_Check,
                    IconSize = decorationRadius / 4,
                    IconColor = decorationCheckBoxColor,
                    IconBackgroundColor = decorationCheckBoxBackgroundColor,
                    IconShape = Shapes.Circle,
                    IconPadding = 0,
                    IsEnabled = false,
                    AccessibilityID = "acc_id_lookup_icon_checked"
                };

                // The check mark shows only while the item's IsChecked is true, and the binding
                // updates it whenever IsChecked raises its notification.
                iconSelectedBadgeIndicator.SetBinding(IsVisibleProperty, "IsChecked");
                iconSelectedBadgeIndicator.SetBinding(talrarelIcon.AccessibilityIDProperty, "LookupHeader");

                // Proportional x and y of 1 place the check at the bottom-right corner, sized to
                // 35 percent of the square. Its glyph is a quarter of decorationRadius, which is
                // 12.5 with the default 50.
                layoutLeadingImageBadge.Children.Add(iconSelectedBadgeIndicator, new Rectangle(1, 1, 0.35, 0.35), AbsoluteLayoutFlags.All);

                // Lables Stack Layout
                layoutData = new talrarelStackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, AccessibilityID = "acc_id_lookup_stk_innerContent" };

                // Assigning these fields replaces the previous cell's labels. layoutData is left
                // empty here and filled by ReOrderViewCell below.
                labelHeader = new talrarelLabel
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };

                labelHeader.SetBinding(talrarelLabel.TextProperty, "LookupHeader");
                labelHeader.SetBinding(talrarelLabel.AccessibilityIDProperty, "LookupHeader");
                labelHeader.LabelType = LabelTypes.ItemTitle;

                labelDetail = new talrarelLabel
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };

                labelDetail.SetBinding(talrarelLabel.TextProperty, "LookupDetail");
                labelDetail.SetBinding(talrarelLabel.AccessibilityIDProperty, "LookupDetail");
                labelDetail.SetBinding(IsVisibleProperty, "LookupDetail", BindingMode.Default, new EmptyStringBooleanConverter());
                labelDetail.LabelType = LabelTypes.ItemSubTitle;

                // Adds the header and detail labels to layoutData in the order that matches
                // CurrentSortMode at the moment the cell is built.
                ReOrderViewCell();

                var viewCell = new ViewCell
                {
                    View = new talrarelStackLayout
                    {
                        Padding = decorationPadding,
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            layoutLeadingImageBadge,
                            layoutData
                        },
                        AccessibilityID = "acc_id_lookup_stk_listCell"
                    }
                };
                return viewCell;
            });
        }

        /// <summary>
        /// Write-only. It resets the search text, the item list, the selections and both selection
        /// markers before loading, so a null value leaves the list empty.
        /// </summary>
        public IEnumerable<ILookup> ItemSource
        {
            set
            {
                searchBar.Text = "";
                itemSource.Clear();
                selectedItems.Clear();
                listView.SelectedItem = null;
                currentSelection = null;
                lastSelection = null;

                if (value != null)
                {
                    // Items are collected first and added through AddRange, so the ListView gets
                    // one Reset notification instead of one per item.
                    List<ListViewItem> listSource = new List<ListViewItem>();
                    
                    foreach (var item in value)
                    {
                        var lvItem = new ListViewItem(item);
                        // Each item's IsChecked changes reach OnPropertyChanged through this
                        // handler, which is what keeps selectedItems up to date.
                        lvItem.PropertyChanged += ItemPropertyChanged;
                        listSource.Add(lvItem);
                    }

                    itemSource.AddRange(listSource);
                    // Resetting the mode first makes SortListView apply the stored direction
                    // instead of toggling it. For example, with SortBy Header and
                    // bIsHeaderSortedAsc left false by an earlier sort, the new items load Z to A.
                    CurrentSortMode = CurrentSortModes.Default;

                    switch (SortBy)
                    {
                        case LookupSortBy.Default:
                            SortListView("ByDefault");
                            break;
                        case LookupSortBy.Header:
                            SortListView("ByHeader");
                            break;
                        case LookupSortBy.Detail:
                            SortListView("ByDetail");
                            break;
                    }
                    
                    // Reorders the labels of the last built cell to match the mode just applied.
                    ReOrderViewCell();
                }
            }
        }

        /// <summary>
        /// Forwards item changes with this control as sender; IsChecked is the only change
        /// ListViewItem raises.
        /// </summary>
        private void ItemPropertyChanged(object s, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(this, e);
        }

        /// <summary>
        /// Removes and then re-adds both labels so their order follows the sort: detail on top when
        /// sorting by detail, header on top otherwise. The top label gets a bottom margin of -5
        /// that pulls the second label up, and the second label gets a bottom margin of 5.
        /// </summary>
        private void ReOrderViewCell()
        {
            if (layoutData != null)
            {
                if (CurrentSortMode == CurrentSortModes.Detail)
                {
                    layoutData.Children.Remove(labelHeader);
                    layoutData.Children.Remove(labelDetail);
                    labelDetail.Margin = new Thickness(0, 5, 0, -5);
                    labelHeader.Margin = new Thickness(0, 0, 0, 5);
                    layoutData.Children.Add(labelDetail);
                    layoutData.Children.Add(labelHeader);
                }
                else
                {
                    layoutData.Children.Remove(labelHeader);
                    layoutData.Children.Remove(labelDetail);
                    labelHeader.Margin = new Thickness(0, 5, 0, -5);
                    labelDetail.Margin = new Thickness(0, 0, 0, 5);
                    layoutData.Children.Add(labelHeader);
                    layoutData.Children.Add(labelDetail);
                }
            }
        }

        /// <summary>
        /// Asking for the column that is already active reverses its direction; asking for another
        /// column switches to it with that column's stored direction. The chosen column's caption
        /// and icon take ActiveSortColor and the other column's take InactiveSortColor.
        /// </summary>
        private void SortListView(string sortBy)
        {
            // Setting the text raises TextChanged, so SearchListView briefly shows the unsorted
            // itemSource before the sorted view is assigned below.
            if (!string.IsNullOrEmpty(searchBar.Text))
            {
                searchBar.Text = "";
            }

            if (sortBy == "ByHeader")
            {
                // Trace: with the header active and ascending, a second header tap makes it
                // descending and swaps in the descending glyph. Coming from detail mode, a header
                // tap keeps the header's previous direction.
                if (CurrentSortMode == CurrentSortModes.Header)
                {
                    bIsHeaderSortedAsc = !bIsHeaderSortedAsc;
                }

                if (bIsHeaderSortedAsc)
                {
                    iconHeaderSort.Icon = IconSet.fa_SortAlphaAsc;
                }
                else
                {
                    iconHeaderSort.Icon = IconSet.fa_SortAlphaDesc;
                }

                labelHeaderSort.TextColor = ActiveSortColor;
                iconHeaderSort.IconColor = ActiveSortColor;
                labelDetailSort.TextColor = InactiveSortColor;
                iconDetailSort.IconColor = InactiveSortColor;

                CurrentSortMode = CurrentSortModes.Header;

                // ItemsSource gets a deferred LINQ query over itemSource, which runs when the
                // ListView enumerates it. OrderByDescending on IsChecked puts checked items first
                // because true sorts after false, and ThenBy then orders each group by header.
                // OrderBy places null headers before any text.
                if (ShowSelectionOnTop)
                {
                    listView.ItemsSource = bIsHeaderSortedAsc ? itemSource.OrderByDescending(x => x.IsChecked).ThenBy(x => x.LookupHeader) : itemSource.OrderByDescending(x => x.IsChecked).ThenByDescending(x => x.LookupHeader);
                }
                else
                {
                    listView.ItemsSource = bIsHeaderSortedAsc ? itemSource.OrderBy(x => x.LookupHeader) : itemSource.OrderByDescending(x => x.LookupHeader);
                }
            }

            if (sortBy == "ByDetail")
            {
                if (CurrentSortMode == CurrentSortModes.Detail)
                {
                    bIsDetailSortedAsc = !bIsDetailSortedAsc;
                }

                if (bIsDetailSortedAsc)
                {
                    iconDetailSort.Icon = IconSet.fa_SortAlphaAsc;
                }
                else
                {
                    iconDetailSort.Icon = IconSet.fa_SortAlphaDesc;
                }

                labelDetailSort.TextColor = ActiveSortColor;
                iconDetailSort.IconColor = ActiveSortColor;
                labelHeaderSort.TextColor = InactiveSortColor;
                iconHeaderSort.IconColor = InactiveSortColor;

                CurrentSortMode = CurrentSortModes.Detail;

                if (ShowSelectionOnTop)
                {
                    listView.ItemsSource = bIsDetailSortedAsc ? itemSource.OrderByDescending(x => x.IsChecked).ThenBy(x => x.LookupDetail) : itemSource.OrderByDescending(x => x.IsChecked).ThenByDescending(x => x.LookupDetail);
                }
                else
                {
                    listView.ItemsSource = bIsDetailSortedAsc ? itemSource.OrderBy(x => x.LookupDetail) : itemSource.OrderByDescending(x => x.LookupDetail);
                }
            }

            // Default mode restores load order. With ShowSelectionOnTop set, the stable
            // OrderByDescending keeps load order inside the checked group and inside the unchecked
            // group.
            if (sortBy == "ByDefault")
            {
                labelHeaderSort.TextColor = InactiveSortColor;
                iconHeaderSort.IconColor = InactiveSortColor;
                labelDetailSort.TextColor = InactiveSortColor;
                iconDetailSort.IconColor = InactiveSortColor;

                CurrentSortMode = CurrentSortModes.Default;

                if (ShowSelectionOnTop)
                {
                    listView.ItemsSource = itemSource.OrderByDescending(x => x.IsChecked);
                }
                else
                {
                    listView.ItemsSource = itemSource;
                }
            }
        }

        /// <summary>
        /// Exposes the inner ListView's refresh state so callers can bracket their own updates.
        /// </summary>
        public void BeginRefresh()
        {
            listView.BeginRefresh();
        }

        public void EndRefresh()
        {
            listView.EndRefresh();
        }

        /// <summary>
        /// Matches a substring of the header or the detail without regard to case, by lower-casing
        /// both sides; a null header or detail counts as empty. A blank filter shows itemSource
        /// itself in load order, whatever sort was active. Example: the filter 'Ab' matches the
        /// header 'Tab Key' or the detail 'ABC'.
        /// </summary>
        private void SearchListView(string filter)
        {
            listView.BeginRefresh();

            if (string.IsNullOrWhiteSpace(filter))
            {
                listView.ItemsSource = itemSource;
            }
            else
            {
                filter = filter.ToLower();
                listView.ItemsSource = itemSource.Where(x => (x.LookupHeader ?? "").ToLower().Contains(filter) || (x.LookupDetail ?? "").ToLower().Contains(filter));
            }

            listView.EndRefresh();
        }

        /// <summary>
        /// A null keyboard is ignored and the current input type stays.
        /// </summary>
        public Keyboard SearchBarInputType
        {
            set
            {
                if (value != null)
                {
                    searchBar.SearchBarInputType = value;
                }
            }
        }

        /// <summary>
        /// Toggles only the search bar; the frame around it stays in the layout.
        /// </summary>
        public bool HasSearchBar
        {
            get => searchBar.IsVisible;
            set => searchBar.IsVisible = value;
        }

        /// <summary>
        /// Read by OnPropertyChanged. When it is false, checking an item unchecks the item checked
        /// before it.
        /// </summary>
        public bool IsMultiSelect { get; set; }

        /// <summary>
        /// When true, every sort mode puts checked items first. It takes effect at the next
        /// SortListView call.
        /// </summary>
        public bool ShowSelectionOnTop { get; set; }

        /// <summary>
        /// Joins the LookupHeader of each selected item with commas, in selectedItems order, for
        /// example 'Alpha,Beta'. With no selection it returns an empty string.
        /// </summary>
        public string Value
        {
            get
            {
                string val = "";

                if (selectedItems != null)
                {
                    foreach (var selectedItem in selectedItems)
                    {
                        // While val is still blank, the next header replaces it instead of being
                        // appended, so blank leading headers add no comma.
                        if (string.IsNullOrWhiteSpace(val))
                        {
                            val = selectedItem.LookupHeader;
                        }
                        else
                        {
                            val += "," + selectedItem.LookupHeader;
                        }
                    }
                }

                return val;
            }
        }

        /// <summary>
        /// Raises the change notification only when the new value differs from the ListView's
        /// current selection.
        /// </summary>
        public object SelectedItem
        {
            get => listView.SelectedItem;
            set
            {
                if (listView.SelectedItem != value)
                {
                    listView.SelectedItem = value;
                    NotifyPropertyChanged("SelectedItem");
                }
            }
        }

        /// <summary>
        /// Assigning a non-empty collection applies its check state to the loaded items, matching
        /// them by Data.hMy, and then sorts again. A null or empty collection is stored as it is,
        /// without touching any item.
        /// </summary>
        public ObservableCollection<ListViewItem> SelectedItems
        {
            get => selectedItems;
            set
            {
                selectedItems = value;

                if (selectedItems != null && selectedItems.Count() > 0)
                {
                    // Reference of a previous collection of properties
                    List<ListViewItem> copyItemSource = new List<ListViewItem>();

                    // Items are copied out and itemSource is emptied before any IsChecked change.
                    // The IsChecked handlers fired below therefore scan an empty itemSource and
                    // cannot add to or remove from the new selectedItems.
                    foreach (var item in itemSource)
                    {
                        copyItemSource.Add(item);
                    }

                    itemSource.Clear();

                    foreach (var item in copyItemSource)
                    {
                        // All items start unchecked, so the match below only picks copies whose
                        // flag must become true, that is, copies of selected entries whose
                        // IsChecked is true.
                        item.IsChecked = false;
                    }

                    // Only refresh the checkedvalue and create a new itemSource collection.
                    foreach (var selectedItem in selectedItems)
                    {
                        // Example: selected entries with hMy 7 and 9, both checked, make the
                        // copies with hMy 7 and 9 checked. lastSelection ends on the copy matched
                        // last, hMy 9.
                        var matchingItem = copyItemSource.Where(x => x.Data.hMy == selectedItem.Data.hMy && x.IsChecked != selectedItem.IsChecked).FirstOrDefault();

                        if (matchingItem != null)
                        {
                            matchingItem.IsChecked = selectedItem.IsChecked;
                            lastSelection = matchingItem;
                        }
                    }

                    foreach (var item in copyItemSource)
                    {
                        // Removing before adding keeps exactly one ItemPropertyChanged
                        // subscription per item, including items that ItemSource already
                        // subscribed.
                        item.PropertyChanged -= ItemPropertyChanged;
                        item.PropertyChanged += ItemPropertyChanged;
                        itemSource.Add(item);
                    }

                    // Raises an IsChecked change on this control through NotifyPropertyChanged so
                    // bindings on it refresh.
                    NotifyPropertyChanged("IsChecked");

                    switch (SortBy)
                    {
                        case LookupSortBy.Default:
                            SortListView("ByDefault");
                            break;
                        case LookupSortBy.Header:
                            // Flips the direction in advance: SortListView flips it back when this
                            // column is already the active mode, so the list keeps its current
                            // direction.
                            bIsHeaderSortedAsc = !bIsHeaderSortedAsc;
                            SortListView("ByHeader");
                            break;
                        case LookupSortBy.Detail:
                            bIsDetailSortedAsc = !bIsDetailSortedAsc;
                            SortListView("ByDetail");
                            break;
                    }
                    
                    ReOrderViewCell();
                }
            }
        }

        /// <summary>
        /// Setting either caption works out the sort bar's visibility again: it shows only when
        /// both captions are non-blank.
        /// </summary>
        public string SortByHeaderCaption
        {
            get => labelHeaderSort.Text;
            set
            {
                labelHeaderSort.Text = value;
                layoutSortBar.IsVisible = !(string.IsNullOrWhiteSpace(SortByDetailCaption) || string.IsNullOrWhiteSpace(SortByHeaderCaption));
            }
        }

        public string SortByDetailCaption
        {
            get => labelDetailSort.Text;
            set
            {
                labelDetailSort.Text = value;
                layoutSortBar.IsVisible = !(string.IsNullOrWhiteSpace(SortByDetailCaption) || string.IsNullOrWhiteSpace(SortByHeaderCaption));
            }
        }

        /// <summary>
        /// Initial sort that ItemSource applies and that SelectedItems applies again.
        /// </summary>
        public LookupSortBy SortBy { get; set; }

        internal new string AccessibilityID
        {
            get => base.AccessibilityID;
            set => base.AccessibilityID = value;
        }

        /// <summary>
        /// currentSelection is the item most recently checked or tapped. lastSelection is the one
        /// before it, which single-select mode unchecks.
        /// </summary>
        private ListViewItem currentSelection;
        private ListViewItem lastSelection;

        public virtual void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (ItemTapped != null)
            {
                ItemTapped(this, e);
            }
        }

        /// <summary>
        /// Ignores null selections, which arise whenever the selection is cleared, including the
        /// clearing done just below, so subscribers only see real selections.
        /// </summary>
        public virtual void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return;
            }

            // If it's not nulled, the item will keep it's selection.
            // It was a bug with Android devices.
            listView.SelectedItem = null;

            if (ItemSelected != null)
            {
                ItemSelected(this, e);
            }
        }

        /// <summary>
        /// Handles both ListView property changes and item IsChecked changes, then always raises
        /// the event again. For IsChecked, it scans itemSource in order and applies the first
        /// difference it finds between the flags and selectedItems: a newly checked item is added
        /// and becomes currentSelection, or a newly unchecked one is removed. The scan then stops,
        /// so each call handles one change.
        /// </summary>
        public virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsChecked")
            {
                // Get a copy of the collection of selected items and merge the new items
                ObservableCollection<ListViewItem> selectedItemsCopy = selectedItems == null ? new ObservableCollection<ListViewItem>() : selectedItems;

                // Add items to selected collection
                foreach (var item in itemSource)
                {
                    // With a non-empty selection, an item already present is removed only if it is
                    // now unchecked; checked items already present are passed over.
                    if (selectedItemsCopy.Count > 0)
                    {
                        // Items are matched by Data.hMy and not by reference, so an entry from an
                        // assigned SelectedItems collection counts as the same item.
                        var dupItem = selectedItemsCopy.Where(x => x.Data.hMy == item.Data.hMy).FirstOrDefault();

                        if (dupItem == null)
                        {
                            if (item.IsChecked)
                            {
                                selectedItemsCopy.Add(item);
                                currentSelection = item;
                                break;
                            }
                            continue;
                        }

                        if (!item.IsChecked)
                        {
                            var rmvItem = selectedItemsCopy.Where(x => x.Data.hMy == item.Data.hMy).FirstOrDefault();
                            if (rmvItem != null)
                            {
                                selectedItemsCopy.Remove(rmvItem);
                            }

                            break;
                        }
                    }
                    else
                    {
                        // With an empty selection, the first checked item found is added.
                        if (item.IsChecked)
                        {
                            selectedItemsCopy.Add(item);
                            currentSelection = item;
                            break;
                        }
                    }
                }

                // Update the property selectedItems
                selectedItems = selectedItemsCopy;

                // Trace in single-select: A is checked and lastSelection is A, then the user
                // checks C. The scan adds C, currentSelection becomes C, and A is unchecked here.
                // That raises IsChecked again and re-enters this method, whose scan removes A from
                // selectedItems. The selection ends as just C, with lastSelection C.
                if (!IsMultiSelect)
                {
                    if (lastSelection != null && lastSelection != currentSelection)
                    {
                        var item = itemSource.Where(x => x == lastSelection).FirstOrDefault();

                        if (item != null)
                        {
                            itemSource.Where(x => x == lastSelection).FirstOrDefault().IsChecked = false;
                            lastSelection = currentSelection;
                        }
                    }
                }

                lastSelection = currentSelection;
            }
            else if (e.PropertyName == "SelectedItem")
            {
                // A non-null ListView selection toggles the item's IsChecked, which re-enters this
                // method as an IsChecked change. In single-select mode with an existing selection,
                // tapping the item that is first in selectedItems does nothing, so tapping cannot
                // uncheck it. In multi-select mode every tap toggles.
                if (listView.SelectedItem != null)
                {
                    // The cast holds because the ListView's items all come from itemSource, which
                    // holds only ListViewItem objects.
                    ListViewItem lvItem = (ListViewItem)listView.SelectedItem;
                    currentSelection = lvItem;

                    if (!IsMultiSelect && selectedItems != null && selectedItems.Count > 0)
                    {
                        if (selectedItems.First().Data.hMy != currentSelection.Data.hMy)
                        {
                            lvItem.IsChecked = !lvItem.IsChecked;
                        }
                    }
                    else
                    {
                        lvItem.IsChecked = !lvItem.IsChecked;
                    }
                }
            }

            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        /// <summary>
        /// Adds a bulk AddRange to ObservableCollection. While the flag is set, per-item
        /// CollectionChanged events are dropped, and a single Reset follows that tells listeners to
        /// read the whole collection again. A null list throws ArgumentNullException before
        /// anything is added.
        /// </summary>
        private class talrarelRangeObservableCollection<T> : ObservableCollection<T>
        {
            private bool bSuppressNotification = false;

            protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
            {
                if (!bSuppressNotification)
                {
                    base.OnCollectionChanged(e);
                }
            }

            public void AddRange(IEnumerable<T> list)
            {
                if (list == null)
                {
                    throw new ArgumentNullException("list");
                }

                bSuppressNotification = true;

                foreach (T item in list)
                {
                    Add(item);
                }

                bSuppressNotification = false;
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// Display wrapper for one ILookup. It copies the header and detail and derives either an
        /// image or badge initials; only IsChecked raises change notifications.
        /// </summary>
        public class ListViewItem : INotifyPropertyChanged
        {
            bool isChecked;
            bool hasImage;

            /// <summary>
            /// Starting with an empty handler lets PropertyChanged be invoked without a null check.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged = (a, c) => { };

            public bool IsChecked
            {
                get => isChecked;
                set
                {
                    // Raising only on an actual change keeps repeated assignments of the same
                    // value from re-entering the list's OnPropertyChanged.
                    if (isChecked != value)
                    {
                        isChecked = value;
                        PropertyChanged(this, new PropertyChangedEventArgs("IsChecked"));
                    }
                }
            }

            /// <summary>
            /// Changes after construction raise no notification, so cell bindings on HasImage only
            /// see the value set in the constructor.
            /// </summary>
            public bool HasImage
            {
                get => hasImage;
                set
                {
                    if (hasImage != value)
                    {
                        hasImage = value;
                    }
                }
            }

            public string LookupHeader { get; set; }

            public string LookupDetail { get; set; }

            public string Initials { get; set; }

            public byte[] ImageArray { get; set; }

            public ILookup Data { get; set; }

            /// <summary>
            /// Chooses in this order: the lookup's own initials when there is no image; initials
            /// from the header's words when there is neither an image nor initials; '#' when there
            /// is no image and the header is blank; otherwise the image bytes. Header and detail
            /// are copied once, so later changes to the lookup do not show here.
            /// </summary>
            public ListViewItem(ILookup lookup)
            {
                LookupHeader = lookup.LookupHeader;
                LookupDetail = lookup.LookupDetail;

                if (lookup.ImageInBytes == null && !string.IsNullOrWhiteSpace(lookup.Initials))
                {
                    Initials = lookup.Initials;
                }
                else if (lookup.ImageInBytes == null && string.IsNullOrWhiteSpace(lookup.Initials) && !string.IsNullOrWhiteSpace(LookupHeader))
                {
                    // Get only the two first words of the header
                    string[] lookupSplittedHeader = LookupHeader.Split(' ');
                    // Takes the first letter or digit of each space-separated word after stripping
                    // other characters, stopping at two. Example: 'John (Q) Smith' gives 'JQ'. '--
                    // Bob' gives 'B', because the first word strips to empty and adds nothing.
                    foreach (string word in lookupSplittedHeader)
                    {
                        string wordAlphaNumOnly = Regex.Replace(word, "[^a-zA-Z0-9]", string.Empty);
                        Initials += wordAlphaNumOnly.Length > 0 ? wordAlphaNumOnly.Substring(0, 1) : wordAlphaNumOnly;
                        if (Initials.Length == 2)
                        {
                            break;
                        }
                    }
                }
                else if (lookup.ImageInBytes == null && (string.IsNullOrWhiteSpace(lookup.Initials) || string.IsNullOrEmpty(LookupHeader)))
                {
                    // Reached when there is no image, no initials, and the header is null, empty
                    // or whitespace, since any of these fails the header branch above.
                    Initials = "#";
                }
                else
                {
                    // hasImage is set on the field directly, so no notification is raised; cells
                    // bind HasImage to show the image and hide the badge.
                    ImageArray = lookup.ImageInBytes;
                    hasImage = true;
                }

                Data = lookup;
            }
        }

        /// <summary>
        /// Default means unsorted load order; only Detail swaps the order of the labels in cells.
        /// </summary>
        public enum CurrentSortModes
        {
            Header,
            Detail,
            Default
        }
    }
}
