/*
 * A Xamarin.Forms Frame subclass that stores border, elevation, shape, shadow and accessibility
 * settings as plain properties, which raise no change notification. It also exposes an event that
 * assembly code fires with applied height and width. The constructor sets transparent, borderless
 * defaults, then overrides the background and border colors from the theme when theming is
 * enabled.
 */
using System;
using Xamarin.Forms;

using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.BaseApp;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelFrame : Xamarin.Forms.Frame
    {
        #region Fields
        Color backgroundColor;
        #endregion
        #region Events
        public event EventHandler<DimensionArgs> OnDimensionApplied;
        #endregion

        #region Properties
        /// <summary>
        /// Hides Frame.BackgroundColor. The setter stores the value in the field before writing it
        /// to the base property and raising the notification, so the getter returns the new value
        /// even if a later step throws and is swallowed.
        /// </summary>
        public new Color BackgroundColor
        {
            get { return backgroundColor; }
            set
            {
                try { backgroundColor = value; base.BackgroundColor = backgroundColor; OnPropertyChanged("BackgroundColor"); }
                catch { }
            }
        }
        /// <summary>
        /// Wraps the sizes in DimensionArgs and fires the event. It does nothing when there are no
        /// subscribers.
        /// </summary>
        internal void RaiseDimensionAppliedEvent(double Height, double Width)
        {
            DimensionArgs args = new DimensionArgs();
            args.Height = Height;
            args.Width = Width;
            OnDimensionApplied?.Invoke(this, args);
        }
        public LineStyles BorderStyle { get; set; }
        public float Elevation { get; set; }

        public Color BorderColor { get; set; }
        public float BorderThickness { get; set; }

        public Shapes Shape { get; set; }
        public Color ShadowColor { get; set; } = Color.Transparent;

        public string AccessibilityID { get; set; }
        #endregion
        #region Classes
        public class DimensionArgs : EventArgs
        {
            public double Height { get; set; }
            public double Width { get; set; }
            public DimensionArgs() { }
        }
        #endregion
        /// <summary>
        /// Defaults are assigned first so that the theme block below can overwrite them. Blank
        /// theme entries leave the transparent defaults in place.
        /// </summary>
        public talrarelFrame()
        {
            this.Elevation = talrarelConfigurations.DefaultElevation;
            BorderColor = Color.Transparent;
            BorderThickness = 0;
            this.CornerRadius = 0;
            this.Padding = 2;
            this.HasShadow = false;
            BackgroundColor = Color.Transparent;

            if (TALRAREL.Mobile.BaseApp.talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Input.DefaultValues.BackgroundColor))
                {
                    this.BackgroundColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Input.DefaultValues.BackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Variables.Colors.Divider))
                {
                    BorderColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Variables.Colors.Divider);
                }
            }
        }
    }
}
