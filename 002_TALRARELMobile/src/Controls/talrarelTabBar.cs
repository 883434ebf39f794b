/*
 * Builds a tab bar anchored to the bottom of its layout. A one-row Grid holds one equal star-width
 * column per TabBarItem, and each item pairs an icon tile with a thin highlighter bar beneath it.
 * The bar keeps its own style values, first from built-in defaults and then from the theme, and
 * copies them onto an item only when AddTabBarItem adds it. A tap makes the item raise SwitchTabs;
 * the bar's SwitchTab then selects that item and clears the others, and each IsSelected change
 * reruns SetContent to repaint the item. SwitchToTab does the same by tab name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelTabBar : talrarelStackLayout
    {
        /// <summary>
        /// Each item stores a normal and a selected version of its colors. The setters push a value
        /// onto the tile only when it matches the current state, and SetContent applies the whole
        /// set whenever IsSelected changes.
        /// </summary>
        public class TabBarItem : talrarelStackLayout
        {
            internal int TBiID;
            /// <summary>
            /// The tile draws the icon, label and badge. Badge, Icon, TabName, IsIconVisible and
            /// AccessibilityID read and write it directly instead of keeping their own fields.
            /// </summary>
            internal talrarelIconTile TabIcon = new talrarelIconTile();
            /// <summary>
            /// When true, a selected item also paints its own background and the icon stack with
            /// HighlightColor. When false, only the thin Highlighter bar marks the selection.
            /// </summary>
            public bool ShowBackgroundColorAsHighlighter { get; set; } = true;
            private bool isselected;
            public bool IsSelected
            {
                get
                {
                    return isselected;
                }
                set
                {
                    // The field is written before SetContent runs because SetContent reads
                    // IsSelected to choose which color set to apply.
                    isselected = value;
                    SetContent();
                }
            }
            public string Badge
            {
                get
                {
                    return TabIcon.BadgeText;
                }
                set
                {
                    TabIcon.BadgeText = value;
                }
            }
            talrarelStackLayout iconStack = new talrarelStackLayout();
            BoxView Highlighter = new BoxView() { HeightRequest = 2 };

            /// <summary>
            /// Becomes true once HighlightColor is assigned, so an explicit color replaces the
            /// derived one in both states.
            /// </summary>
            bool highlightcolorUsedFlag = false;
            Color highlightcolor;
            public Color HighlightColor
            {
                get
                {
                    // With no explicit value, a selected item falls back to
                    // SelectedBackgroundColor and an unselected one to Transparent. With an
                    // explicit value, the getter returns it even when unselected, although
                    // SetContent reads it only in the selected branch.
                    if (highlightcolorUsedFlag)
                        return highlightcolor;
                    else if (IsSelected)
                    {
                        return SelectedBackgroundColor; //because it is a highlighter

                    }
                    else
                        return Color.Transparent;
                }
                set
                {
                    highlightcolorUsedFlag = true;
                    highlightcolor = value;
                }
            }

            public TALRAREL.Mobile.Utils.IconSet Icon
            {
                get
                {
                    return TabIcon.TileIcon;
                }
                set
                {
                    TabIcon.TileIcon = value;
                }

            }
            Color iconbackgroundcolor;

            internal Color IconBackgroundColor
            {
                get
                {
                    return iconbackgroundcolor;
                }
                set
                {
                    iconbackgroundcolor = value;

                    // Repaints the tile only while the item is unselected. Otherwise the value is
                    // kept until SetContent runs after the item loses selection.
                    if (!IsSelected)
                    {
                        TabIcon.BackgroundColor = iconbackgroundcolor;
                    }

                }
            }
            Color iconcolor;

            internal Color IconColor
            {
                get
                {
                    return iconcolor;
                }
                set
                {
                    iconcolor = value;
                    if (!IsSelected)
                    {
                        TabIcon.IconColor = iconcolor;
                    }

                }

            }
            Color textcolor;

            internal Color TextColor
            {
                get
                {
                    return textcolor;
                }
                set
                {
                    textcolor = value;
                    if (!IsSelected)
                    {
                        TabIcon.TextColor = textcolor;
                    }

                }
            }
            Color selectedtextcolor;

            internal Color SelectedTextColor
            {
                get
                {
                    return selectedtextcolor;
                }
                set
                {
                    selectedtextcolor = value;
                    // The selected setters mirror the normal ones: they repaint the tile only
                    // while selected and otherwise wait for SetContent.
                    if (IsSelected)
                    {
                        TabIcon.TextColor = selectedtextcolor;
                    }

                }

            }
            double textsize;

            internal double TextSize
            {
                get
                {
                    return textsize;
                }
                set
                {
                    textsize = value;
                    // Size and shape do not depend on selection, so these setters always pass the
                    // value straight to the tile.
                    TabIcon.TextSize = textsize;

                }

            }

            double iconsize;

            internal double IconSize
            {
                get
                {
                    return iconsize;
                }
                set
                {
                    iconsize = value;
                    TabIcon.IconSize = iconsize;

                }

            }

            TALRAREL.Mobile.Utils.Shapes iconshape;

            internal TALRAREL.Mobile.Utils.Shapes IconShape
            {
                get
                {
                    return iconshape;
                }
                set
                {
                    iconshape = value;
                    TabIcon.TileShape = iconshape;

                }

            }

            /// <summary>
            /// Raised after SwitchTabs on a tap that selects this item, so handlers already see the
            /// new selection when a bar has wired SwitchTabs.
            /// </summary>
            public event EventHandler Clicked;
            /// <summary>
            /// A tap on an item with no SwitchTabs subscriber raises only Clicked and leaves its
            /// selection unchanged.
            /// </summary>
            internal event EventHandler SwitchTabs;

            Color selectedbackgroundcolor;
            /// <summary>
            /// Has no effect on its own; it is read only through HighlightColor, and only when no
            /// explicit highlight color is set.
            /// </summary>
            internal Color SelectedBackgroundColor { get { return selectedbackgroundcolor; } set { selectedbackgroundcolor = value; } }

            Color selectediconbackgroundcolor;

            internal Color SelectedIconBackgroundColor
            {
                get
                {
                    return selectediconbackgroundcolor;
                }
                set
                {
                    selectediconbackgroundcolor = value;
                    if (IsSelected)
                    {
                        TabIcon.BackgroundColor = selectediconbackgroundcolor;
                    }

                }
            }
            Color selectediconcolor;

            internal Color SelectedIconColor
            {
                get
                {
                    return selectediconcolor;
                }
                set
                {
                    selectediconcolor = value;

                    if (IsSelected)
                    {
                        TabIcon.IconColor = selectediconcolor;
                    }

                }
            }



            public string TabName
            {
                get
                {
                    return TabIcon.Text;
                }
                set
                {
                    TabIcon.Text = value;
                }
            }
            public bool IsIconVisible
            {
                get
                {
                    return TabIcon.IsIconVisible;
                }
                set
                {
                    TabIcon.IsIconVisible = value;
                }
            }
            public string AccessibilityID
            {
                get
                {
                    return TabIcon.AccessibilityID;
                }
                set
                {
                    TabIcon.AccessibilityID = value;
                }
            }
            /// <summary>
            /// IsSelected is assigned first, which runs SetContent while every color field still
            /// holds its default value. The bar's AddTabBarItem later copies the real styles and
            /// calls SetContent again.
            /// </summary>
            public TabBarItem(bool isSelected = false, string tabName = "")
            {
                IsSelected = isSelected;
                Spacing = 0;
                // Taps reach IconStack_Clicked both from this recognizer on the stack and from the
                // tile's own TileClicked event.
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += IconStack_Clicked;

                TabIcon.IsIconVisible = true;
                iconStack.Children.Add(TabIcon);

                iconStack.Padding = 0;
                iconStack.HorizontalOptions = LayoutOptions.FillAndExpand;
                iconStack.VerticalOptions = LayoutOptions.FillAndExpand;
                iconStack.GestureRecognizers.Add(tapGestureRecognizer);

                // An empty name leaves the tile's text as the tile started.
                if (tabName != "")
                {
                    TabName = tabName;
                }
                TabIcon.TextPosition = talrarelIconTile.TextPositions.OutsideBelowIcon;
                TabIcon.TileClicked += IconStack_Clicked;
                // The stack goes in first and the 2-unit Highlighter second, so the highlight line
                // sits below the icon and label.
                Children.Add(iconStack);
                Children.Add(Highlighter);
            }

            /// <summary>
            /// Repaints every state-dependent part from the stored colors. When selected it uses
            /// the Selected set and HighlightColor; when unselected it resets the backgrounds and
            /// the bar to Transparent. With the bar defaults, for example, a selected item shows a
            /// white icon on a black tile and an unselected one shows a black icon on a transparent
            /// tile.
            /// </summary>
            public void SetContent()
            {
                if (IsSelected)
                {
                    iconStack.BackgroundColor = ShowBackgroundColorAsHighlighter ? HighlightColor : Color.Transparent;
                    TabIcon.BackgroundColor = SelectedIconBackgroundColor;
                    TabIcon.IconColor = SelectedIconColor;
                    TabIcon.TextColor = SelectedTextColor;
                    Highlighter.Color = HighlightColor;

                }
                else
                {
                    iconStack.BackgroundColor = Color.Transparent;
                    TabIcon.BackgroundColor = IconBackgroundColor;
                    TabIcon.IconColor = IconColor;
                    TabIcon.TextColor = TextColor;
                    Highlighter.Color = Color.Transparent;

                }
                // The item's own background follows the same rule as the icon stack, so the whole
                // cell is tinted only when both IsSelected and ShowBackgroundColorAsHighlighter
                // are true.
                BackgroundColor = (IsSelected && ShowBackgroundColorAsHighlighter) ? HighlightColor : Color.Transparent;

                // Icon reads TabIcon.TileIcon, so this line gives the tile its current icon again.
                TabIcon.TileIcon = Icon;

            }

            private void IconStack_Clicked(object sender, EventArgs e)
            {
                // Tapping the item that is already selected raises no events.
                if (!IsSelected)
                {
                    // SwitchTabs goes first so the bar updates the selection before Clicked
                    // subscribers run.
                    if (this.SwitchTabs != null)
                        this.SwitchTabs.Invoke(this, e);

                    if (this.Clicked != null)
                        this.Clicked.Invoke(this, e);
                }

            }
        }

        /// <summary>
        /// Has one Auto-height row. Each added item takes the next column, so a column index equals
        /// the item's position in TabBarItems.
        /// </summary>
        Grid TabContent;
        List<TabBarItem> TabBarItems;
        /// <summary>
        /// Assigned only in AddTabBarItem, to the column of an item added as selected; SwitchTab
        /// and SwitchToTab leave it unchanged.
        /// </summary>
        int CurrentTabId;
        /// <summary>
        /// Sets built-in defaults first. When BaseApp.talrarelConfigurations.ApplyTheme is true, it
        /// overwrites each default whose theme string is not blank, so a partial theme keeps the
        /// remaining defaults.
        /// </summary>
        public talrarelTabBar()
        {
            this.TabContent = new Grid
            {
                BackgroundColor = Color.Transparent,
                ColumnSpacing = 0,
                RowSpacing = 0,
            };

            this.TabContent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) });

            this.TabBarItems = new List<TabBarItem>();

            // initialize with default options
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.VerticalOptions = LayoutOptions.EndAndExpand;
            this.ItemPadding = TALRAREL.Mobile.Utils.Util.GetThickness("0.0.0.0");
            this.Padding = 0;
            this.TextSize = 7;
            this.TextColor = Color.Black;
            this.SelectedTextColor = Color.Black;
            this.IconSize = 35;
            this.IconColor = Color.Black;
            this.IconShape = TALRAREL.Mobile.Utils.Shapes.Circle;
            this.IconBackgroundColor = Color.Transparent;
            this.SelectedIconColor = Color.White;
            this.SelectedIconBackgroundColor = Color.Black;
            this.SelectedBackgroundColor = Color.Transparent;
            this.Spacing = 0;
            // The bar's own BackgroundColor is set only here, from the theme; without theming it
            // keeps the layout's default.
            if (BaseApp.talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.BackgroundColor))
                {
                    this.BackgroundColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.BackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.Padding))
                {
                    this.ItemPadding = TALRAREL.Mobile.Utils.Util.GetThickness(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.Padding);
                }
                if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.IconSize))
                {
                    // Parsed as an int, so a theme value such as "35.5" makes int.Parse throw
                    // FormatException.
                    this.IconSize = int.Parse(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.IconSize);
                }

                if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.IconColor))
                {
                    this.IconColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.IconColor);
                }
                if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.IconShape))
                {
                    this.IconShape = TALRAREL.Mobile.Utils.Util.GetShape(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.IconShape);
                }
                if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.IconBackgroundColor))
                {
                    this.IconBackgroundColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.IconBackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.SelectedIconColor))
                {
                    this.SelectedIconColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.SelectedIconColor);
                }
                if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.SelectedIconBackgroundColor))
                {
                    this.SelectedIconBackgroundColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.SelectedIconBackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.SelectedBackgroundColor))
                {
                    this.SelectedBackgroundColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.SelectedBackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.TextSize))
                {
                    // Parsed with the invariant culture, so "7.5" reads as 7.5 even on devices
                    // that use a comma as the decimal separator.
                    this.TextSize = double.Parse(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.TextSize, System.Globalization.CultureInfo.InvariantCulture);
                }
                if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.TextColor))
                {
                    this.TextColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.TextColor);
                }
                if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.SelectedTextColor))
                {
                    this.SelectedTextColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.SelectedTextColor);
                }


            }


            // initialize UI components
            this.Children.Add(TabContent);
        }
        /// <summary>
        /// Styles are copied here by value, so changing a bar property later does not restyle items
        /// already added. Items appear in the columns in the order they are added.
        /// </summary>
        public void AddTabBarItem(TabBarItem TBi)
        {
            // The column is added first so that ColumnDefinitions.Count() - 1 is the new item's
            // index. With two items already present, the third makes Count 3 and lands in column
            // 2.
            this.TabContent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            //apply theme
            TBi.SelectedBackgroundColor = this.SelectedBackgroundColor;
            // Padding applies to the item layout itself. HighlightColor is not copied, so a
            // selected item's highlight comes from SelectedBackgroundColor unless the item was
            // given its own.
            TBi.Padding = this.ItemPadding;
            TBi.IconSize = this.IconSize;
            TBi.IconColor = this.IconColor;
            TBi.IconBackgroundColor = this.IconBackgroundColor;
            TBi.IconShape = this.IconShape;
            TBi.SelectedIconColor = this.SelectedIconColor;
            TBi.SelectedIconBackgroundColor = this.SelectedIconBackgroundColor;
            TBi.TextSize = this.TextSize;
            TBi.TextColor = this.TextColor;
            TBi.SelectedTextColor = this.SelectedTextColor;


            // Adding several items with isSelected true leaves all of them selected until a tap or
            // SwitchToTab clears the others; CurrentTabId ends at the last one.
            if (TBi.IsSelected)
            {
                this.CurrentTabId = this.TabContent.ColumnDefinitions.Count() - 1;

            }
            // Once subscribed, every tap on an unselected item goes through SwitchTab.
            TBi.SwitchTabs += SwitchTab;

            TabBarItems.Add(TBi);
            // Runs after the copies above so the highlighter and backgrounds use the bar's colors
            // rather than the defaults the item's constructor saw.
            TBi.SetContent();
            TabContent.Children.Add(TBi, TabContent.ColumnDefinitions.Count() - 1, 0); //starts counting at 0          

        }

        /// <summary>
        /// Matching is case-insensitive through ToLower on both sides. Every item whose name
        /// matches is selected, so duplicate names select several, and if nothing matches all items
        /// end unselected. Raises neither SwitchTabs nor Clicked, and a null tabName throws
        /// NullReferenceException.
        /// </summary>
        public void SwitchToTab(string tabName)
        {
            foreach (TabBarItem Tbi in this.TabBarItems)
            {
                if (Tbi.TabName.ToLower() == tabName.ToLower())
                {
                    Tbi.IsSelected = true;
                }
                else if (Tbi.IsSelected)
                {
                    Tbi.IsSelected = false;
                }
            }
        }
        /// <summary>
        /// Handles SwitchTabs by comparing each item to the sender by reference. The else-if
        /// touches only items that are currently selected, so SetContent runs only for items whose
        /// state changes.
        /// </summary>
        void SwitchTab(object sender, EventArgs e)
        {
            foreach (TabBarItem Tbi in this.TabBarItems)
            {
                if (Tbi == (TabBarItem)sender)
                {
                    Tbi.IsSelected = true;
                }
                else if (Tbi.IsSelected)
                {
                    Tbi.IsSelected = false;
                }
            }
        }


        /// <summary>
        /// These style properties are plain storage that only AddTabBarItem reads.
        /// </summary>
        Thickness itemPadding;
        public Thickness ItemPadding
        {
            get { return itemPadding; }
            set { itemPadding = value; }
        }
        double textSize;
        public double TextSize
        {
            get { return textSize; }
            set { textSize = value; }
        }

        Color textColor;
        public Color TextColor
        {
            get { return textColor; }
            set { textColor = value; }
        }
        Color selectedTextColor;
        public Color SelectedTextColor
        {
            get { return selectedTextColor; }
            set { selectedTextColor = value; }
        }

        /// <summary>
        /// Stored as an int, unlike the item's double IconSize, so theme values must be whole
        /// numbers.
        /// </summary>
        int iconSize;
        public int IconSize
        {
            get { return iconSize; }
            set { iconSize = value; }

        }
        Color iconColor;
        public Color IconColor
        {
            get { return iconColor; }
            set { iconColor = value; }

        }
        TALRAREL.Mobile.Utils.Shapes iconShape;
        public TALRAREL.Mobile.Utils.Shapes IconShape
        {
            get { return iconShape; }
            set { iconShape = value; }

        }
        Color iconBackgroundColor;
        public Color IconBackgroundColor
        {
            get { return iconBackgroundColor; }
            set { iconBackgroundColor = value; }

        }
        Color selectedIconColor;
        public Color SelectedIconColor
        {
            get { return selectedIconColor; }
            set { selectedIconColor = value; }

        }
        Color selectedIconBackgroundColor;
        public Color SelectedIconBackgroundColor
        {
            get { return selectedIconBackgroundColor; }
            set { selectedIconBackgroundColor = value; }

        }
        Color selectedBackgroundColor;
        public Color SelectedBackgroundColor
        {
            get { return selectedBackgroundColor; }
            set { selectedBackgroundColor = value; }

        }
    }
}
