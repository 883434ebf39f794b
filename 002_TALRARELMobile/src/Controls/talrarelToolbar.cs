/*
 * A horizontal row of icon tiles or buttons built from ToolbarItems. When theming is on, the theme
 * sets spacing, padding, background and the icon defaults once, at construction. The icon
 * properties push each new value to the tiles already in the row and keep it for tiles added
 * later. Replacing the ToolbarItems list rebuilds the row. Each click, from a tile or a button,
 * goes through RaiseLinkClicked, which reports the link name and the nearest enclosing base
 * content page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Views;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// A row of icon links (page toolbar, bottom bar of the master detail page, photo gallery actions).
    /// </summary>
    public class talrarelToolbar : talrarelStackLayout
    {
        #region BindableProperty

        /// <summary>
        /// Only assigning a different list runs OnToolbarItemsChanged. Adding items to the current
        /// list in place, or assigning the same list again, does not rebuild the row.
        /// </summary>
        public static readonly BindableProperty ToolbarItemsProperty = BindableProperty.Create(nameof(ToolbarItems), typeof(List<talrarelToolbarItem>), typeof(talrarelToolbar), null, BindingMode.OneWay, propertyChanged: OnToolbarItemsChanged);

        #endregion

        #region Attributes

        /// <summary>
        /// These defaults apply when theming is off or the theme leaves an entry blank; AddLink
        /// copies them into each new tile.
        /// </summary>
        private double iconSize = 24;
        private Color iconColor = Color.Default;
        private Color iconBackgroundColor = Color.Transparent;
        private Shapes iconShape = Shapes.Default;

        public event EventHandler<ToolbarItemClickedEventArgs> OnToolbarLinkClicked;

        #endregion

        #region Properties

        public List<talrarelToolbarItem> ToolbarItems
        {
            get { return (List<talrarelToolbarItem>)GetValue(ToolbarItemsProperty); }
            set { SetValue(ToolbarItemsProperty, value); }
        }

        public double IconSize
        {
            get { return iconSize; }
            // The new size is set on tiles already in the row. Buttons keep their size, because
            // only talrarelIconTile children are changed.
            set { iconSize = value; foreach (var tile in Children.OfType<talrarelIconTile>()) tile.IconSize = value; }
        }

        public Color IconColor
        {
            get { return iconColor; }
            set { iconColor = value; foreach (var tile in Children.OfType<talrarelIconTile>()) tile.IconColor = value; }
        }

        public Color IconBackgroundColor
        {
            get { return iconBackgroundColor; }
            set { iconBackgroundColor = value; foreach (var tile in Children.OfType<talrarelIconTile>()) tile.BackgroundColor = value; }
        }

        public Shapes IconShape
        {
            get { return iconShape; }
            set { iconShape = value; foreach (var tile in Children.OfType<talrarelIconTile>()) tile.TileShape = value; }
        }

        #endregion

        #region Methods & Functions

        public talrarelToolbar()
        {
            Orientation = StackOrientation.Horizontal;
            // Theme values go straight into the fields because no tiles exist yet. Numbers are
            // parsed with the invariant culture and throw on text that is not a number.
            if (talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Toolbar.DefaultValues.Spacing))
                    Spacing = double.Parse(Theme.talrarelStyle.Toolbar.DefaultValues.Spacing, System.Globalization.CultureInfo.InvariantCulture);
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Toolbar.DefaultValues.Padding))
                    Padding = Util.GetThickness(Theme.talrarelStyle.Toolbar.DefaultValues.Padding);
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Toolbar.DefaultValues.BackgroundColor))
                    BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Toolbar.DefaultValues.BackgroundColor);
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Toolbar.DefaultValues.IconColor))
                    iconColor = Theme.GetColor(Theme.talrarelStyle.Toolbar.DefaultValues.IconColor);
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Toolbar.DefaultValues.IconSize))
                    iconSize = double.Parse(Theme.talrarelStyle.Toolbar.DefaultValues.IconSize, System.Globalization.CultureInfo.InvariantCulture);
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Toolbar.DefaultValues.IconBackgroundColor))
                    iconBackgroundColor = Theme.GetColor(Theme.talrarelStyle.Toolbar.DefaultValues.IconBackgroundColor);
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Toolbar.DefaultValues.IconShape))
                    iconShape = Util.GetShape(Theme.talrarelStyle.Toolbar.DefaultValues.IconShape);
            }
            // This is set last, so tiles built from items later already use the themed icon
            // values. The value changes from null to a list, which runs the callback and leaves
            // the row empty.
            ToolbarItems = new List<talrarelToolbarItem>();
        }

        private static void OnToolbarItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var toolbar = (talrarelToolbar)bindable;
            // The row is cleared first, so any link added earlier with AddLink is lost when the
            // list is replaced.
            toolbar.Children.Clear();
            if (newValue != null)
            {
                foreach (talrarelToolbarItem item in (List<talrarelToolbarItem>)newValue)
                {
                    // A button item shows LinkName as its text and does not use LinkIcon. Every
                    // other item becomes an icon tile with its text hidden.
                    if (item.IsButton)
                    {
                        var button = new talrarelButton { Text = item.LinkName, VerticalOptions = LayoutOptions.Center };
                        // The lambda captures this item, so each button reports its own LinkName.
                        button.Clicked += (s, e) => toolbar.RaiseLinkClicked(item.LinkName);
                        toolbar.Children.Add(button);
                    }
                    else
                        toolbar.AddLink(item.LinkName, item.LinkIcon, talrarelIconTile.TextPositions.DoNotShow);
                }
            }
        }

        /// <summary>
        /// Adds an icon link; a click raises OnToolbarLinkClicked with the link's name.
        /// </summary>
        public void AddLink(string name, IconSet icon, talrarelIconTile.TextPositions textPosition = talrarelIconTile.TextPositions.DoNotShow)
        {
            // The link name is also the tile's Tag and the end of its accessibility id; for
            // example, "Save" gives "acc_id_toolbar_Save".
            var tile = new talrarelIconTile
            {
                TileIcon = icon,
                Text = name,
                Tag = name,
                TextPosition = textPosition,
                IconSize = iconSize,
                IconColor = iconColor,
                BackgroundColor = iconBackgroundColor,
                VerticalOptions = LayoutOptions.Center,
                AccessibilityID = "acc_id_toolbar_" + name
            };
            tile.TileShape = iconShape;
            // The name is captured here, so a click reports this name even if the tile's Text is
            // changed later.
            tile.TileClicked += (s, e) => RaiseLinkClicked(name);
            Children.Add(tile);
        }

        private void RaiseLinkClicked(string name)
        {
            // Walks up the parents to the first talrarelBaseContentPage. If none is found, for
            // example while the toolbar is not on a page, Page in the event args is null.
            Element page = Parent;
            while (page != null && !(page is talrarelBaseContentPage))
                page = page.Parent;
            OnToolbarLinkClicked?.Invoke(this, new ToolbarItemClickedEventArgs { LinkName = name, Page = (talrarelBaseContentPage)page });
        }

        #endregion
    }
}
