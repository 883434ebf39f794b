/*
 * Builds a vertical side menu of tappable rows and reports each tap through OnMenuItemClicked.
 * Rows tied to a page type create a fresh page instance when tapped and pass it as the event's
 * Page. Rows built from caller-supplied MenuItem objects can carry a hidden submenu layout. A tap
 * on such a row toggles its submenu, hides every other submenu, flips the arrow icons, and raises
 * the event with Page null and the tapped MenuItem. A row's MenuItemTag string is the shared key:
 * it is copied onto the row's Tag, onto its submenu layout's Tag and onto its toggle icon's Tag,
 * and the tap handler matches them by string equality.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;
using Xamarin.Forms;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Views;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// A stack of menu rows and headers, appended in call order, with the tap handling that links
    /// each row to the page it opens or the submenu it toggles.
    /// </summary>
    public class talrarelMenuSet : talrarelStackLayout
    {
        #region Events

        /// <summary>
        /// Raised with Page set for page-type rows, or with Page null and MenuItem set for rows
        /// added as MenuItem objects, including submenu rows.
        /// </summary>
        public event EventHandler<MenuItemSelectedEventArgs> OnMenuItemClicked;

        #endregion Events

        #region Properties

        public string MenuName { get; set; }

        /// <summary>
        /// Top-level rows in the order they were added; the MenuItem tap handler scans this list to
        /// find the tapped row and to reset the others' arrows. Submenu rows are not added here.
        /// </summary>
        public List<MenuItem> MenuItems { get; set; } = new List<MenuItem>();

        public Type MenuHome { get; set; }

        public IconSet MenuIcon { get; set; }

        /// <summary>
        /// One hidden layout per row that has submenu items, each tagged with its parent's
        /// MenuItemTag, so a tap can show the matching one and hide the rest.
        /// </summary>
        readonly List<talrarelStackLayout> listLayoutSubMenu = new List<talrarelStackLayout>();

        #endregion Properties

        #region Constructor

        public talrarelMenuSet()
        {
            // Rows stretch to the full menu width and sit flush with no gap between them.
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Spacing = 0;

            if (talrarelConfigurations.ApplyTheme)
            {
                // Theme values are strings; a null, empty or blank value leaves the default in
                // place, and the same pattern is used for every style below.
                if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.BackgroundColor)) BackgroundColor = talrarelStyle.MasterDetailPage.MenuSet.BackgroundColor.GetColor();
            }
        }

        #endregion Constructor

        #region MenuHeader

        /// <summary>
        /// Appends a section title at the current end of the stack, so headers land between the
        /// rows added before and after the call.
        /// </summary>
        public void AddMenuHeader(string caption)
        {
            talrarelLabel menuHeaderCaption = new talrarelLabel {
                Text = caption,
                LabelType = LabelTypes.SectionTitle
            };

            if (talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.HeaderTextColor)) menuHeaderCaption.TextColor = talrarelStyle.MasterDetailPage.MenuSet.HeaderTextColor.GetColor();
                // The style's HeaderPadding string is parsed into a Thickness and applied as the
                // label's Margin.
                if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.HeaderPadding)) menuHeaderCaption.Margin = Util.GetThickness(talrarelStyle.MasterDetailPage.MenuSet.HeaderPadding);
            }

            Children.Add(menuHeaderCaption);
        }

        #endregion MenuHeader

        #region AddMenuItem

        /// <summary>
        /// The page type is only stored and captured in the tap closure; the page itself is created
        /// on each tap, so every tap yields a new instance.
        /// </summary>
        public void AddMenuItem<DetailPageType>(string caption, IconSet iconName) where DetailPageType : talrarelBaseContentPage
        {
            //Tap recognizerSingle
            TapGestureRecognizer tapGestureRecognizerSingle = new TapGestureRecognizer();
            tapGestureRecognizerSingle.Tapped += (s, e) =>
            {
                MenuTapGesture_Tapped(typeof(DetailPageType));
            };
            
            // The MenuItem constructor applies the item theme, and Count - 1 then addresses the
            // row just appended.
            MenuItems.Add(new MenuItem());
            MenuItems[MenuItems.Count - 1].MenuItemIcon.Icon = iconName;
            MenuItems[MenuItems.Count - 1].MenuItemCaption.Text = caption;
            MenuItems[MenuItems.Count - 1].MenuPage = typeof(DetailPageType);

            MenuItems[MenuItems.Count - 1].GestureRecognizers.Add(tapGestureRecognizerSingle);

            // This overload sets no Tag on the row, so the MenuItem-based toggle logic never
            // matches these rows.
            Children.Add(MenuItems[MenuItems.Count - 1]);
        }

        /// <summary>
        /// Same as the IconSet overload, but the caller's icon view replaces the default icon
        /// inside the row's icon holder.
        /// </summary>
        public void AddMenuItem<DetailPageType>(string caption, talrarelIcon icon) where DetailPageType : talrarelBaseContentPage
        {
            //Tap recognizerSingle
            TapGestureRecognizer tapGestureRecognizerSingle = new TapGestureRecognizer();
            tapGestureRecognizerSingle.Tapped += (s, e) =>
            {
                MenuTapGesture_Tapped(typeof(DetailPageType));
            };
        
            MenuItems.Add(new MenuItem());
            // The holder is cleared first so the row shows only the supplied icon rather than the
            // default one beside it.
            MenuItems[MenuItems.Count - 1].layoutMenuIcon.Children.Clear();
            MenuItems[MenuItems.Count - 1].layoutMenuIcon.Children.Add(icon);
            MenuItems[MenuItems.Count - 1].MenuItemCaption.Text = caption;
            MenuItems[MenuItems.Count - 1].MenuPage = typeof(DetailPageType);

            MenuItems[MenuItems.Count - 1].GestureRecognizers.Add(tapGestureRecognizerSingle);

            Children.Add(MenuItems[MenuItems.Count - 1]);
        }

        /// <summary>
        /// Adds a caller-built row whose caption is taken from its MenuItemTag, so MenuItemTag must
        /// be set before the call. A non-empty listSubMenu gives the row a toggle arrow and a
        /// collapsed submenu.
        /// </summary>
        public void AddMenuItem(MenuItem menuItem, List<MenuItem> listSubMenu = null)
        {
            //Tap recognizerSingle
            TapGestureRecognizer tapGestureRecognizerSingle = new TapGestureRecognizer();
            tapGestureRecognizerSingle.Tapped += (s, e) =>
            {
                MenuTapGesture_Tapped(menuItem);
            };

            menuItem.MenuItemCaption.Text = menuItem.MenuItemTag;

            // These item icon styles are applied here without checking ApplyTheme, unlike the
            // constructor.
            if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.ItemIconColor)) menuItem.MenuItemIcon.IconColor = talrarelStyle.MasterDetailPage.MenuSet.ItemIconColor.GetColor();
            if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.ItemIconBackgroundColor)) menuItem.MenuItemIcon.IconBackgroundColor = talrarelStyle.MasterDetailPage.MenuSet.ItemIconBackgroundColor.GetColor();
            if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.ItemIconShape)) menuItem.MenuItemIcon.IconShape = Util.GetShape(talrarelStyle.MasterDetailPage.MenuSet.ItemIconShape);
            if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.ItemIconSize)) menuItem.MenuItemIcon.IconSize = Convert.ToDouble(talrarelStyle.MasterDetailPage.MenuSet.ItemIconSize, System.Globalization.CultureInfo.InvariantCulture);

            MenuItems.Add(menuItem);
            // Clearing and re-adding puts whatever MenuItemIcon currently holds into the holder,
            // even if the caller replaced it after construction.
            MenuItems[MenuItems.Count - 1].layoutMenuIcon.Children.Clear();
            MenuItems[MenuItems.Count - 1].layoutMenuIcon.Children.Add(menuItem.MenuItemIcon);

            MenuItems[MenuItems.Count - 1].GestureRecognizers.Add(tapGestureRecognizerSingle);

            // The toggle arrow is set up only when there is at least one submenu item; a null or
            // empty list leaves the toggle icon without an Icon or Tag.
            if (listSubMenu != null && listSubMenu.Count > 0)
            {
                var menuSubMenuToggleIcon = new talrarelIcon("FontAwesome_Pro_Regular.otf")
                {
                    Icon = IconSet.talrarel_Arrow_Down,
                    Tag = menuItem.MenuItemTag
                };
                // Only Icon and Tag are copied by reflection onto the existing toggle icon, so the
                // colour, size and padding it received in the constructor are kept. The copied Tag
                // is what later marks this row as having a submenu.
                foreach (PropertyInfo p in menuSubMenuToggleIcon.GetType().GetRuntimeProperties())
                {
                    if (p.Name == "Icon" || p.Name == "Tag")
                    {
                        MenuItems[MenuItems.Count - 1].MenuToggleIcon.GetType().GetRuntimeProperty(p.Name).SetValue(MenuItems[MenuItems.Count - 1].MenuToggleIcon, p.GetValue(menuSubMenuToggleIcon, null), null);
                    }
                }

                // Tapping the arrow runs the same handler as tapping the row, so both toggle the
                // submenu.
                MenuItems[MenuItems.Count - 1].MenuToggleIcon.IconClicked += (s, e) =>
                {
                    MenuTapGesture_Tapped(menuItem);
                };
            }

            // Copying the tag onto Tag lets the tap handler match this row against
            // listLayoutSubMenu entries.
            MenuItems[MenuItems.Count - 1].Tag = menuItem.MenuItemTag;
            Children.Add(MenuItems[MenuItems.Count - 1]);

            if (listSubMenu != null && listSubMenu.Count > 0)
            {
                // The submenu layout carries the parent's tag, which is how the tap handler finds
                // it.
                var listSubMenuStackLayout = new talrarelStackLayout
                {
                    Tag = menuItem.MenuItemTag
                };
                listLayoutSubMenu.Add(listSubMenuStackLayout);

                var listSubStackMenu = new List<MenuItem>();
                foreach (MenuItem menuItemSubMenu in listSubMenu)
                {
                    //Tap recognizerSingle
                    TapGestureRecognizer tapGestureRecognizerSingleForSubMenu = new TapGestureRecognizer();
                    // A submenu row goes through the same handler, but because it is not in
                    // MenuItems no top-level Tag normally matches and the Contains check fails, so
                    // submenus and arrows stay as they are and only the event is raised.
                    tapGestureRecognizerSingleForSubMenu.Tapped += (s, e) =>
                    {
                        MenuTapGesture_Tapped(menuItemSubMenu);
                    };

                    listSubStackMenu.Add(menuItemSubMenu);
                    listSubStackMenu[listSubStackMenu.Count - 1].layoutMenuIcon.Children.Clear();
                    listSubStackMenu[listSubStackMenu.Count - 1].layoutMenuIcon.Children.Add(menuItemSubMenu.MenuItemIcon);
                    // As with top-level rows, a submenu row's caption is its MenuItemTag.
                    listSubStackMenu[listSubStackMenu.Count - 1].MenuItemCaption.Text = menuItemSubMenu.MenuItemTag;
                    // Submenu rows hide the vertical highlighter bar that top-level rows show.
                    listSubStackMenu[listSubStackMenu.Count - 1].MenuVerticalHighlighter.IsVisible = false;

                    listSubStackMenu[listSubStackMenu.Count - 1].GestureRecognizers.Add(tapGestureRecognizerSingleForSubMenu);

                    // Submenu styles run after the constructor's item styles, so a non-blank
                    // submenu value overrides the item one; like the item icon styles above, they
                    // do not depend on ApplyTheme.
                    if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.SubMenuItemIconColor)) menuItemSubMenu.MenuItemIcon.IconColor = talrarelStyle.MasterDetailPage.MenuSet.SubMenuItemIconColor.GetColor();
                    if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.SubMenuItemIconBackgroundColor)) menuItemSubMenu.MenuItemIcon.IconBackgroundColor = talrarelStyle.MasterDetailPage.MenuSet.SubMenuItemIconBackgroundColor.GetColor();
                    if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.SubMenuItemIconShape)) menuItemSubMenu.MenuItemIcon.IconShape = Util.GetShape(talrarelStyle.MasterDetailPage.MenuSet.SubMenuItemIconShape);
                    if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.SubMenuItemIconSize)) menuItemSubMenu.MenuItemIcon.IconSize = Convert.ToDouble(talrarelStyle.MasterDetailPage.MenuSet.SubMenuItemIconSize, System.Globalization.CultureInfo.InvariantCulture);
                    if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.SubMenuItemTextColor)) menuItemSubMenu.MenuItemCaption.TextColor = talrarelStyle.MasterDetailPage.MenuSet.SubMenuItemTextColor.GetColor();
                    if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.SubMenuItemTextSize)) menuItemSubMenu.MenuItemCaption.FontSize = Convert.ToDouble(talrarelStyle.MasterDetailPage.MenuSet.SubMenuItemTextSize, System.Globalization.CultureInfo.InvariantCulture);

                    // The two flags are OR-ed, e.g. bold true and italic true gives Bold | Italic;
                    // both false gives None, replacing any attributes set earlier.
                    menuItemSubMenu.MenuItemCaption.FontAttributes = (talrarelStyle.MasterDetailPage.MenuSet.SubMenuItemTextBold ? FontAttributes.Bold : FontAttributes.None)
                        | (talrarelStyle.MasterDetailPage.MenuSet.SubMenuItemTextItalic ? FontAttributes.Italic : FontAttributes.None);

                    listSubMenuStackLayout.Children.Add(listSubStackMenu[listSubStackMenu.Count - 1]);

                    // Padding applies to the whole submenu layout, not to each row, and is
                    // reassigned with the same value on every pass.
                    if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.SubMenuItemPadding)) listSubMenuStackLayout.Padding = Util.GetThickness(talrarelStyle.MasterDetailPage.MenuSet.SubMenuItemPadding);
                }
                // Submenus start collapsed; the first tap on the parent row shows them.
                listSubMenuStackLayout.IsVisible = false;

                if (listSubMenuStackLayout.Children.Count > 0)
                {
                    // The submenu becomes a child of the parent row itself, below the row content,
                    // so expanding it pushes the rows that follow further down.
                    menuItem.Children.Add(listSubMenuStackLayout);
                }
            }
        }

        /// <summary>
        /// One menu row: a highlighter bar beside a horizontal line of icon holder, caption, status
        /// icon and toggle icon. It is itself a stack layout so a submenu can be appended inside
        /// it.
        /// </summary>
        public class MenuItem : talrarelStackLayout
        {
            #region Properties

            /// <summary>
            /// Holder for the displayed icon, so AddMenuItem overloads can swap in a different icon
            /// view without rebuilding the row.
            /// </summary>
            internal talrarelStackLayout layoutMenuIcon;

            /// <summary>
            /// Key string used as caption and to match the row, its submenu layout and its toggle
            /// icon.
            /// </summary>
            public string MenuItemTag { get; set; }

            public Type MenuPage { get; set; }

            public talrarelBoxView MenuVerticalHighlighter { get; set; } = new talrarelBoxView
            {
                HorizontalOptions = LayoutOptions.Start,
                DisplayType = talrarelBoxView.DisplayTypes.VerticalDivider,
                BorderThickness = 5,
            };

            public talrarelIcon MenuItemIcon { get; set; } = new talrarelIcon("FontAwesome_Pro_Regular.otf");

            public talrarelLabel MenuItemCaption { get; set; } = new talrarelLabel
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                Padding = 0,
                Margin = 0,
                HorizontalTextAlignment = TextAlignment.Start
            };

            public talrarelIcon MenuStatusIcon { get; set; } = new talrarelIcon("FontAwesome_Pro_Regular.otf")
            {
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            /// <summary>
            /// The toggle icon starts with no Icon; AddMenuItem(MenuItem, ...) gives it the down
            /// arrow only when there is a submenu.
            /// </summary>
            public talrarelIcon MenuToggleIcon { get; set; } = new talrarelIcon("FontAwesome_Pro_Regular.otf")
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Padding = 0,
                IconPadding = 0
            };

            #endregion Properties

            #region Constructor

            public MenuItem()
            {
                talrarelStackLayout menuLayout = new talrarelStackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0,
                    Padding = 0,
                    Margin = 0
                };

                // Theme styles are applied here only when ApplyTheme is on, before the views are
                // placed in the layouts.
                if (talrarelConfigurations.ApplyTheme)
                {
                    if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.ItemIconColor)) MenuItemIcon.IconColor = talrarelStyle.MasterDetailPage.MenuSet.ItemIconColor.GetColor();
                    if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.ItemIconBackgroundColor)) MenuItemIcon.IconBackgroundColor = talrarelStyle.MasterDetailPage.MenuSet.ItemIconBackgroundColor.GetColor();
                    if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.ItemIconShape)) MenuItemIcon.IconShape = Util.GetShape(talrarelStyle.MasterDetailPage.MenuSet.ItemIconShape);
                    if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.ItemIconSize)) MenuItemIcon.IconSize = Convert.ToDouble(talrarelStyle.MasterDetailPage.MenuSet.ItemIconSize, System.Globalization.CultureInfo.InvariantCulture);

                    if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.ItemTextColor)) MenuItemCaption.TextColor = talrarelStyle.MasterDetailPage.MenuSet.ItemTextColor.GetColor();
                    if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.ItemTextSize)) MenuItemCaption.FontSize = Convert.ToDouble(talrarelStyle.MasterDetailPage.MenuSet.ItemTextSize, System.Globalization.CultureInfo.InvariantCulture);

                    // The ItemPadding style is applied as the inner row's Margin, not its Padding.
                    if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.ItemPadding)) menuLayout.Margin = Util.GetThickness(talrarelStyle.MasterDetailPage.MenuSet.ItemPadding);

                    if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.ToggleIconColor)) MenuToggleIcon.IconColor = talrarelStyle.MasterDetailPage.MenuSet.ToggleIconColor.GetColor();
                    if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.ToggleIconSize)) MenuToggleIcon.IconSize = Convert.ToDouble(talrarelStyle.MasterDetailPage.MenuSet.ToggleIconSize, System.Globalization.CultureInfo.InvariantCulture);

                    // Bold and italic combine as flags; both false gives None.
                    MenuItemCaption.FontAttributes = (talrarelStyle.MasterDetailPage.MenuSet.ItemTextBold ? FontAttributes.Bold : FontAttributes.None)
                     | (talrarelStyle.MasterDetailPage.MenuSet.ItemTextItalic ? FontAttributes.Italic : FontAttributes.None);
                }

                HorizontalOptions = LayoutOptions.FillAndExpand;

                layoutMenuIcon = new talrarelStackLayout
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Padding = 0,
                    Spacing = 0,
                    Margin = 0
                };
                layoutMenuIcon.Children.Add(MenuItemIcon);
                menuLayout.Children.Add(layoutMenuIcon);
                menuLayout.Children.Add(MenuItemCaption);
                menuLayout.Children.Add(MenuStatusIcon);
                menuLayout.Children.Add(MenuToggleIcon);

                // The outer horizontal layout puts the highlighter bar to the left of the whole
                // inner row.
                var containerLayout = new talrarelStackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                containerLayout.Children.Add(MenuVerticalHighlighter);
                containerLayout.Children.Add(menuLayout);
                Children.Add(containerLayout);
            }

            #endregion Constructor
        }
        #endregion AddMenuItem

        #region Methods

        /// <summary>
        /// Handles taps on page-type rows by creating the page and raising the event with it.
        /// </summary>
        private void MenuTapGesture_Tapped(Type detailPage)
        {
            // Activator.CreateInstance needs a public parameterless constructor on the page type;
            // the generic constraint on AddMenuItem ensures the cast succeeds.
            talrarelBaseContentPage page = (talrarelBaseContentPage)Activator.CreateInstance(detailPage);
            OnMenuItemClicked?.Invoke(this, new MenuItemSelectedEventArgs { Page = page });
        }

        /// <summary>
        /// Toggles submenus and arrows for a tapped MenuItem. Example with rows A and B that both
        /// have submenus, all collapsed: tapping A finds A, shows A's layout, hides B's and flips
        /// A's arrow from down to up. When the loop reaches B, its tag differs, its toggle Tag is
        /// set and A is in MenuItems, so B's arrow is set to down.
        /// </summary>
        private void MenuTapGesture_Tapped(MenuItem menuItem)
        {
            foreach (MenuItem menuTag in MenuItems)
            {
                // Only rows added through AddMenuItem(MenuItem, ...) have Tag set, so only they
                // can trigger the submenu toggling.
                if (menuTag.Tag == menuItem.MenuItemTag)
                {
                    foreach (talrarelStackLayout layoutSubMenu in listLayoutSubMenu)
                    {
                        if (layoutSubMenu.Tag == menuItem.MenuItemTag)
                        {
                            layoutSubMenu.IsVisible = !layoutSubMenu.IsVisible;
                        }
                        else
                        {
                            layoutSubMenu.IsVisible = false;
                        }
                    }
                }
                // A non-empty toggle icon Tag means the row has a submenu, so only those rows get
                // their arrow flipped.
                if (menuTag.MenuItemTag == menuItem.MenuItemTag && !string.IsNullOrEmpty(menuTag.MenuToggleIcon.Tag))
                {
                    if (menuTag.MenuToggleIcon.Icon == IconSet.talrarel_Arrow_Down)
                    {
                        // The icon is set through reflection, the same way the arrow was first
                        // assigned in AddMenuItem.
                        menuTag.MenuToggleIcon.GetType().GetRuntimeProperty("Icon").SetValue(menuTag.MenuToggleIcon, IconSet.talrarel_Arrow_Up, null);
                    }
                    else
                    {
                        menuTag.MenuToggleIcon.GetType().GetRuntimeProperty("Icon").SetValue(menuTag.MenuToggleIcon, IconSet.talrarel_Arrow_Down, null);
                    }
                }
                else if (menuTag.MenuItemTag != menuItem.MenuItemTag && !string.IsNullOrEmpty(menuTag.MenuToggleIcon.Tag) && MenuItems.Contains(menuItem))
                {
                    menuTag.MenuToggleIcon.GetType().GetRuntimeProperty("Icon").SetValue(menuTag.MenuToggleIcon, IconSet.talrarel_Arrow_Down, null);
                }
            }

            // Page is null here, so subscribers must act on MenuItem instead.
            OnMenuItemClicked?.Invoke(this, new MenuItemSelectedEventArgs { Page = null, MenuItem = menuItem });
        }

        #endregion Methods
    }
}
