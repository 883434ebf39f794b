/*
 * Wraps an icon in a Grid that stacks a background layer and a foreground layer in one shared
 * cell, then runs visual effects on them: a spinning busy ring, a pulsing ripple, a top-down
 * cropper overlay and a fixed "done" reveal. Effects add extra views to these layers or to the
 * grid itself, and drive them through one talrarelAnimations helper. The icon's colours are
 * captured at construction so the Hide and Stop methods can put them back. Busy ring and ripple
 * share one list of copied icons, and each start clears that list before filling it. Clicks on the
 * icon are raised again as Clicked, with the animator as sender.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelAnimator : Grid
    {
        /// <summary>
        /// Backing property for Tag; it defaults to an empty string and binds two-way.
        /// </summary>
        public static readonly BindableProperty TagProperty = BindableProperty.Create(nameof(Tag), typeof(string), typeof(talrarelAnimator), "", BindingMode.TwoWay);

        private readonly talrarelAnimations animation;
        /// <summary>
        /// Copies of the icon drawn behind it: one entry while the busy ring shows, four while the
        /// ripple runs; the Stop and Hide methods read it to cancel their animations.
        /// </summary>
        private readonly List<BackgroundIcon> listBackgroundIcon;
        /// <summary>
        /// Added to the grid before gridForeground by RefreshGrid, so anything placed here draws
        /// beneath the foreground layer.
        /// </summary>
        private readonly Grid gridBackground;
        private readonly Grid gridForeground;
        /// <summary>
        /// Captured only when the constructor gets a non-null icon; otherwise both colour fields
        /// keep their default value.
        /// </summary>
        private readonly Color colorOriginalBackground;
        private readonly Color colorOriginalIcon;
        /// <summary>
        /// Set only by the FixedAnimations constructor; with the icon constructor it keeps the enum
        /// default, Done.
        /// </summary>
        private readonly FixedAnimations fixedAnimationSelector;

        public event System.EventHandler Clicked;

        public enum FixedAnimations
        {
            Done,
            Delete
        }

        public talrarelIcon Icon { get; set; }

        public talrarelAnimator(talrarelIcon icon)
        {
            animation = new talrarelAnimations();
            listBackgroundIcon = new List<BackgroundIcon>();
            gridBackground = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            gridForeground = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            Icon = icon;
            if (Icon != null)
            {
                colorOriginalBackground = Icon.IconBackgroundColor;
                colorOriginalIcon = Icon.IconColor;
                // Forwards taps on the inner icon through Icon_IconClicked to Clicked.
                Icon.IconClicked += Icon_IconClicked;
                gridForeground.Children.Add(Icon, 0, 1, 0, 1);
            }
            RefreshGrid();
        }

        /// <summary>
        /// Chains to the icon constructor with null, so no icon is placed and no original colours
        /// are captured; RunFixedAnimation dereferences Icon, so the Icon property needs a value
        /// before that call.
        /// </summary>
        public talrarelAnimator(FixedAnimations fixedAnimation) : this((talrarelIcon)null)
        {
            fixedAnimationSelector = fixedAnimation;
        }

        public string Tag
        {
            set
            {
                SetValue(TagProperty, value);
            }
            get
            {
                return (string)GetValue(TagProperty);
            }
        }

        /// <summary>
        /// For Done, it swaps the glyph and moves the icon into the background layer. It covers the
        /// icon with a box in the animator's own background colour, then slides the box right by
        /// the icon's width over 750 ms, uncovering the icon. Delete has no case here, so nothing
        /// runs for it.
        /// </summary>
        public void RunFixedAnimation()
        {
            switch (fixedAnimationSelector)
            {
                case FixedAnimations.Done:
                    Icon.Icon = Utils.IconSet.md_Done;

                    gridBackground.Children.Clear();
                    gridForeground.Children.Clear();

                    RefreshGrid();
                    gridBackground.Children.Add(Icon, 0, 1, 0, 1);

                    // Clipping hides the box once it slides past the right edge.
                    IsClippedToBounds = true;
                    var talrarelBoxView = new talrarelBoxView();
                    talrarelBoxView.Color = BackgroundColor;
                    talrarelBoxView.HorizontalOptions = LayoutOptions.Start;
                    gridForeground.Children.Add(talrarelBoxView, 0, 1, 0, 1);

                    // The icon's size is only known after layout, so sizing and sliding wait for
                    // this event; each call adds another handler.
                    Icon.OnDimensionApplied += (sender, e) =>
                    {
                        talrarelBoxView.HeightRequest = Icon.Height;
                        talrarelBoxView.WidthRequest = Icon.Width;
                        talrarelBoxView.TranslateTo(Icon.Width, 0, 750, Easing.CubicIn);
                    };
                    break;
            }
        }
        void Icon_IconClicked(object sender, System.EventArgs e)
        {
            Clicked?.Invoke(this, e);
        }

        public void ShowBusyRing(Color? ringColor = null, Color? iconColor = null, bool adjustIconScale = true)
        {
            if (!ringColor.HasValue)
            {
                // Read before the icon's background is made transparent below; with the order
                // reversed, the default ring would be transparent.
                ringColor = Icon.IconBackgroundColor;
            }

            // The ring is a copy of the icon's layout showing the loading glyph in the ring
            // colour, with a transparent fill so only the glyph spins.
            BackgroundIcon backgroundIcon = new BackgroundIcon(Icon, ringColor.Value)
            {
                Icon = Utils.IconSet.talrarel_Loading_Busy_Dot,
                IconBackgroundColor = Color.Transparent
            };

            Icon.IconBackgroundColor = Color.Transparent;
            Icon.IconColor = iconColor ?? Icon.IconColor;

            if (adjustIconScale)
            {
                // Halves the icon over 250 ms so it sits inside the ring; HideBusyRing scales it
                // back to 1.
                Icon.ScaleTo(0.5, 250);
            }

            listBackgroundIcon.Clear();
            listBackgroundIcon.Add(backgroundIcon);

            gridBackground.Children.Clear();
            RefreshGrid();
            gridBackground.Children.Add(listBackgroundIcon[0], 0, 1, 0, 1);
            animation.RotateContinously(listBackgroundIcon[0], Easing.Linear, 300);
        }

        public void HideBusyRing()
        {
            if (Icon != null)
            {
                // Restores the colours saved in the constructor, not the ones in place before
                // ShowBusyRing.
                Icon.IconBackgroundColor = colorOriginalBackground;
                Icon.IconColor = colorOriginalIcon;
                Icon.ScaleTo(1, 250);
            }

            if (listBackgroundIcon != null && listBackgroundIcon.Count > 0)
            {
                animation.CancelRotation(listBackgroundIcon[0]);
            }

            gridBackground?.Children.Clear();
            listBackgroundIcon?.Clear();
        }

        /// <summary>
        /// The box is added to the animator itself rather than to either layer, so it sits above
        /// both; it takes the current Width and Height, so sizes are read at call time.
        /// </summary>
        public void StartCropper(uint speed = 750)
        {
            IsClippedToBounds = true;

            var boxCropper = new talrarelBoxView();
            boxCropper.Color = BackgroundColor;
            Children.Add(boxCropper, 0, 1, 0, 1);

            boxCropper.HeightRequest = Height;
            boxCropper.WidthRequest = Width;

            animation.StartStrikeAnimation(boxCropper, speed, talrarelAnimations.StrikeAnimationDirections.VerticalFromTop);
        }

        /// <summary>
        /// Matches the exact type, so subclasses of talrarelBoxView are skipped; boxes are hidden,
        /// not removed, until RefreshGrid clears the children.
        /// </summary>
        public void StopCropper()
        {
            foreach (View element in Children)
            {
                if (element.GetType() == typeof(talrarelBoxView))
                {
                    animation.StopStrikeAnimation();
                    element.IsVisible = false;
                }
            }
        }

        public void StartRipple(Color? rippleColor = null)
        {
            if (!rippleColor.HasValue)
            {
                rippleColor = Icon.IconBackgroundColor;
            }

            listBackgroundIcon.Clear();
            // All four copies get the same colour, looked up through Theme.GetColor from the
            // ripple colour's hex form with a "20%" prefix.
            listBackgroundIcon.Add(new BackgroundIcon(Icon, Theme.GetColor("20%" + Util.HexConverter(rippleColor.Value))));
            listBackgroundIcon.Add(new BackgroundIcon(Icon, Theme.GetColor("20%" + Util.HexConverter(rippleColor.Value))));
            listBackgroundIcon.Add(new BackgroundIcon(Icon, Theme.GetColor("20%" + Util.HexConverter(rippleColor.Value))));
            listBackgroundIcon.Add(new BackgroundIcon(Icon, Theme.GetColor("20%" + Util.HexConverter(rippleColor.Value))));

            Icon.IconBackgroundColor = Color.Transparent;

            RefreshGrid();

            // Beat durations step by 600 ms: copies one to four get 600, 1200, 1800 and 2400, so
            // the rings fall out of phase.
            int count = 1;
            foreach (BackgroundIcon icon in listBackgroundIcon)
            {
                gridBackground.Children.Add(icon, 0, 1, 0, 1);
                animation.StartBeatAnimation(icon, (uint)(count * 600), talrarelAnimations.BeatAnimationTypes.SlowBeat);
                count++;
            }
        }

        /// <summary>
        /// Restores only the background colour, since StartRipple changes nothing else on the icon.
        /// </summary>
        public void StopRipple()
        {
            foreach (BackgroundIcon icon in listBackgroundIcon)
            {
                animation.StopBeatAnimation(icon);
            }
            listBackgroundIcon?.Clear();
            gridBackground?.Children.Clear();
            if (Icon != null)
            {
                Icon.IconBackgroundColor = colorOriginalBackground;
            }
        }

        /// <summary>
        /// Clears every child, including any cropper boxes, then re-adds the two layers with the
        /// background first so it stays underneath.
        /// </summary>
        private void RefreshGrid()
        {
            Children.Clear();
            Children.Add(gridBackground, 0, 1, 0, 1);
            Children.Add(gridForeground, 0, 1, 0, 1);
        }


        /// <summary>
        /// Copies the source icon's alignment, padding, size, shape and glyph so it overlays it
        /// exactly, and paints both glyph and fill in the animation colour with zero elevation.
        /// </summary>
        private class BackgroundIcon : talrarelIcon
        {
            public BackgroundIcon(talrarelIcon backgroundIcon, Color animationcolor) : 
                base("FontAwesome_Pro_Regular.otf")
            {
                VerticalOptions = backgroundIcon.VerticalOptions;
                HorizontalOptions = backgroundIcon.HorizontalOptions;
                Elevation = 0;
                Padding = backgroundIcon.Padding;
                IconPadding = backgroundIcon.IconPadding;
                IconSize = backgroundIcon.IconSize;
                IconShape = backgroundIcon.IconShape;
                Icon = backgroundIcon.Icon;
                IconColor = animationcolor;
                IconBackgroundColor = animationcolor;
                BackgroundColor = backgroundIcon.BackgroundColor;
            }
        }
    }
}
