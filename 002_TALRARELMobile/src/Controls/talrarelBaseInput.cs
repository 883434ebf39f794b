/*
 * Provides the shared frame for themed input controls: a caption label with an optional required
 * marker, a container that derived controls fill with the actual editor, and an underline box
 * beneath that container. The constructor builds these pieces, applies the theme defaults, then
 * calls RenderControl, which rebuilds the child tree for the current CaptionPosition; changing
 * CaptionPosition later runs it again. Derived controls keep their text in inputValue and report
 * value and focus changes through RaiseEvent, which restyles the caption and underline before
 * forwarding to the public events. ErrorMessages builds the required-field message from Caption,
 * IsRequired and Value each time it is read.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// Abstract, so only derived controls are created; they reach the editor container through
    /// input and the current text through inputValue.
    /// </summary>
    public abstract class talrarelBaseInput : talrarelStackLayout
    {
        /// <summary>
        /// Selects which public event RaiseEvent forwards, and which focus styling it applies
        /// before doing so.
        /// </summary>
        public enum talrarelBaseInputEvents
        {
            ValueChanged,
            Focused,
            Unfocused
        }

        public enum CaptionPositions
        {
            Left,
            Right,
            Top,
            Bottom,
            CaptionOff
        }

        /// <summary>
        /// Holds labelCaption; its WidthRequest is the caption column width and its IsVisible is
        /// the caption visibility, so it starts hidden until a non-blank Caption is set.
        /// </summary>
        protected talrarelStackLayout layoutLabel;
        /// <summary>
        /// Outer row or column, created again on every RenderControl; its orientation and child
        /// order depend on CaptionPosition.
        /// </summary>
        protected talrarelStackLayout layoutMaster;
        /// <summary>
        /// Stacks input above boxViewInputBorder; also created again on every render.
        /// </summary>
        protected talrarelStackLayout layoutInput;

        internal talrarelLabel labelCaption;
        /// <summary>
        /// Container that derived controls fill; it survives re-renders and is moved into each new
        /// layoutInput, and HeightRequest and Focus act on it.
        /// </summary>
        protected talrarelStackLayout input;

        /// <summary>
        /// Underline below the editor whose color and height switch between the active and inactive
        /// theme values as focus changes; it starts hidden.
        /// </summary>
        internal talrarelBoxView boxViewInputBorder;

        /// <summary>
        /// False until the first RenderControl, so the CaptionPosition setter renders even when the
        /// value equals the current one, including the default Left.
        /// </summary>
        protected bool isRendered = false;

        public event EventHandler<ValueChangedEventArgs> ValueChanged;
        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

        /// <summary>
        /// Last requested caption width, kept apart from layoutLabel.WidthRequest because that is
        /// set to -1 while the caption is blank and must be restored once a caption arrives.
        /// </summary>
        private double captionWidth;

        public talrarelBaseInput()
        {
            Orientation = StackOrientation.Vertical;

            layoutLabel = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                IsVisible = false,
                Padding = 0,
                Margin = 0
            };

            input = new talrarelStackLayout();

            labelCaption = new talrarelLabel()
            {
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                LabelType = Utils.LabelTypes.Caption
            };

            // The talrarelBoxView constructor applies the Box theme defaults first; the
            // DisplayType initializer then applies the HorizontalDivider theme on top, and the
            // inactive border weight below can replace its height again.
            boxViewInputBorder = new talrarelBoxView()
            {
                DisplayType = TALRAREL.Mobile.Controls.talrarelBoxView.DisplayTypes.HorizontalDivider,
                Margin = 0,
                IsVisible = false
            };

            // Each theme value is applied only when it is set; blank strings and non-positive
            // widths leave the control defaults in place.
            if (BaseApp.talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Input.DefaultValues.OuterPadding))
                {
                    Padding = TALRAREL.Mobile.Utils.Util.GetThickness(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Input.DefaultValues.OuterPadding);
                }

                if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Input.DefaultValues.InactiveBorderWeight))
                {
                    // Parsed with the invariant culture so a value such as 1.5 reads the same
                    // under every device locale; text that is not a number throws here.
                    boxViewInputBorder.HeightRequest = double.Parse(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Input.DefaultValues.InactiveBorderWeight, System.Globalization.CultureInfo.InvariantCulture);
                }

                if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Input.DefaultValues.CaptionPosition))
                {
                    // isRendered is still false at this point, so this setter renders immediately
                    // even when the theme names Left, the enum default.
                    CaptionPosition = Utils.Util.GetEnum<talrarelBaseInput.CaptionPositions>(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Input.DefaultValues.CaptionPosition);
                }
                if (TALRAREL.Mobile.Utils.Theme.talrarelStyle.ContentPage.DefaultValues.CaptionWidth > 0)
                {
                    // Caption is still empty here, so the width is stored but layoutLabel gets -1
                    // until a caption is set.
                    CaptionWidth = TALRAREL.Mobile.Utils.Theme.talrarelStyle.ContentPage.DefaultValues.CaptionWidth;
                }

                if (TALRAREL.Mobile.Utils.Theme.talrarelStyle.Input.DefaultValues.IsRequiredSymbol != null)
                {
                    IsRequiredSymbol = TALRAREL.Mobile.Utils.Theme.talrarelStyle.Input.DefaultValues.IsRequiredSymbol;
                }

                if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Input.DefaultValues.BackgroundColor))
                {
                    BackgroundColor = TALRAREL.Mobile.Utils.Util.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Input.DefaultValues.BackgroundColor);
                }
            }

            // Created before the final render so ErrorMessages and the IsRequired setter have a
            // list to work on.
            errorMessages = new List<string>();
            // Renders with whatever CaptionPosition is current: Left unless the theme set another.
            RenderControl();
        }

        /// <summary>
        /// Entry point for derived controls to report changes; eventArgs must be the type matching
        /// EventName, ValueChangedEventArgs or FocusEventArgs, or the cast throws
        /// InvalidCastException.
        /// </summary>
        internal void RaiseEvent(object sender, object eventArgs, talrarelBaseInputEvents EventName)
        {
            switch (EventName)
            {
                case talrarelBaseInputEvents.ValueChanged:
                    ValueChanged?.Invoke(sender, (ValueChangedEventArgs)eventArgs);
                    break;
                case talrarelBaseInputEvents.Focused:
                    // On Android only, gaining focus also asks the keyboard service registered
                    // with DependencyService to show the keyboard.
                    if (((FocusEventArgs)eventArgs).IsFocused && Device.RuntimePlatform == "Android")
                    {
                        Xamarin.Forms.DependencyService.Get<TALRAREL.Mobile.Interfaces.IForceKeyboardDismissalService>().ShowKeyboard();
                    }

                    // The active theme color marks both caption and underline as focused, and the
                    // active weight replaces the underline height.
                    if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Input.DefaultValues.ActiveColor))
                    {
                        labelCaption.TextColor = TALRAREL.Mobile.Utils.Util.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Input.DefaultValues.ActiveColor);
                        boxViewInputBorder.Color = TALRAREL.Mobile.Utils.Util.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Input.DefaultValues.ActiveColor);
                    }
                    if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Input.DefaultValues.ActiveBorderWeight))
                    {
                        boxViewInputBorder.HeightRequest = double.Parse(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Input.DefaultValues.ActiveBorderWeight, System.Globalization.CultureInfo.InvariantCulture);
                    }

                    // Styling is applied before subscribers run, so handlers already see the
                    // focused look.
                    Focused?.Invoke(sender, (FocusEventArgs)eventArgs);
                    break;
                case talrarelBaseInputEvents.Unfocused:
                    if (!((FocusEventArgs)eventArgs).IsFocused && Device.RuntimePlatform == "Android")
                    {
                        Xamarin.Forms.DependencyService.Get<TALRAREL.Mobile.Interfaces.IForceKeyboardDismissalService>().DismissKeyboard();
                    }

                    // Restoring colors depends on the caption text color alone, while the
                    // underline takes the horizontal divider border color from the theme.
                    if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Text.Caption.TextColor))
                    {
                        labelCaption.TextColor = TALRAREL.Mobile.Utils.Util.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Text.Caption.TextColor);
                        boxViewInputBorder.Color = TALRAREL.Mobile.Utils.Util.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Box.HorizontalDivider.BorderColor);
                    }
                    // Returns the underline to the same inactive height the constructor applied.
                    if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Input.DefaultValues.InactiveBorderWeight))
                    {
                        boxViewInputBorder.HeightRequest = double.Parse(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Input.DefaultValues.InactiveBorderWeight, System.Globalization.CultureInfo.InvariantCulture);
                    }

                    Unfocused?.Invoke(sender, (FocusEventArgs)eventArgs);
                    break;
            }
        }

        public bool RenderAsReadOnly { get; set; }

        private string sRequiredText = string.Empty;
        private string caption = string.Empty;
        /// <summary>
        /// Setting it reapplies the stored caption width now that blank or not is known, rebuilds
        /// the formatted label, and shows the caption column when the text is non-blank and
        /// visibility was not switched off. Visibility is only ever turned on here; hiding goes
        /// through IsCaptionVisible.
        /// </summary>
        public string Caption
        {
            get { return caption; }
            set
            {
                caption = value;
                CaptionWidth = captionWidth;
                SetCaption();
                if (!string.IsNullOrWhiteSpace(value) && isCaptionVisible)
                    IsCaptionVisible = true;
            }
        }

        /// <summary>
        /// The getter returns the applied width, not the stored one. Example: 120 with an empty
        /// Caption gives -1 (size to content); setting Caption to Name later reapplies 120. Zero or
        /// less is stored but leaves the current width.
        /// </summary>
        public double CaptionWidth
        {
            get { return layoutLabel.WidthRequest; }
            set
            {
                captionWidth = value;
                if (captionWidth > 0)
                    layoutLabel.WidthRequest = string.IsNullOrWhiteSpace(Caption) ? -1 : captionWidth;
            }
        }

        private bool isCaptionVisible = true;
        /// <summary>
        /// Ends up true only when Caption is non-blank and true is requested, so setting it before
        /// Caption stores false and a later Caption no longer shows the column; set Caption first.
        /// </summary>
        public bool IsCaptionVisible
        {
            get { return isCaptionVisible; }
            set
            {
                if (!string.IsNullOrWhiteSpace(Caption) & value)
                {
                    isCaptionVisible = true;
                }
                else
                {
                    isCaptionVisible = false;
                }

                layoutLabel.IsVisible = isCaptionVisible;
            }
        }

        private bool isRequired;
        /// <summary>
        /// Turning it off drops the marker and removes the generated required-field message; the
        /// text removed is built from the current caption, so it matches only if Caption has not
        /// changed since ErrorMessages produced that message.
        /// </summary>
        public bool IsRequired
        {
            get
            {
                return isRequired;
            }
            set
            {
                isRequired = value;
                if (isRequired)
                {
                    sRequiredText = isRequiredSymbol;
                }
                else
                {
                    sRequiredText = "";
                    errorMessages.Remove(string.IsNullOrWhiteSpace(caption) ? "Field may not be blank." : caption + " is a required field.");
                }

                SetCaption();
            }
        }

        private string isRequiredSymbol = "*";
        /// <summary>
        /// Marker text shown after the caption while IsRequired is true; changing it while not
        /// required only stores it.
        /// </summary>
        public string IsRequiredSymbol
        {
            get
            {
                return isRequiredSymbol;
            }
            set
            {
                isRequiredSymbol = value;
                sRequiredText = isRequired ? isRequiredSymbol : "";
                SetCaption();
            }
        }

        /// <summary>
        /// Rebuilds the caption as two spans, caption text then required marker, both given the
        /// theme caption weight, style, color, size and font; it is called after every change to
        /// caption or sRequiredText.
        /// </summary>
        private void SetCaption()
        {
            FormattedString fsCaption = new FormattedString();
            Span spCaptionText = new Span()
            {
                Text = caption
            };
            Span spCaptionIsRequired = new Span()
            {
                Text = sRequiredText
            };
            // Bold and Italic are combined with bitwise or, so both set gives Bold|Italic and
            // neither gives None.
            spCaptionText.FontAttributes = (TALRAREL.Mobile.Utils.Theme.talrarelStyle.Text.Caption.Bold ? Xamarin.Forms.FontAttributes.Bold : Xamarin.Forms.FontAttributes.None) | (TALRAREL.Mobile.Utils.Theme.talrarelStyle.Text.Caption.Italic ? Xamarin.Forms.FontAttributes.Italic : Xamarin.Forms.FontAttributes.None);
            spCaptionIsRequired.FontAttributes = (TALRAREL.Mobile.Utils.Theme.talrarelStyle.Text.Caption.Bold ? Xamarin.Forms.FontAttributes.Bold : Xamarin.Forms.FontAttributes.None) | (TALRAREL.Mobile.Utils.Theme.talrarelStyle.Text.Caption.Italic ? Xamarin.Forms.FontAttributes.Italic : Xamarin.Forms.FontAttributes.None);
            if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Text.Caption.TextColor))
            {
                spCaptionText.TextColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Text.Caption.TextColor);
                spCaptionIsRequired.TextColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Text.Caption.TextColor);
            }
            if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Text.Caption.FontSize))
            {
                spCaptionText.FontSize = double.Parse(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Text.Caption.FontSize, System.Globalization.CultureInfo.InvariantCulture);
                spCaptionIsRequired.FontSize = double.Parse(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Text.Caption.FontSize, System.Globalization.CultureInfo.InvariantCulture);
            }
            if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Text.Caption.FontFamily))
            {
                spCaptionText.FontFamily = TALRAREL.Mobile.Utils.Util.GetFontFamily(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Text.Caption.FontFamily);
                spCaptionIsRequired.FontFamily = TALRAREL.Mobile.Utils.Util.GetFontFamily(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Text.Caption.FontFamily);
            }

            fsCaption.Spans.Add(spCaptionText);
            fsCaption.Spans.Add(spCaptionIsRequired);
            labelCaption.FormattedText = fsCaption;
        }

        protected string inputValue;
        /// <summary>
        /// Read-only here; it changes only through inputValue in derived classes.
        /// </summary>
        public string Value
        {
            get
            {
                return inputValue;
            }
        }

        protected List<string> errorMessages;
        /// <summary>
        /// For a required field with a blank Value, the list is replaced by one message on every
        /// read: Caption Name gives Name is a required field., no caption gives Field may not be
        /// blank. Otherwise the list is returned as it stands, including anything derived classes
        /// added. The same list instance is returned each time, so callers can change it.
        /// </summary>
        public List<string> ErrorMessages
        {
            get
            {
                if (IsRequired && string.IsNullOrWhiteSpace(Value))
                {
                    errorMessages.Clear();
                    if (!string.IsNullOrWhiteSpace(caption))
                    {
                        errorMessages.Add(caption + " is a required field.");
                    }
                    else
                    {
                        errorMessages.Add("Field may not be blank.");
                    }
                }
                return errorMessages;
            }
        }

        private CaptionPositions captionPosition;
        /// <summary>
        /// Only a new value, or any call before the first render, triggers RenderControl; assigning
        /// the current position afterwards does nothing.
        /// </summary>
        public CaptionPositions CaptionPosition
        {
            get { return captionPosition; }
            set
            {
                if (captionPosition != value || !isRendered)
                {
                    captionPosition = value;
                    RenderControl();
                }
            }
        }

        internal talrarelStackLayout CaptionLabelLayout { get { return layoutLabel; } }

        /// <summary>
        /// Hides the inherited HeightRequest and applies to the editor container instead; the
        /// getter prefers the laid-out height and falls back to the requested one while Height is
        /// not yet positive.
        /// </summary>
        public double HeightRequest
        {
            get
            {
                return input.Height > 0 ? input.Height : input.HeightRequest;
            }
            set
            {
                input.HeightRequest = value;
            }
        }

        /// <summary>
        /// Hides the inherited Focus and asks the editor container for focus instead.
        /// </summary>
        public bool Focus()
        {
            return input.Focus();
        }

        /// <summary>
        /// Rebuilds the whole child tree. The label, input and underline persist across calls, so
        /// the old containers are cleared first and each persistent view leaves its previous parent
        /// before being added to the fresh ones.
        /// </summary>
        protected void RenderControl()
        {
            isRendered = true;

            Children.Clear();
            layoutMaster?.Children.Clear();
            layoutInput?.Children.Clear();
            layoutLabel.Children.Clear();


            layoutMaster = new talrarelStackLayout()
            {
                Spacing = 0,
                Margin = 0,
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Inner padding is applied on every render because layoutMaster is new each time.
            if (BaseApp.talrarelConfigurations.ApplyTheme && !string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Input.DefaultValues.InnerPadding))
            {
                layoutMaster.Padding = TALRAREL.Mobile.Utils.Util.GetThickness(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Input.DefaultValues.InnerPadding);
            }


            layoutInput = new talrarelStackLayout()
            {
                Spacing = 0,
                Margin = 0,
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            input.Spacing = 0;
            input.Margin = 0;
            input.Padding = 0;
            boxViewInputBorder.Margin = 0;

            // This order keeps the underline directly below the editor.
            layoutInput.Children.Add(input);
            layoutInput.Children.Add(boxViewInputBorder);

            Spacing = 0;
            Children.Add(layoutMaster);

            layoutMaster.Children.Clear();

            // Left and Right place caption and input side by side in a horizontal row, Top and
            // Bottom stack them with the caption above or below; Right also aligns the caption
            // label to the end of its column.
            if (captionPosition == CaptionPositions.Left)
            {
                layoutMaster.Orientation = StackOrientation.Horizontal;
                input.HorizontalOptions = LayoutOptions.FillAndExpand;
                input.VerticalOptions = LayoutOptions.FillAndExpand;

                layoutLabel.Children.Add(labelCaption);
                layoutMaster.Children.Add(layoutLabel);
                layoutMaster.Children.Add(layoutInput);

            }
            else if (captionPosition == CaptionPositions.Right)
            {
                layoutMaster.Orientation = StackOrientation.Horizontal;
                input.HorizontalOptions = LayoutOptions.FillAndExpand;
                input.VerticalOptions = LayoutOptions.FillAndExpand;
                labelCaption.HorizontalOptions = LayoutOptions.End;

                layoutLabel.Children.Add(labelCaption);
                layoutMaster.Children.Add(layoutInput);
                layoutMaster.Children.Add(layoutLabel);
            }
            else if (captionPosition == CaptionPositions.Top)
            {
                layoutMaster.Orientation = StackOrientation.Vertical;
                input.HorizontalOptions = LayoutOptions.FillAndExpand;
                input.VerticalOptions = LayoutOptions.FillAndExpand;


                layoutLabel.Children.Add(labelCaption);
                // Top is the only arrangement with a gap, 5 units, between caption and input.
                layoutMaster.Spacing = 5;
                layoutMaster.Children.Add(layoutLabel);
                layoutMaster.Children.Add(layoutInput);

            }
            else if (captionPosition == CaptionPositions.Bottom)
            {
                layoutMaster.Orientation = StackOrientation.Vertical;
                input.HorizontalOptions = LayoutOptions.FillAndExpand;
                input.VerticalOptions = LayoutOptions.FillAndExpand;

                layoutLabel.Children.Add(labelCaption);
                layoutMaster.Children.Add(layoutInput);
                layoutMaster.Children.Add(layoutLabel);
            }
            else if (captionPosition == CaptionPositions.CaptionOff)
            {
                // CaptionOff never adds layoutLabel, so no caption shows whatever Caption or
                // IsCaptionVisible hold.
                layoutMaster.Children.Add(layoutInput);
            }
        }
    }
}
