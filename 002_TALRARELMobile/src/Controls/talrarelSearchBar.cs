/*
 * A SearchBar with an accessibility id, a search icon colour and a cancel icon flag as bindable
 * properties. When theming is on, its text and placeholder colours come from the theme when it is
 * built.
 */
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// The search bar of the lookup list; the renderer reads its icon settings.
    /// </summary>
    public class talrarelSearchBar : SearchBar
    {
        /// <summary>
        /// This is two-way by default, so a binding on AccessibilityID also writes back to its
        /// source; the default is an empty string.
        /// </summary>
        public static readonly BindableProperty AccessibilityIDProperty = BindableProperty.Create(nameof(AccessibilityID), typeof(string), typeof(talrarelSearchBar), "", BindingMode.TwoWay);
        /// <summary>
        /// By default the icon colour is Color.Default and the cancel icon flag is true, so the
        /// cancel icon shows unless it is turned off.
        /// </summary>
        public static readonly BindableProperty SearchIconColorProperty = BindableProperty.Create(nameof(SearchIconColor), typeof(Color), typeof(talrarelSearchBar), Color.Default);
        public static readonly BindableProperty SearchCancelIconProperty = BindableProperty.Create(nameof(SearchCancelIcon), typeof(bool), typeof(talrarelSearchBar), true);

        public string AccessibilityID
        {
            get { return (string)GetValue(AccessibilityIDProperty); }
            set { SetValue(AccessibilityIDProperty, value); }
        }

        public Color SearchIconColor
        {
            get { return (Color)GetValue(SearchIconColorProperty); }
            set { SetValue(SearchIconColorProperty, value); }
        }

        /// <summary>
        /// Shows the cancel (clear) icon of the search bar.
        /// </summary>
        public bool SearchCancelIcon
        {
            get { return (bool)GetValue(SearchCancelIconProperty); }
            set { SetValue(SearchCancelIconProperty, value); }
        }

        /// <summary>
        /// The input type sent to the native soft keyboard.
        /// </summary>
        public Keyboard SearchBarInputType
        {
            // SearchBarInputType is only another name for the inherited Keyboard property; setting
            // either one changes both.
            get { return Keyboard; }
            set { Keyboard = value; }
        }

        public talrarelSearchBar()
        {
            // A theme colour is applied only when its text is not blank, so a blank theme entry
            // keeps the SearchBar's own colour. The theme is read once here, so later theme
            // changes do not reach a bar that already exists.
            if (talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.SearchBar.DefaultValues.TextColor))
                    TextColor = Theme.GetColor(Theme.talrarelStyle.SearchBar.DefaultValues.TextColor);
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.SearchBar.DefaultValues.PlaceHolderColor))
                    PlaceholderColor = Theme.GetColor(Theme.talrarelStyle.SearchBar.DefaultValues.PlaceHolderColor);
            }
        }
    }
}
