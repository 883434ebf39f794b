/*
 * A card control built on talrarelFrame: a vertical stack holds a primary frame, an action frame
 * and a secondary frame that starts hidden, with the action frame showing a toolbar of added
 * buttons or icon tiles and an expand toggle tile. Tapping the toggle calls ToggleExpand, which
 * shows or hides the secondary frame and animates HeightRequest between two heights; InitAnimate
 * recomputes those heights whenever any of the three frames changes size. The card's own padding
 * stays zero, and the hiding Padding property spreads the requested padding over the inner
 * containers, depending on action-area visibility and expanded state. When
 * talrarelConfigurations.ApplyTheme is set, the constructor and both AddActionAreaItem overloads
 * take colours, sizes, icons and shapes from talrarelStyle.CardView, each only when its string is
 * not blank.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;
namespace TALRAREL.Mobile.Controls
{
    //Card View Control to add ActionArea
    public class talrarelCardView : talrarelFrame
    {
        /// <summary>
        /// Last value given to the hiding Padding property; ToggleExpand and InitAnimate assign it
        /// again so the inner paddings follow the current state.
        /// </summary>
        private Thickness newPadding;

        public string ExpandToggleText
        {
            get { return expandToggle.Text; }
            set { expandToggle.Text = value; }
        }

        /// <summary>
        /// Write-only; paints the outer frame and all six inner containers with one colour,
        /// overriding any per-area colour set earlier.
        /// </summary>
        public Color BackgroundColor
        {
            set
            {
                base.BackgroundColor = value;
                stkPrimaryContent.BackgroundColor = value;
                primaryFrame.BackgroundColor = value;
                stkSecondaryContent.BackgroundColor = value;
                secondaryFrame.BackgroundColor = value;
                ActionArea.BackgroundColor = value;
                actionFrame.BackgroundColor = value;
            }
        }

        /// <summary>
        /// Reads from the primary stack but writes both the stack and its frame, so the frame's own
        /// padding strip gets the same colour.
        /// </summary>
        public Color PrimaryAreaBackgroundColor
        {
            get { return stkPrimaryContent.BackgroundColor; }
            set
            {
                stkPrimaryContent.BackgroundColor = value;
                primaryFrame.BackgroundColor = value;
            }
        }

        public Color SecondaryAreaBackgroundColor
        {
            get { return stkSecondaryContent.BackgroundColor; }
            set
            {
                stkSecondaryContent.BackgroundColor = value;
                secondaryFrame.BackgroundColor = value;
            }
        }

        public Color ActionAreaBackgroundColor
        {
            get { return ActionArea.BackgroundColor; }
            set
            {
                ActionArea.BackgroundColor = value;
                actionFrame.BackgroundColor = value;
            }
        }

        /// <summary>
        /// Raised by a tap recognizer on the primary stack, with the recognizer's sender and
        /// arguments passed through unchanged.
        /// </summary>
        public event EventHandler PrimaryAreaClicked;

        public event EventHandler SecondaryAreaClicked;

        /// <summary>
        /// Stored on the inner content stack rather than on the card frame itself.
        /// </summary>
        public string AccessibilityID
        {
            get { return stkContent.AccessibilityID; }
            set { stkContent.AccessibilityID = value; }
        }

        /// <summary>
        /// Inner frames have no shadow, padding or elevation, so only the outer card draws a border
        /// or shadow.
        /// </summary>
        private readonly talrarelFrame primaryFrame = new talrarelFrame
        {
            HasShadow = false,
            Padding = 0,
            Elevation = 0
        };

        private readonly talrarelFrame actionFrame = new talrarelFrame
        {
            HasShadow = false,
            Padding = 0,
            Elevation = 0
        };


        /// <summary>
        /// Hidden until ToggleExpand shows it; its visibility is what IsExpanded reflects on
        /// screen.
        /// </summary>
        private readonly talrarelFrame secondaryFrame = new talrarelFrame
        {
            HasShadow = false,
            Padding = 0,
            IsVisible = false,
            Elevation = 0
        };

        /// <summary>
        /// Stays hidden until an AddActionAreaItem overload adds the first item to it.
        /// </summary>
        private readonly talrarelToolbar ActionBar = new talrarelToolbar
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Color.Transparent,
            IsVisible = false,
        };

        /// <summary>
        /// Root layout of the card; the three inner frames are added to it in fixed order: primary,
        /// action, secondary.
        /// </summary>
        private readonly talrarelStackLayout stkContent = new talrarelStackLayout
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
        };

        private readonly talrarelStackLayout stkPrimaryContent = new talrarelStackLayout();

        private readonly talrarelStackLayout stkSecondaryContent = new talrarelStackLayout();

        /// <summary>
        /// Horizontal row of the toolbar followed by the expand toggle; Spacing 0 keeps the toggle
        /// flush against the toolbar.
        /// </summary>
        private readonly talrarelStackLayout ActionArea = new talrarelStackLayout
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Orientation = StackOrientation.Horizontal,
            Spacing = 0
        };

        /// <summary>
        /// Public, so callers can reach the tile directly; its TileClicked drives ToggleExpand.
        /// </summary>
        public talrarelIconTile expandToggle = new talrarelIconTile
        {
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            TextPosition = talrarelIconTile.TextPositions.OutsideLeftOfIcon,
            HasShadow = false,
            Padding = 0,
            Margin = 0
        };

        /// <summary>
        /// Icon shown while collapsed; ApplyTheme may replace it from the style, and ToggleExpand
        /// puts it back on the tile when collapsing.
        /// </summary>
        public IconSet ExpandIcon { get; set; } = IconSet.md_Keyboard_Arrow_Down;

        public IconSet CollapseIcon { get; set; } = IconSet.md_Keyboard_Arrow_Up;

        /// <summary>
        /// Free string bound two-way, defaulting to an empty string; the card itself never reads
        /// it.
        /// </summary>
        public static readonly BindableProperty TagProperty =
            BindableProperty.Create(nameof(Tag), typeof(string), typeof(talrarelCardView), "", BindingMode.TwoWay);

        public string Tag
        {
            get { return (string)GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }

        /// <summary>
        /// Builds the frame tree, wires the toggle, size and tap handlers, then applies the theme
        /// before Content is assigned.
        /// </summary>
        public talrarelCardView()
        {
            // The outer frame carries no padding; the hiding Padding setter places padding on the
            // inner containers instead.
            base.Padding = 0;
            expandToggle.TileClicked += delegate
            {
                ToggleExpand();
            };

            ActionArea.Children.Add(ActionBar);
            ActionArea.Children.Add(expandToggle);

            primaryFrame.Content = stkPrimaryContent;
            actionFrame.Content = ActionArea;
            secondaryFrame.Content = stkSecondaryContent;
            // Any size change of the three frames reruns InitAnimate, so the collapsed and
            // expanded heights follow content and action-area changes.
            secondaryFrame.SizeChanged += delegate
            {
                InitAnimate();
            };
            primaryFrame.SizeChanged += delegate
            {
                InitAnimate();
            };
            actionFrame.SizeChanged += delegate
            {
                InitAnimate();
            };
            // Clipping lets HeightRequest shrink the card during the collapse animation without
            // content spilling outside it.
            secondaryFrame.IsClippedToBounds = true;
            IsClippedToBounds = true;
            stkContent.Children.Add(primaryFrame);
            stkContent.Children.Add(actionFrame);
            stkContent.Children.Add(secondaryFrame);
            expandToggle.TileIcon = ExpandIcon;

            // Tap recognizers sit on the inner stacks, so taps on the action area raise neither
            // area event.
            var primaryAreaGesture = new TapGestureRecognizer();

            primaryAreaGesture.Tapped += (o, e) =>
            {
                PrimaryAreaClicked?.Invoke(o, e);
            };

            stkPrimaryContent.GestureRecognizers.Add(primaryAreaGesture);

            var secondaryAreaGesture = new TapGestureRecognizer();

            secondaryAreaGesture.Tapped += (o, e) =>
            {
                SecondaryAreaClicked?.Invoke(o, e);
            };

            stkSecondaryContent.GestureRecognizers.Add(secondaryAreaGesture);

            // Theming runs inside the constructor, so a theme Padding goes through the hiding
            // Padding setter before any content exists.
            ApplyTheme();

            Content = stkContent;

            Elevation = talrarelConfigurations.DefaultElevation;
        }

        /// <summary>
        /// Each style entry is applied only when its string is not blank; any other value is used
        /// as is, so a numeric string that double.Parse or float.Parse cannot read throws
        /// FormatException out of the constructor.
        /// </summary>
        private void ApplyTheme()
        {
            if (talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.DefaultValues.Spacing))
                {
                    // Invariant culture means "1.5" always reads as one and a half, whatever the
                    // device locale.
                    stkContent.Spacing = double.Parse(talrarelStyle.CardView.DefaultValues.Spacing, CultureInfo.InvariantCulture);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ActionArea.BackgroundColor))
                {
                    ActionAreaBackgroundColor = Theme.GetColor(talrarelStyle.CardView.ActionArea.BackgroundColor);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ActionArea.Padding))
                {
                    ActionBar.Padding = Util.GetThickness(talrarelStyle.CardView.ActionArea.Padding);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ExpandToggle.Text))
                {
                    // A theme text is only a fallback; text already on the toggle is kept.
                    if (string.IsNullOrWhiteSpace(expandToggle.Text))
                        expandToggle.Text = talrarelStyle.CardView.ExpandToggle.Text;
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ExpandToggle.TextColor))
                {
                    expandToggle.TextColor = Theme.GetColor(talrarelStyle.CardView.ExpandToggle.TextColor);
                }

                // Unlike most entries, a blank icon name resets the icon to its default rather
                // than leaving it untouched.
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ExpandToggle.ExpandIcon))
                {
                    ExpandIcon = Util.GetEnum<IconSet>(talrarelStyle.CardView.ExpandToggle.ExpandIcon);
                }
                else
                    ExpandIcon = IconSet.md_Keyboard_Arrow_Down;

                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ExpandToggle.CollapseIcon))
                {
                    CollapseIcon = Util.GetEnum<IconSet>(talrarelStyle.CardView.ExpandToggle.CollapseIcon);
                }
                else
                    CollapseIcon = IconSet.md_Keyboard_Arrow_Up;

                // The same value sizes both the toggle's icon and its text, so a Size of "24"
                // gives IconSize 24 and TextSize 24.
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ExpandToggle.Size))
                {
                    expandToggle.IconSize = double.Parse(talrarelStyle.CardView.ExpandToggle.Size, CultureInfo.InvariantCulture);
                    expandToggle.TextSize = expandToggle.IconSize;
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ExpandToggle.Color))
                {
                    expandToggle.IconColor = Theme.GetColor(talrarelStyle.CardView.ExpandToggle.Color);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ExpandToggle.Shape))
                {
                    expandToggle.TileShape = Util.GetShape(talrarelStyle.CardView.ExpandToggle.Shape);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ExpandToggle.BackgroundColor))
                {
                    expandToggle.BackgroundColor = Theme.GetColor(talrarelStyle.CardView.ExpandToggle.BackgroundColor);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ExpandToggle.Dimensions))
                {
                    expandToggle.SetDimensions(double.Parse(talrarelStyle.CardView.ExpandToggle.Dimensions, CultureInfo.InvariantCulture));
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.DefaultValues.PrimaryAreaBackgroundColor))
                {
                    PrimaryAreaBackgroundColor = Theme.GetColor(talrarelStyle.CardView.DefaultValues.PrimaryAreaBackgroundColor);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.DefaultValues.SecondaryAreaBackgroundColor))
                {
                    SecondaryAreaBackgroundColor = Theme.GetColor(talrarelStyle.CardView.DefaultValues.SecondaryAreaBackgroundColor);
                }

                // Set after the primary and secondary area colours, so when both are configured
                // this general colour wins for every area, action area included.
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.DefaultValues.BackgroundColor))
                {
                    BackgroundColor = Theme.GetColor(talrarelStyle.CardView.DefaultValues.BackgroundColor);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.DefaultValues.CornerRadius))
                {
                    CornerRadius = float.Parse(talrarelStyle.CardView.DefaultValues.CornerRadius, CultureInfo.InvariantCulture);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.DefaultValues.Padding))
                {
                    Padding = Util.GetThickness(talrarelStyle.CardView.DefaultValues.Padding);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.DefaultValues.BorderThickness))
                {
                    BorderThickness = float.Parse(talrarelStyle.CardView.DefaultValues.BorderThickness, CultureInfo.InvariantCulture);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.DefaultValues.BorderColor))
                {
                    BorderColor = Theme.GetColor(talrarelStyle.CardView.DefaultValues.BorderColor);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.DefaultValues.Shadow))
                {
                    // Only "YES" or "TRUE", in any letter case, turn the shadow on; any other
                    // non-blank value such as "1" turns it off.
                    if (talrarelStyle.CardView.DefaultValues.Shadow.ToUpper() == "YES" || talrarelStyle.CardView.DefaultValues.Shadow.ToUpper() == "TRUE")
                    {
                        HasShadow = true;
                    }
                    else
                    {
                        HasShadow = false;
                    }
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.DefaultValues.ShadowColor))
                {
                    ShadowColor = Theme.GetColor(talrarelStyle.CardView.DefaultValues.ShadowColor);
                }
            }
        }

        /// <summary>
        /// Passes straight through to the base; callers assign it to itself after layout or
        /// visibility changes so the base setter runs again.
        /// </summary>
        public float CornerRadius
        {
            get { return base.CornerRadius; }
            set
            {
                base.CornerRadius = value;
            }
        }

        /// <summary>
        /// Hides the base Padding. With (8,8,8,8), a visible action area and the card collapsed:
        /// primary stack (8,8,8,8), action area (8,8,8,0), action frame bottom 8; once expanded,
        /// the action frame bottom drops to 0 and the secondary frame's bottom 8 closes the card.
        /// </summary>
        public Thickness Padding
        {
            get { return newPadding; }
            set
            {
                newPadding = value;
                primaryFrame.Padding = new Thickness(0, 0, 0, 0);
                // Bottom padding under the primary content depends on ActionArea.IsVisible at the
                // moment of the call, so a later visibility change takes effect only when Padding
                // is assigned again.
                stkPrimaryContent.Padding = new Thickness(newPadding.Left, newPadding.Top, newPadding.Right, ActionArea.IsVisible ? newPadding.Bottom : 0);
                // Secondary content gets only side padding; its bottom gap comes from the
                // secondary frame's padding on the next line.
                stkSecondaryContent.Padding = new Thickness(newPadding.Left, 0, newPadding.Right, 0);
                secondaryFrame.Padding = new Thickness(0, 0, 0, newPadding.Bottom);
                ActionArea.Padding = new Thickness(newPadding.Left, newPadding.Top, newPadding.Right, 0);
                // Only one of the action frame and the secondary frame should end the card with
                // bottom padding, chosen by the expanded state.
                if (IsExpanded)
                    actionFrame.Padding = new Thickness(0, 0, 0, 0);
                else
                    actionFrame.Padding = new Thickness(0, 0, 0, newPadding.Bottom);
            }
        }

        private bool isExpanded;

        public bool IsExpanded => isExpanded;

        /// <summary>
        /// Zero until InitAnimate has run; ToggleExpand treats zero as not yet measured.
        /// </summary>
        internal double CollapsedHeight;
        internal double ExpandedHeight;

        /// <summary>
        /// Flips between the states, animating HeightRequest over 250 ms at 16 ms steps, then
        /// reapplies padding and corner radius for the new state.
        /// </summary>
        public void ToggleExpand()
        {
            Action<double> callback = input => HeightRequest = input;
            // Before the heights are measured this branch can only expand: it shows the secondary
            // frame without animating and never collapses.
            if (CollapsedHeight == 0 || ExpandedHeight == 0)
            {
                secondaryFrame.IsVisible = true;
                expandToggle.TileIcon = CollapseIcon;
                isExpanded = true;
            }
            else
            {
                // Expanding shows the secondary frame first so it is laid out while the height
                // grows from CollapsedHeight to ExpandedHeight.
                if (!isExpanded)
                {
                    secondaryFrame.IsVisible = true;
                    expandToggle.TileIcon = CollapseIcon;
                    isExpanded = true;
                    this.Animate("expand", callback, CollapsedHeight, ExpandedHeight, 16, 250);

                }
                else
                {
                    expandToggle.TileIcon = ExpandIcon;
                    isExpanded = false;
                    // Collapsing hides the secondary frame at once; the height animation then
                    // shrinks the card toward CollapsedHeight.
                    secondaryFrame.IsVisible = false;
                    this.Animate("collapse", callback, ExpandedHeight, CollapsedHeight, 16, 250);
                }
            }
            // Padding must follow the new isExpanded value, since the action frame's bottom
            // padding depends on it.
            Padding = newPadding;
            CornerRadius = CornerRadius;
        }

        View pc;
        /// <summary>
        /// Replaces whatever the primary stack held with this one view, so the stack always holds a
        /// single child.
        /// </summary>
        public View PrimaryContent
        {
            get { return pc; }
            set
            {
                pc = value;
                stkPrimaryContent.Children.Clear();
                stkPrimaryContent.Children.Add(pc);
                primaryFrame.Content = stkPrimaryContent;
            }
        }

        View sc;
        public View SecondaryContent
        {
            get { return sc; }
            set
            {
                sc = value;
                stkSecondaryContent.Children.Clear();
                stkSecondaryContent.Children.Add(sc);
                secondaryFrame.Content = stkSecondaryContent;
            }
        }

        /// <summary>
        /// Recomputes the two target heights from the frames' current sizes and animates toward the
        /// one matching the state over 100 ms, starting from the card's current Height.
        /// </summary>
        void InitAnimate()
        {
            Action<double> callback = input => HeightRequest = input;
            // With primary 100, visible action 40 and secondary 60: expanded 200, collapsed 140; a
            // hidden action frame adds nothing to either.
            ExpandedHeight = primaryFrame.Height + (actionFrame.IsVisible ? actionFrame.Height : 0) + secondaryFrame.Height;
            CollapsedHeight = primaryFrame.Height + (actionFrame.IsVisible ? actionFrame.Height : 0);
            if (isExpanded)
                this.Animate("expand", callback, Height, ExpandedHeight, 16, 100);
            else
            {
                // Skips collapsing while the measured heights sum to zero or less, so
                // HeightRequest is not driven to a non-positive value before layout.
                if (ExpandedHeight > 0)
                    this.Animate("collapse", callback, Height, CollapsedHeight, 16, 100);
            }
            // Padding is reassigned here because a size change may follow a change in ActionArea
            // visibility.
            Padding = newPadding;
            CornerRadius = CornerRadius;
        }

        /// <summary>
        /// Adding any item makes the action area and toolbar visible even if the expand toggle was
        /// hidden.
        /// </summary>
        public void AddActionAreaItem(talrarelButton actionAreaItem)
        {
            ActionArea.IsVisible = true;
            ActionBar.IsVisible = true;
            ActionBar.Children.Add(actionAreaItem);
            actionAreaItem.Margin = 0;
            // Buttons whose IsPrimary is true keep their own styling; only the others get the
            // action-area button theme.
            if (talrarelConfigurations.ApplyTheme && !actionAreaItem.IsPrimary)
            {
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ActionArea.Button.BackgroundColor))
                {
                    actionAreaItem.BackgroundColor = Theme.GetColor(talrarelStyle.CardView.ActionArea.Button.BackgroundColor);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ActionArea.Button.TextColor))
                {
                    actionAreaItem.TextColor = Theme.GetColor(talrarelStyle.CardView.ActionArea.Button.TextColor);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ActionArea.Button.TextSize))
                {
                    actionAreaItem.FontSize = double.Parse(talrarelStyle.CardView.ActionArea.Button.TextSize, CultureInfo.InvariantCulture);
                }
            }
            CornerRadius = CornerRadius;
        }

        /// <summary>
        /// Icon tiles lose shadow and elevation so they sit flat inside the action area; unlike
        /// buttons, every tile is themed.
        /// </summary>
        public void AddActionAreaItem(talrarelIconTile actionAreaItem)
        {
            ActionArea.IsVisible = true;
            actionAreaItem.HasShadow = false;
            actionAreaItem.Elevation = 0;
            ActionBar.IsVisible = true;
            ActionBar.Children.Add(actionAreaItem);
            if (talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ActionArea.Icon.TextColor))
                {
                    actionAreaItem.TextColor = Theme.GetColor(talrarelStyle.CardView.ActionArea.Icon.TextColor);
                }

                // The configured size is parsed twice and used for both the icon and the label
                // text.
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ActionArea.Icon.Size))
                {
                    actionAreaItem.IconSize = double.Parse(talrarelStyle.CardView.ActionArea.Icon.Size, CultureInfo.InvariantCulture);
                    actionAreaItem.TextSize = double.Parse(talrarelStyle.CardView.ActionArea.Icon.Size, CultureInfo.InvariantCulture);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ActionArea.Icon.Shape))
                {
                    actionAreaItem.TileShape = Util.GetShape(talrarelStyle.CardView.ActionArea.Icon.Shape);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ActionArea.Icon.BackgroundColor))
                {
                    actionAreaItem.BackgroundColor = Theme.GetColor(talrarelStyle.CardView.ActionArea.Icon.BackgroundColor);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ActionArea.Icon.Dimensions))
                {
                    actionAreaItem.SetDimensions(double.Parse(talrarelStyle.CardView.ActionArea.Icon.Dimensions, CultureInfo.InvariantCulture));
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ActionArea.Icon.Color))
                {
                    actionAreaItem.IconColor = Theme.GetColor(talrarelStyle.CardView.ActionArea.Icon.Color);
                }
            }
        }

        /// <summary>
        /// Reads true only when both the action area and the toggle are visible.
        /// </summary>
        public bool IsExpandToggleVisible
        {
            get { return ActionArea.IsVisible && expandToggle.IsVisible; }
            set
            {
                if (value)
                {
                    ActionArea.IsVisible = true;
                    expandToggle.IsVisible = true;
                }
                else
                {
                    expandToggle.IsVisible = false;
                    // Hiding the toggle also hides the action area, but only when the toolbar
                    // holds no items; setting true shows the area even when it is empty.
                    if (ActionBar.Children.Count == 0) 
                        ActionArea.IsVisible = false;
                }
            }
        }
    }
}
