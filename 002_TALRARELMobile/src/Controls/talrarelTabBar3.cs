/*
 * Builds a horizontal strip of text tabs, each a TabCell holding a label, a badge and a 2-unit
 * highlighter bar below them. Each tab gets a 1-based string ID equal to its position in Tabs, and
 * the bar uses that ID to find the bundle to recolor. A tap on an inactive cell raises
 * TabStateChanged; the bar then deactivates every other cell through ChangeTabState, paints the
 * tapped cell with the active colors and re-raises the event to its own subscribers. Colors,
 * padding and text size start from the theme's tab bar values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelTabBar3 : talrarelStackLayout
    {

        public Color ActiveColor;
        public Color ActiveBackgroundColor;
        public Color InactiveColor;
        public Color InactiveBackgroundColor;
        public Color ActiveHighlighterColor;
        public Color InactiveHighlighterColor;
        public double TextSize;

        public class TabBundle
        {
            public TabCell TabCell = new TabCell();
            /// <summary>
            /// Parsed each time a bundle is created, with no blank check, so a blank or missing
            /// theme TextSize makes both this and the bar constructor throw.
            /// </summary>
            public talrarelLabel TabName = new talrarelLabel() { HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, FontSize = double.Parse(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.TextSize, System.Globalization.CultureInfo.InvariantCulture) };
            public talrarelBoxView Highlighter = new talrarelBoxView() { HeightRequest = 2, BorderThickness = 0, Margin = 0, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End };
            public talrarelBadge Badge = new talrarelBadge(true) { HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
        }
        public List<TabBundle> Tabs = new List<TabBundle>();
        public talrarelTabBar3()
        {

            this.TextSize = double.Parse(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.TextSize, System.Globalization.CultureInfo.InvariantCulture);
            this.HorizontalOptions = LayoutOptions.Start;
            this.VerticalOptions = LayoutOptions.Start;
            this.Orientation = StackOrientation.Horizontal;
            Spacing = 0; //prettier look
            Padding = 0;
            this.Padding = TALRAREL.Mobile.Utils.Util.GetThickness(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.Padding);
            this.ActiveColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.SelectedTextColor);
            this.ActiveBackgroundColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.SelectedBackgroundColor);
            this.InactiveColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.TextColor);
            this.InactiveBackgroundColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.BackgroundColor);
            this.ActiveHighlighterColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.HighlighterColor);
            // The inactive highlighter uses the theme's TextColor, not its HighlighterColor.
            this.InactiveHighlighterColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.TextColor);

        }



        /// <summary>
        /// fitHorizontal lets the cell expand to share spare width. The cell starts in the inactive
        /// colors, and ChangeTabState then raises an event only when isStateActive is true.
        /// </summary>
        public void AddTab(string TabName, bool isStateActive = false, bool fitHorizontal = false, string badgeValue = "")
        {
            var tb = new TabBundle();
            Tabs.Add(tb);
            tb.TabName.Text = TabName;
            if (fitHorizontal)
            {
                tb.TabCell.HorizontalOptions = LayoutOptions.FillAndExpand;

            }

            var sl = new talrarelStackLayout()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = 0,
                Padding = TALRAREL.Mobile.Utils.Util.GetThickness(TALRAREL.Mobile.Utils.Theme.talrarelStyle.TabBar.DefaultValues.ItemPadding),
                BackgroundColor = Color.Transparent,
                Orientation = StackOrientation.Horizontal,
                Spacing = 1,
            };


            sl.Children.Add(tb.TabName);
            sl.Children.Add(tb.Badge);


            tb.TabCell.Children.Add(sl);
            tb.TabCell.Children.Add(tb.Highlighter);
            // Because the bundle was added to Tabs before this line, the ID is its 1-based
            // position: the first tab gets "1" and the third gets "3".
            tb.TabCell.TabID = (Tabs.Count()).ToString();
            tb.Badge.Text = badgeValue;
            tb.TabCell.BackgroundColor = this.InactiveBackgroundColor;
            tb.TabName.TextColor = this.InactiveColor;
            tb.Highlighter.Color = this.InactiveHighlighterColor;
            // Subscribed before ChangeTabState, so an initially active tab is painted active and
            // deactivates earlier tabs, and the bar's TabStateChanged fires from inside AddTab.
            tb.TabCell.TabStateChanged += Tab_TabStateChanged;
            tb.TabCell.ChangeTabState(isStateActive);
            this.Children.Add(tb.TabCell);
        }

        public event EventHandler<TabCell.TabStateChangedEventArgs> TabStateChanged;
        /// <summary>
        /// Only activation events are re-raised; deactivations just repaint. The ID is turned back
        /// into an index with int.Parse minus 1, so this relies on IDs assigned by AddTab.
        /// </summary>
        void Tab_TabStateChanged(object sender, TabCell.TabStateChangedEventArgs e)
        {

            if (e.IsActive)
            {
                // ChangeTabState ignores cells that are already inactive, so only the previously
                // active cell raises a deactivation and re-enters this handler. ToList takes a
                // snapshot of the query first.
                foreach (var t in Tabs.Where(t => t.TabCell.TabID != e.TabID).ToList()) //don't swap active cells twice
                {
                    t.TabCell.ChangeTabState(false);
                }
                Tabs[int.Parse(e.TabID) - 1].TabCell.BackgroundColor = ActiveBackgroundColor;
                Tabs[int.Parse(e.TabID) - 1].TabName.TextColor = ActiveColor;
                Tabs[int.Parse(e.TabID) - 1].Highlighter.Color = ActiveHighlighterColor;

                TabStateChanged?.Invoke(this, e); //bubble events up



            }
            else
            {
                Tabs[int.Parse(e.TabID) - 1].TabCell.BackgroundColor = InactiveBackgroundColor;
                Tabs[int.Parse(e.TabID) - 1].TabName.TextColor = InactiveColor;
                Tabs[int.Parse(e.TabID) - 1].Highlighter.Color = InactiveHighlighterColor;
            }


        }

        public void AddTab(TabCell tab)
        {



        }
        public class TabCell : talrarelStackLayout
        {




            /// <summary>
            /// Public and writable; setting it directly neither changes colors nor raises an event.
            /// </summary>
            public bool IsActiveState;
            public event EventHandler<TabStateChangedEventArgs> TabStateChanged;
            public class TabStateChangedEventArgs : EventArgs
            {
                public bool IsActive;
                public string TabID;
            }
            /// <summary>
            /// Stays empty until talrarelTabBar3.AddTab assigns it.
            /// </summary>
            public string TabID = "";


            public TabCell()
            {

                this.Margin = 0;

                this.Padding = 0;



                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += (object sender, EventArgs e) =>
                {
                    // Tapping the active cell is ignored, so the bar receives one event per real
                    // switch.
                    if (!IsActiveState)
                    {
                        IsActiveState = true;
                        var a = new TabStateChangedEventArgs();
                        a.IsActive = true;
                        a.TabID = this.TabID;

                        TabStateChanged?.Invoke(this, a);
                    }
                };
                this.GestureRecognizers.Add(tapGestureRecognizer);

            }

            /// <summary>
            /// Raises TabStateChanged only when the state actually changes, so repeated calls with
            /// the same value do nothing.
            /// </summary>
            internal void ChangeTabState(bool state)
            {
                if (state != IsActiveState)
                {
                    IsActiveState = state;
                    var a = new TabStateChangedEventArgs();
                    a.IsActive = state;
                    a.TabID = this.TabID;

                    TabStateChanged?.Invoke(this, a);
                }
            }


        }
    }
}
