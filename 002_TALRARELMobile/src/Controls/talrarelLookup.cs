/*
 * Builds a tappable lookup field: a grid holding a label plus a search icon, with an optional
 * clear icon, wrapped in a horizontal stack inside the inherited input container. Tapping the
 * field or the search icon calls ShowLookupList, which builds a new talrarelLookupPage on the
 * owning page and copies this control's data source, selection and options into it. A selection is
 * applied through the SelectedItems setter, which joins the item headers into the label text, sets
 * inputValue and raises SelectionChanged. When the theme is applied, colours, sizes and caption
 * position come from the LookupList control style, and every change to the label's Text re-applies
 * placeholder or value styling. IsEnabled attaches or detaches the shared tap recognizer and the
 * icon click handlers, and the file ends with a small event-args class pairing a page with a menu
 * item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Utils;

using Xamarin.Forms;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// Lookup input control derived from talrarelBaseInput; input, inputValue, errorMessages,
    /// boxViewInputBorder, CaptionPosition, IsRequired and RaiseEvent are used from that base class
    /// rather than declared here.
    /// </summary>
    public class talrarelLookup : Controls.talrarelBaseInput
    {
        /// <summary>
        /// Raised on every assignment to SelectedItems, including null, a repeat of the same value,
        /// a clear click and the reset done by DataSource.
        /// </summary>
        public event EventHandler SelectionChanged;
        /// <summary>
        /// The handlers are kept in fields so IsEnabled can unsubscribe the exact delegate
        /// instances it subscribed; both are assigned in InitializeLookup.
        /// </summary>
        private EventHandler OnSearchIconClick;
        private EventHandler OnClearButtonClicked;

        /// <summary>
        /// One recognizer instance is shared by the grid and the input container, so the Contains
        /// and Remove checks in IsEnabled match it on both.
        /// </summary>
        private TapGestureRecognizer tapGestureRecognizer;

        /// <summary>
        /// Fixed in the constructor; ShowLookupList uses it to choose which ShowLookup
        /// implementation to call and passes it to the lookup page.
        /// </summary>
        private readonly bool bUsesBaseContentPage3;
        private readonly TALRAREL.Mobile.Views.talrarelBaseContentPage CurrentPage;
        private readonly Grid gridLookupValue;
        /// <summary>
        /// Shows either the placeholder or the comma-joined headers of the selection; Text and the
        /// theming handler tell the two apart by comparing against the placeholder string.
        /// </summary>
        public talrarelLabel labelLookupValue;
        public talrarelIcon SearchIcon;

        /// <summary>
        /// Created hidden; only ShowClearButton makes it visible and gives it a grid column.
        /// </summary>
        private readonly talrarelIcon ClearIcon;
        private bool isEnabled;
        private bool isBorderLess;
        private string lookupPlaceholder;
        private IEnumerable<ILookup> selectedItems;
        private List<ILookup> dataSource;

        /// <summary>
        /// Bindable text colour; a change is pushed to the label through OnTextColorChanged.
        /// </summary>
        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(propertyName: "TextColor",
                returnType: typeof(Color),
                declaringType: typeof(talrarelLookup),
                defaultValue: Color.Default,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: OnTextColorChanged
                );

        /// <summary>
        /// Enabling applies the enabled colours and wires taps and icon clicks; disabling greys
        /// everything with DisabledTextColor and unwires them, so the field stops opening the
        /// lookup.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                isEnabled = value;
                if (isEnabled)
                {
                    // Colours change only when the enabled text colour is styled; otherwise the
                    // current colours stay.
                    if (!string.IsNullOrEmpty(Theme.talrarelStyle.LookupList.Control.TextColor))
                    {
                        TextColor = Theme.GetColor(Theme.talrarelStyle.LookupList.Control.TextColor);
                        SearchIcon.IconColor = Theme.GetColor(Theme.talrarelStyle.LookupList.Control.SearchIconColor);
                        ClearIcon.IconColor = Theme.GetColor(Theme.talrarelStyle.LookupList.Control.ClearIconColor);
                    }

                    // The Contains check keeps repeated true assignments from subscribing the
                    // handlers twice. On the first call from InitializeLookup the recognizer is
                    // still null, so nothing is wired here and InitializeLookup wires it itself.
                    if (tapGestureRecognizer != null && !gridLookupValue.GestureRecognizers.Contains(tapGestureRecognizer))
                    {
                        SearchIcon.IconClicked += OnSearchIconClick;
                        ClearIcon.IconClicked += OnClearButtonClicked;
                        gridLookupValue.GestureRecognizers.Add(tapGestureRecognizer);
                        input.GestureRecognizers.Add(tapGestureRecognizer);
                    }
                }
                else
                {
                    // All three parts take the same disabled colour, and only when one is styled.
                    if (!string.IsNullOrEmpty(Theme.talrarelStyle.LookupList.Control.DisabledTextColor))
                    {
                        TextColor = Theme.GetColor(Theme.talrarelStyle.LookupList.Control.DisabledTextColor);
                        SearchIcon.IconColor = Theme.GetColor(Theme.talrarelStyle.LookupList.Control.DisabledTextColor);
                        ClearIcon.IconColor = Theme.GetColor(Theme.talrarelStyle.LookupList.Control.DisabledTextColor);
                    }
                    // Runs only if the recognizer is currently attached, so disabling twice does
                    // not unsubscribe twice.
                    if (tapGestureRecognizer != null && gridLookupValue.GestureRecognizers.Contains(tapGestureRecognizer))
                    {
                        ClearIcon.IconClicked -= OnClearButtonClicked;
                        SearchIcon.IconClicked -= OnSearchIconClick;
                        gridLookupValue.GestureRecognizers.Remove(tapGestureRecognizer);
                        input.GestureRecognizers.Remove(tapGestureRecognizer);
                    }
                }

            }
        }

        /// <summary>
        /// Borderless hides the inherited border box; false shows it again.
        /// </summary>
        public bool IsBorderLess
        {
            get
            {
                return isBorderLess;
            }
            set
            {
                isBorderLess = value;
                if (isBorderLess)
                {
                    boxViewInputBorder.IsVisible = false;
                }
                else
                    boxViewInputBorder.IsVisible = true;
            }
        }

        /// <summary>
        /// Passed on to the lookup page each time it is opened.
        /// </summary>
        public bool HasNotch { get; set; }


        public string AccessibilityID
        {
            get => labelLookupValue.AccessibilityID;
            set => labelLookupValue.AccessibilityID = value;
        }

        /// <summary>
        /// Setting the placeholder also overwrites the label text at once, even if a selection is
        /// showing.
        /// </summary>
        public string Placeholder
        {
            get => lookupPlaceholder;
            set
            {
                lookupPlaceholder = value;
                labelLookupValue.Text = lookupPlaceholder;
            }
        }

        /// <summary>
        /// Returns an empty string while the label shows the placeholder; a selection whose joined
        /// headers equal the placeholder text also reads as empty.
        /// </summary>
        public string Text
        {
            get
            {
                if (labelLookupValue.Text == lookupPlaceholder)
                    return "";
                else
                    return labelLookupValue.Text;
            }
        }

        /// <summary>
        /// Static callback for TextColorProperty; it casts the bindable back to this control and
        /// skips null values or a missing label.
        /// </summary>
        private static void OnTextColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            talrarelLabel bindableInput = ((talrarelLookup)bindable).labelLookupValue;

            if (newValue != null && bindableInput != null)
                bindableInput.TextColor = (Color)newValue;
        }


        /// <summary>
        /// The setter writes the label directly and then the bindable value, whose callback writes
        /// the same colour to the label again.
        /// </summary>
        public Color TextColor
        {
            get => labelLookupValue.TextColor;
            set
            {
                labelLookupValue.TextColor = value;
                SetValue(TextColorProperty, value);
            }
        }


        public double FontSize
        {
            get => labelLookupValue.FontSize;
            set => labelLookupValue.FontSize = value;
        }

        /// <summary>
        /// Title, IsMultiSelect and ShowSelectionOnTop are copied to the lookup page in
        /// ShowLookupList.
        /// </summary>
        public string Title { get; set; }
        public bool IsMultiSelect { get; set; }
        public bool ShowSelectionOnTop { get; set; }

        /// <summary>
        /// Assigning clears existing error messages, then rebuilds the label and inputValue from
        /// the new items.
        /// </summary>
        public IEnumerable<ILookup> SelectedItems
        {
            get => selectedItems;
            set
            {
                errorMessages.Clear();

                selectedItems = value;

                inputValue = "";
                var selItmStr = "";
                // With null, inputValue stays empty and the label falls back to the placeholder.
                if (!ReferenceEquals(selectedItems, null))
                {
                    foreach (var selItm in selectedItems)
                    {
                        // Headers are trimmed and joined with ", ": " A " then "B" gives "A, B".
                        // The check is on the text built so far, so if the first header trims to
                        // empty, "" then "B" gives "B" with no leading comma.
                        if (selItmStr.Trim() == "")
                        {
                            selItmStr = selItm.LookupHeader.Trim();
                        }
                        else
                        {
                            selItmStr += ", " + selItm.LookupHeader.Trim();
                        }
                    }
                    inputValue = selItmStr;
                }

                // An empty or all-blank result shows the placeholder instead of blank text.
                if (!string.IsNullOrWhiteSpace(selItmStr))
                {
                    labelLookupValue.Text = selItmStr;
                }
                else
                    labelLookupValue.Text = lookupPlaceholder;
                // Raised whether or not the selection actually changed.
                SelectionChanged?.Invoke(this, new EventArgs());
            }
        }



        /// <summary>
        /// The reference check makes reassigning the same list a no-op, so the selection survives.
        /// A different list clears the selection, raising SelectionChanged, and with IntelliSelect
        /// set a list of exactly one item is then selected, raising it again; a list of two stays
        /// unselected.
        /// </summary>
        public List<ILookup> DataSource
        {
            get => dataSource;
            set
            {
                if (dataSource == value)
                    return;

                dataSource = value;
                SelectedItems = null;

                if (IntelliSelect && dataSource != null && dataSource.Count == 1)
                {
                    SelectedItems = new List<ILookup>() { dataSource.FirstOrDefault() };
                }
            }
        }


        /// <summary>
        /// The getter compares the label's HorizontalOptions with Start and Center through their
        /// ToString text; anything else reads as End.
        /// </summary>
        public TextAlignment HorizontalTextAlignment
        {
            get
            {
                if (labelLookupValue.HorizontalOptions.ToString() == LayoutOptions.Start.ToString())
                {
                    return TextAlignment.Start;
                }
                else if (labelLookupValue.HorizontalOptions.ToString() == LayoutOptions.Center.ToString())
                {
                    return TextAlignment.Center;
                }
                else
                    return TextAlignment.End;
            }
            // Start and Center map directly, and every other alignment value maps to End.
            set
            {
                if (value == TextAlignment.Start)
                {
                    labelLookupValue.HorizontalOptions = LayoutOptions.Start;
                }
                else if (value == TextAlignment.Center)
                {
                    labelLookupValue.HorizontalOptions = LayoutOptions.Center;
                }
                else
                    labelLookupValue.HorizontalOptions = LayoutOptions.End;
            }
        }

        /// <summary>
        /// Same string comparison as HorizontalTextAlignment, applied to VerticalOptions.
        /// </summary>
        public TextAlignment VerticalTextAlignment
        {
            get
            {
                if (labelLookupValue.VerticalOptions.ToString() == LayoutOptions.Start.ToString())
                {
                    return TextAlignment.Start;
                }
                else if (labelLookupValue.VerticalOptions.ToString() == LayoutOptions.Center.ToString())
                {
                    return TextAlignment.Center;
                }
                else
                    return TextAlignment.End;
            }
            // Start and Center map directly, and every other alignment value maps to End.
            set
            {
                if (value == TextAlignment.Start)
                {
                    labelLookupValue.VerticalOptions = LayoutOptions.Start;
                }
                else if (value == TextAlignment.Center)
                {
                    labelLookupValue.VerticalOptions = LayoutOptions.Center;
                }
                else
                    labelLookupValue.VerticalOptions = LayoutOptions.End;
            }
        }

        /// <summary>
        /// The sort captions and SortBy are passed to the lookup page constructor.
        /// </summary>
        public string SortByHeaderCaption { get; set; }
        public string SortByDetailCaption { get; set; }
        public LookupSortBy SortBy { get; set; }
        /// <summary>
        /// Read only inside the DataSource setter, so it must be set before DataSource to
        /// auto-select a single-item list.
        /// </summary>
        public bool IntelliSelect { get; set; }

        /// <summary>
        /// Rebuilds the grid from scratch, replacing the initial 0.85/0.15 columns. True gives
        /// label, search and clear columns at 0.8/0.1/0.1 stars, and false gives label and search
        /// at 0.9/0.1. The getter reads the clear icon's visibility.
        /// </summary>
        public bool ShowClearButton
        {
            get
            {
                return ClearIcon.IsVisible;
            }
            set
            {
                if (value)
                {
                    gridLookupValue.Children.Clear();
                    gridLookupValue.ColumnDefinitions.Clear();
                    gridLookupValue.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.8, GridUnitType.Star) });
                    gridLookupValue.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.1, GridUnitType.Star) });
                    gridLookupValue.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.1, GridUnitType.Star) });
                    gridLookupValue.Children.Add(labelLookupValue, 0, 0);
                    gridLookupValue.Children.Add(SearchIcon, 1, 0);
                    gridLookupValue.Children.Add(ClearIcon, 2, 0);
                }
                else
                {
                    gridLookupValue.Children.Clear();
                    gridLookupValue.ColumnDefinitions.Clear();
                    gridLookupValue.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.9, GridUnitType.Star) });
                    gridLookupValue.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.1, GridUnitType.Star) });
                    gridLookupValue.Children.Add(labelLookupValue, 0, 0);
                    gridLookupValue.Children.Add(SearchIcon, 1, 0);
                }
                // Visibility is set after the layout so the getter matches the columns just built.
                ClearIcon.IsVisible = value;
            }
        }

        /// <summary>
        /// BackgroundColor and SearchBarInputType are only forwarded to the lookup page.
        /// </summary>
        public Color BackgroundColor { get; set; }
        public Keyboard SearchBarInputType { get; set; }

        /// <summary>
        /// The page is required because ShowLookupList stores this control and the lookup page on
        /// it. All fields must exist before InitializeLookup, which configures them.
        /// </summary>
        public talrarelLookup(TALRAREL.Mobile.Views.talrarelBaseContentPage currentPage)
        {
            CurrentPage = currentPage;
            bUsesBaseContentPage3 = currentPage is TALRAREL.Mobile.Views.talrarelBaseContentPage3;
            gridLookupValue = new Grid();
            labelLookupValue = new talrarelLabel();
            SearchIcon = new talrarelIcon("FontAwesome_Pro_Regular.otf");
            ClearIcon = new talrarelIcon("FontAwesome_Pro_Regular.otf") { IsVisible = false };
            InitializeLookup();
        }


        /// <summary>
        /// Builds the layout, wires handlers and applies the theme; it runs once, from the
        /// constructor.
        /// </summary>
        private void InitializeLookup()
        {
            talrarelStackLayout contentStack = new talrarelStackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Spacing = 10
            };

            gridLookupValue.Margin = new Thickness(0, 0, 0, 0);
            gridLookupValue.HorizontalOptions = LayoutOptions.FillAndExpand;
            gridLookupValue.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            gridLookupValue.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.85, GridUnitType.Star) });
            gridLookupValue.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.15, GridUnitType.Star) });

            // No placeholder has been set yet, so the label starts with a null text until
            // Placeholder is assigned.
            labelLookupValue.Text = lookupPlaceholder;
            labelLookupValue.HorizontalTextAlignment = TextAlignment.Start;
            labelLookupValue.VerticalOptions = LayoutOptions.CenterAndExpand;
            labelLookupValue.HorizontalOptions = LayoutOptions.FillAndExpand;
            // Applies enabled colours now. Handler wiring is skipped because the tap recognizer
            // does not exist yet.
            IsEnabled = true;
            // Assigning SelectedItems null already resets the label, clears inputValue and raises
            // SelectionChanged; the next two lines set the same values again.
            OnClearButtonClicked += (s, e) =>
            {
                SelectedItems = selectedItems = null;
                labelLookupValue.Text = lookupPlaceholder;
                inputValue = "";
            };

            // Subscribed now, although the icon stays hidden until ShowClearButton is true.
            ClearIcon.IconClicked += OnClearButtonClicked;
            labelLookupValue.PropertyChanged += LabelLookupValue_PropertyChanged;
            SearchIcon.Icon = IconSet.md_Search;
            SearchIcon.HorizontalOptions = LayoutOptions.EndAndExpand;
            SearchIcon.VerticalOptions = LayoutOptions.StartAndExpand;
            SearchIcon.AccessibilityID = "acc_id_icon_search";
            SearchIcon.IconPadding = 0;

            ClearIcon.Icon = IconSet.md_Clear;
            ClearIcon.HorizontalOptions = LayoutOptions.EndAndExpand;
            ClearIcon.VerticalOptions = LayoutOptions.StartAndExpand;
            ClearIcon.AccessibilityID = "acc_id_icon_clear";
            ClearIcon.IconPadding = 0;

            // Default two-column layout: label in column 0, search icon in column 1.
            gridLookupValue.Children.Add(labelLookupValue, 0, 0);
            gridLookupValue.Children.Add(SearchIcon, 1, 0);

            // Each theme value is applied only when it is non-blank, so unstyled entries keep the
            // control defaults.
            if (BaseApp.talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.Control.BackgroundColor))
                {
                    gridLookupValue.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.LookupList.Control.BackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.Control.Padding))
                {
                    contentStack.Padding = Util.GetThickness(Theme.talrarelStyle.LookupList.Control.Padding);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.Control.SearchIconBackgroundColor))
                {
                    SearchIcon.IconBackgroundColor = Theme.GetColor(Theme.talrarelStyle.LookupList.Control.SearchIconBackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.Control.SearchIconColor))
                {
                    SearchIcon.IconColor = Theme.GetColor(Theme.talrarelStyle.LookupList.Control.SearchIconColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.Control.SearchIconSize))
                {
                    // Parsed with the invariant culture so a value such as "12.5" reads the same
                    // under any device culture.
                    SearchIcon.IconSize = Convert.ToDouble(Theme.talrarelStyle.LookupList.Control.SearchIconSize, System.Globalization.CultureInfo.InvariantCulture);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.Control.SearchIconShape))
                {
                    SearchIcon.IconShape = Util.GetShape(Theme.talrarelStyle.LookupList.Control.SearchIconShape);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.Control.ClearIconBackgroundColor))
                {
                    ClearIcon.IconBackgroundColor = Theme.GetColor(Theme.talrarelStyle.LookupList.Control.ClearIconBackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.Control.ClearIconColor))
                {
                    ClearIcon.IconColor = Theme.GetColor(Theme.talrarelStyle.LookupList.Control.ClearIconColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.Control.ClearIconSize))
                {
                    ClearIcon.IconSize = Convert.ToDouble(Theme.talrarelStyle.LookupList.Control.ClearIconSize, System.Globalization.CultureInfo.InvariantCulture);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.Control.ClearIconShape))
                {
                    ClearIcon.IconShape = Util.GetShape(Theme.talrarelStyle.LookupList.Control.ClearIconShape);
                }

                // Matched case-insensitively by upper-casing; an unrecognised value leaves
                // CaptionPosition unchanged.
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.Control.CaptionPosition))
                {
                    switch (Theme.talrarelStyle.LookupList.Control.CaptionPosition.ToUpper())
                    {
                        case "TOP":
                            CaptionPosition = talrarelBaseInput.CaptionPositions.Top;
                            break;
                        case "BOTTOM":
                            CaptionPosition = talrarelBaseInput.CaptionPositions.Bottom;
                            break;
                        case "LEFT":
                            CaptionPosition = talrarelBaseInput.CaptionPositions.Left;
                            break;
                        case "RIGHT":
                            CaptionPosition = talrarelBaseInput.CaptionPositions.Right;
                            break;
                        case "OFF":
                            CaptionPosition = talrarelBaseInput.CaptionPositions.CaptionOff;
                            break;
                    }
                }
            }

            // Created after the IsEnabled call above, so the wiring that call skipped is done by
            // hand below.
            tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                ShowLookupList();
            };

            input.Orientation = StackOrientation.Horizontal;
            input.HorizontalOptions = LayoutOptions.FillAndExpand;
            input.VerticalOptions = LayoutOptions.FillAndExpand;

            // Both taps and search-icon clicks open the lookup page.
            OnSearchIconClick += (s, e) =>
            {
                ShowLookupList();
            };
            SearchIcon.IconClicked += OnSearchIconClick;
            gridLookupValue.GestureRecognizers.Add(tapGestureRecognizer);
            gridLookupValue.ColumnSpacing = 0;
            gridLookupValue.Padding = 0;
            contentStack.Children.Add(gridLookupValue);
            input.Children.Add(contentStack);
            input.GestureRecognizers.Add(tapGestureRecognizer);

            // Focus changes of the input container are forwarded through the base class's event
            // mechanism.
            input.Focused += (o, e) => RaiseEvent(o, e, talrarelBaseInputEvents.Focused);
            input.Unfocused += (o, e) => RaiseEvent(o, e, talrarelBaseInputEvents.Unfocused);
            // Re-applies the stored flag, false unless already set, so the border box starts
            // visible.
            IsBorderLess = isBorderLess;
        }

        /// <summary>
        /// Runs on every label property change but acts only on Text when the theme is applied, so
        /// every selection change or clear restyles the label. Placeholder text gets placeholder
        /// size and colour, other text gets the normal ones, and when disabled both get
        /// DisabledTextColor, only if it is styled.
        /// </summary>
        private void LabelLookupValue_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if ((e.PropertyName == "Text") && BaseApp.talrarelConfigurations.ApplyTheme)
            {
                if (labelLookupValue.Text == Placeholder)
                {

                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.Control.PlaceholderFontSize))
                    {
                        FontSize = Convert.ToDouble(Theme.talrarelStyle.LookupList.Control.PlaceholderFontSize, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    // While enabled, the placeholder colour and the icon colours are reapplied,
                    // each only when styled.
                    if (IsEnabled)
                    {
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.Control.PlaceholderColor))
                        {
                            TextColor = Theme.GetColor(Theme.talrarelStyle.LookupList.Control.PlaceholderColor);
                        }
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.Control.SearchIconColor))
                        {
                            SearchIcon.IconColor = Theme.GetColor(Theme.talrarelStyle.LookupList.Control.SearchIconColor);
                        }
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.Control.ClearIconColor))
                        {
                            ClearIcon.IconColor = Theme.GetColor(Theme.talrarelStyle.LookupList.Control.ClearIconColor);
                        }
                    }
                    else
                    if (!string.IsNullOrEmpty(Theme.talrarelStyle.LookupList.Control.DisabledTextColor))
                    {
                        TextColor = Theme.GetColor(Theme.talrarelStyle.LookupList.Control.DisabledTextColor);
                        SearchIcon.IconColor = Theme.GetColor(Theme.talrarelStyle.LookupList.Control.DisabledTextColor);
                        ClearIcon.IconColor = Theme.GetColor(Theme.talrarelStyle.LookupList.Control.DisabledTextColor);
                    }
                }
                else
                {
                    // Value text uses the normal font size, which replaces the placeholder size
                    // set earlier.
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.Control.FontSize))
                    {
                        FontSize = Convert.ToDouble(Theme.talrarelStyle.LookupList.Control.FontSize, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    if (IsEnabled)
                    {
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.Control.TextColor))
                        {
                            TextColor = Theme.GetColor(Theme.talrarelStyle.LookupList.Control.TextColor);
                        }
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.Control.SearchIconColor))
                        {
                            SearchIcon.IconColor = Theme.GetColor(Theme.talrarelStyle.LookupList.Control.SearchIconColor);
                        }
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.Control.ClearIconColor))
                        {
                            ClearIcon.IconColor = Theme.GetColor(Theme.talrarelStyle.LookupList.Control.ClearIconColor);
                        }
                    }
                    else if (!string.IsNullOrEmpty(Theme.talrarelStyle.LookupList.Control.DisabledTextColor))
                    {
                        TextColor = Theme.GetColor(Theme.talrarelStyle.LookupList.Control.DisabledTextColor);
                        SearchIcon.IconColor = Theme.GetColor(Theme.talrarelStyle.LookupList.Control.DisabledTextColor);
                        ClearIcon.IconColor = Theme.GetColor(Theme.talrarelStyle.LookupList.Control.DisabledTextColor);
                    }
                }
            }
        }
        /// <summary>
        /// Registers this control as the page's active lookup and builds a fresh lookup page on
        /// every call, so no state persists between openings except what is copied in here.
        /// </summary>
        public void ShowLookupList()
        {
            CurrentPage.lookup = this;
            CurrentPage.lookupPage =
                                new TALRAREL.Mobile.Views.talrarelLookupPage(CurrentPage, SortByHeaderCaption, SortByDetailCaption, SortBy, bUsesBaseContentPage3, BackgroundColor);
            var lkupPage = CurrentPage.lookupPage;
            lkupPage.Title = Title;
            lkupPage.IsRequired = IsRequired;
            lkupPage.IsMultiSelect = IsMultiSelect;
            // DataSource is set before SelectedItems so the page receives its items before the
            // current selection.
            lkupPage.DataSource = DataSource;
            lkupPage.SelectedItems = SelectedItems;
            lkupPage.ShowSelectionOnTop = ShowSelectionOnTop;
            lkupPage.AccessibilityID = AccessibilityID;
            lkupPage.SearchBarInputType = SearchBarInputType;
            lkupPage.HasNotch = HasNotch;

            // BaseContentPage3 pages are cast so their own ShowLookup runs instead of the base
            // page's.
            if (bUsesBaseContentPage3)
            {
                ((Mobile.Views.talrarelBaseContentPage3)CurrentPage).ShowLookup();
            }
            else
            {
                CurrentPage.ShowLookup();
            }
            // The page's values are refreshed only after it has been shown.
            lkupPage.RefreshValues();
        }

    }

    /// <summary>
    /// Carries the page and the menu item for a menu selection; nothing in this control uses it.
    /// </summary>
    public class MenuItemSelectedEventArgs : EventArgs
    {
        public TALRAREL.Mobile.Views.talrarelBaseContentPage Page { get; set; }
        public talrarelMenuSet.MenuItem MenuItem { get; set; }
    }
}
