/*
 * Wraps a talrarelBasePicker inside the inherited input layout, adds an optional clear icon and
 * drop-down icon, and exposes the picker's state as bindable properties. Each bindable property
 * has a static change callback that forwards new values to the inner picker. The CLR setters write
 * the picker directly and then call SetValue, which runs the same callback when the value changed.
 * Selection flows back the other way: the inner picker's SelectedIndexChanged updates
 * SelectedIndex and SelectedItem, clears errors, stores the input value and raises this control's
 * own event. The constructor creates the inner picker, applies theme defaults when theming is on,
 * then calls Init to lay out the children; Init runs again whenever the clear or drop-down setting
 * changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;
using Xamarin.Forms;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelPicker : talrarelBaseInput
    {
        #region Declarations
        /// <summary>
        /// Tapping the caption focuses the inner picker. The recognizer is removed while the
        /// control is disabled and added back when it is enabled.
        /// </summary>
        readonly TapGestureRecognizer tapGestureCaption;
        /// <summary>
        /// Inner Picker that holds Items and the real selection; almost every property below reads
        /// or writes it.
        /// </summary>
        readonly talrarelBasePicker basePicker;
        /// <summary>
        /// Clear icon; it is placed in the layout only when ShowClearButton is true, and its click
        /// resets the selection to -1.
        /// </summary>
        readonly talrarelIcon iconRemove;
        /// <summary>
        /// Not readonly because Init creates a new drop-down icon each time it runs with the
        /// drop-down enabled.
        /// </summary>
        talrarelIcon iconDropDown;
        /// <summary>
        /// Defaults: clear button hidden, drop-down button shown. Changing either one through its
        /// property rebuilds the layout.
        /// </summary>
        bool showClearButton;
        bool showDropDnButton = true;
        /// <summary>
        /// Raised after this control has synced SelectedIndex, SelectedItem and the input value
        /// from the inner picker.
        /// </summary>
        public event EventHandler SelectedIndexChanged;
        /// <summary>
        /// Kept separately from the inner picker's Items; setting it copies the strings into Items.
        /// </summary>
        IEnumerable<string> itemsSource;
        /// <summary>
        /// Read only by the IsBorderLess setter when borders are turned on.
        /// </summary>
        BorderTypes borderType;
        #endregion

        #region Bindable Properties
        /// <summary>
        /// Two-way, with an empty-string default; OnTitleChanged copies non-null values to the
        /// inner picker's Title.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(talrarelPicker), "", BindingMode.TwoWay, null, OnTitleChanged);

        static void OnTitleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The null check skips forwarding if the callback runs before the constructor has
            // created the inner picker.
            var basePicker = ((talrarelPicker)bindable).basePicker;
            if (newValue != null && basePicker != null)
            {
                basePicker.Title = (string)newValue;
            }
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            // Writes the inner picker first, then calls SetValue; if the value changed,
            // OnTitleChanged writes the same title again.
            set
            {
                basePicker.Title = value;
                SetValue(TitleProperty, value);
            }
        }

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(talrarelPicker), Color.Black, BindingMode.TwoWay, null, OnTextColorChanged);

        static void OnTextColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var basePicker = ((talrarelPicker)bindable).basePicker;
            if (newValue != null && basePicker != null)
            {
                basePicker.TextColor = (Color)newValue;
            }
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set
            {
                basePicker.TextColor = value;
                SetValue(TextColorProperty, value);
            }
        }

        /// <summary>
        /// Default -1 means nothing is selected, the same convention Picker uses.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create("SelectedIndex", typeof(int), typeof(talrarelPicker), Convert.ToInt32(-1), BindingMode.TwoWay, null, OnSelectedIndexChanged);

        static void OnSelectedIndexChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var basePicker = ((talrarelPicker)bindable).basePicker;
            if (newValue != null && basePicker != null)
            {
                // Setting the inner index raises its SelectedIndexChanged, which runs the instance
                // handler below and writes the index back here. SetValue with an equal value does
                // not fire this callback again, so the round trip ends.
                basePicker.SelectedIndex = (int)newValue;
            }
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set
            {
                basePicker.SelectedIndex = value;
                SetValue(SelectedIndexProperty, value);
            }
        }

        /// <summary>
        /// Stores the selected text; the selection itself is found by looking that text up in
        /// Items.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create("SelectedItem", typeof(string), typeof(talrarelPicker), "", BindingMode.TwoWay, null, OnSelectedItemChanged);

        static void OnSelectedItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var basePicker = ((talrarelPicker)bindable).basePicker;
            if (newValue != null && basePicker != null)
            {
                // IndexOf gives -1 for text that is not in Items. For example, "Blue" with Items
                // {"Red","Green"} clears the selection. When the same text appears twice, the
                // first position wins.
                basePicker.SelectedIndex = basePicker.Items.IndexOf(newValue.ToString());
            }
        }

        public string SelectedItem
        {
            get => (string)GetValue(SelectedItemProperty);
            set
            {
                // Resolves the index before SetValue, so the inner picker's change event already
                // sees the new index.
                basePicker.SelectedIndex = basePicker.Items.IndexOf(value);
                SetValue(SelectedItemProperty, value);
            }
        }

        /// <summary>
        /// Returns the inner picker's own list rather than a copy, so changes made here show in the
        /// picker.
        /// </summary>
        public IList<string> Items => basePicker.Items;

        public bool ShowClearButton
        {
            get => showClearButton;
            set
            {
                showClearButton = value;
                // Rebuilds the input row so the clear icon is added or dropped immediately.
                Init();
            }
        }

        public bool ShowDropDownButton
        {
            get => showDropDnButton;
            set
            {
                showDropDnButton = value;
                // Same rebuild; when true, Init creates a fresh drop-down icon.
                Init();
            }
        }

        /// <summary>
        /// Two-way, with an empty list as default; the callback routes the new value through the
        /// ItemsSource setter.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable<string>), typeof(talrarelPicker), new List<string>(), BindingMode.TwoWay, null, OnItemsSourceChanged);

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((talrarelPicker)bindable).ItemsSource = (IEnumerable<string>)newValue;
        }

        public IEnumerable<string> ItemsSource
        {
            get => itemsSource;
            set
            {
                // A null source is stored but leaves the existing Items untouched; a non-null
                // source replaces all of them.
                itemsSource = value;
                if (itemsSource != null)
                {
                    // Items are copied only at assignment, so later changes to the source
                    // collection show only after ItemsSource is set again.
                    basePicker.Items.Clear();
                    foreach (var item in itemsSource)
                    {
                        basePicker.Items.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Backs the IsEnabled property that hides the base one; the default is true.
        /// </summary>
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create("IsEnabled", typeof(bool), typeof(talrarelPicker), true, BindingMode.TwoWay, null, OnIsEnabledChanged);

        static void OnIsEnabledChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Applies the enabled state to the inner picker and the drop-down icon, recolors them
            // from the theme, and attaches or detaches the caption tap.
            var control = (talrarelPicker)bindable;
            if (newValue != null && control != null && control.basePicker != null)
            {
                control.basePicker.IsEnabled = (bool)newValue;
                if (control.iconDropDown != null)
                    control.iconDropDown.IsEnabled = control.basePicker.IsEnabled;
                if (control.basePicker.IsEnabled)
                {
                    // Colors change only when the theme defines a color; otherwise the current
                    // colors stay.
                    if (!string.IsNullOrEmpty(Theme.talrarelStyle.Input.DefaultValues.TextColor))
                    {
                        // Writes the inner picker's TextColor directly, so TextColorProperty keeps
                        // its old value on this path, unlike in the CLR setter.
                        control.basePicker.TextColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.TextColor);
                        if (control.iconDropDown != null)
                            control.iconDropDown.IconColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.TextColor);
                    }
                    // The Contains check stops the recognizer from being added twice when enable
                    // is applied repeatedly.
                    if (control.tapGestureCaption != null && !control.CaptionLabelLayout.GestureRecognizers.Contains(control.tapGestureCaption))
                        control.CaptionLabelLayout.GestureRecognizers.Add(control.tapGestureCaption);
                }
                else
                {
                    if (!string.IsNullOrEmpty(Theme.talrarelStyle.Variables.Colors.DisabledText))
                    {
                        control.basePicker.TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText);
                        if (control.iconDropDown != null)
                            control.iconDropDown.IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText);
                    }
                    if (control.tapGestureCaption != null && control.CaptionLabelLayout.GestureRecognizers.Contains(control.tapGestureCaption))
                        control.CaptionLabelLayout.GestureRecognizers.Remove(control.tapGestureCaption);
                }
            }
        }

        /// <summary>
        /// Hides the base IsEnabled. The getter reads the inner picker, so it reflects the last
        /// value written by either path.
        /// </summary>
        public new bool IsEnabled
        {
            get => basePicker.IsEnabled;
            set
            {
                basePicker.IsEnabled = value;
                // If the value changed, SetValue also runs OnIsEnabledChanged, which does the same
                // work that the steps below then repeat.
                SetValue(IsEnabledProperty, value);
                if (iconDropDown != null)
                    iconDropDown.IsEnabled = value;
                if (value)
                {
                    if (!string.IsNullOrEmpty(Theme.talrarelStyle.Input.DefaultValues.TextColor))
                    {
                        // Goes through the TextColor property, so TextColorProperty also takes the
                        // theme color.
                        TextColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.TextColor);
                        if (iconDropDown != null)
                            iconDropDown.IconColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.TextColor);
                    }
                    if (tapGestureCaption != null && !CaptionLabelLayout.GestureRecognizers.Contains(tapGestureCaption))
                        CaptionLabelLayout.GestureRecognizers.Add(tapGestureCaption);
                }
                else
                {
                    if (!string.IsNullOrEmpty(Theme.talrarelStyle.Variables.Colors.DisabledText))
                    {
                        TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText);
                        if (iconDropDown != null)
                            iconDropDown.IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText);
                    }
                    if (tapGestureCaption != null && CaptionLabelLayout.GestureRecognizers.Contains(tapGestureCaption))
                        CaptionLabelLayout.GestureRecognizers.Remove(tapGestureCaption);
                }
            }
        }

        /// <summary>
        /// Default is 16. The constructor may set the inner picker's size from the theme without
        /// updating this property.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(talrarelPicker), Convert.ToDouble(16), BindingMode.TwoWay, null, OnFontSizeChanged);

        static void OnFontSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var basePicker = ((talrarelPicker)bindable).basePicker;
            if (newValue != null && basePicker != null)
            {
                basePicker.FontSize = (double)newValue;
            }
        }

        public new double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set
            {
                basePicker.FontSize = value;
                SetValue(FontSizeProperty, value);
            }
        }

        /// <summary>
        /// The default is taken from Entry's FontFamily default.
        /// </summary>
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create("FontFamily", typeof(string), typeof(talrarelPicker), Entry.FontFamilyProperty.DefaultValue, BindingMode.TwoWay, null, OnFontFamilyChanged);

        static void OnFontFamilyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var basePicker = ((talrarelPicker)bindable).basePicker;
            if (newValue != null && basePicker != null)
            {
                // The name passes through Util.GetFontFamily before it reaches the picker.
                basePicker.FontFamily = Util.GetFontFamily((string)newValue);
            }
        }

        public string FontFamily
        {
            // Reads the inner picker, so it returns the mapped name rather than the text that was
            // assigned.
            get => basePicker.FontFamily;
            set
            {
                var fontFamilyValue = Util.GetFontFamily(value);
                basePicker.FontFamily = fontFamilyValue;
                // The mapped value is what gets stored, so OnFontFamilyChanged passes it through
                // Util.GetFontFamily a second time.
                SetValue(FontFamilyProperty, fontFamilyValue);
            }
        }

        /// <summary>
        /// Plain pass-throughs to the inner picker; these are not bindable.
        /// </summary>
        public new TextAlignment HorizontalTextAlignment
        {
            get => basePicker.HorizontalTextAlignment;
            set => basePicker.HorizontalTextAlignment = value;
        }

        public new string Placeholder
        {
            get => basePicker.Placeholder;
            set => basePicker.Placeholder = value;
        }

        /// <summary>
        /// The getter reports only the inner picker's flag, not whether the box border is showing.
        /// </summary>
        public bool IsBorderLess
        {
            get => basePicker.IsBorderLess;
            set
            {
                // There are three outcomes. Borderless hides the box border. A Line border keeps
                // the picker's own border and hides the box. Any other type hides the picker's
                // border and shows the box border in its place.
                if (value)
                {
                    basePicker.IsBorderLess = true;
                    boxViewInputBorder.IsVisible = false;
                }
                else
                {
                    if (BorderType == BorderTypes.Line)
                    {
                        basePicker.IsBorderLess = false;
                        boxViewInputBorder.IsVisible = false;
                    }
                    else
                    {
                        basePicker.IsBorderLess = true;
                        boxViewInputBorder.IsVisible = true;
                    }
                }
            }
        }

        public BorderTypes BorderType
        {
            get => borderType;
            set
            {
                borderType = value;
                // The expression is true only when both the picker border and the box border are
                // hidden, so a borderless control stays borderless and any other state is rebuilt
                // for the new type. Example: going from Line to another type, the picker flag is
                // false, so IsBorderLess=false, which now shows the box border.
                IsBorderLess = basePicker.IsBorderLess && !boxViewInputBorder.IsVisible;
            }
        }

        public new string AccessibilityID
        {
            get => basePicker.AccessibilityID;
            set => basePicker.AccessibilityID = value;
        }
        #endregion

        public talrarelPicker()
        {
            // Title still holds its property default here, so the inner picker starts with an
            // empty title.
            basePicker = new talrarelBasePicker { Title = Title };
            // Binds the instance EventHandler overload; the static overload with three parameters
            // is the SelectedIndexProperty callback.
            basePicker.SelectedIndexChanged += OnSelectedIndexChanged;

            iconRemove = new talrarelIcon("FontAwesome_Pro_Regular.otf")
            {
                Icon = IconSet.fa_TimesCircle,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IconPadding = 0
            };
            iconRemove.IconClicked += OnClearClicked;

            tapGestureCaption = new TapGestureRecognizer();
            tapGestureCaption.Tapped += (sender, args) => {
                // Focusing the picker opens its selection list, so tapping the caption behaves
                // like tapping the field.
                basePicker.Focus();
            };
            // Added at construction so the caption can be tapped in the default enabled state.
            CaptionLabelLayout.GestureRecognizers.Add(tapGestureCaption);

            // Theme defaults apply only when theming is switched on, and each one only if its
            // theme entry is not blank.
            if (talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.TextColor))
                    basePicker.TextColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.TextColor);

                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.FontSize))
                    basePicker.FontSize = float.Parse(Theme.talrarelStyle.Input.DefaultValues.FontSize, System.Globalization.CultureInfo.InvariantCulture);

                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.BorderType))
                    BorderType = Util.GetEnum<BorderTypes>(Theme.talrarelStyle.Input.DefaultValues.BorderType);

                // Picker-specific theme entries take precedence over the general input defaults;
                // caption position below uses the same order.
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.Picker.HorizontalTextAlignment))
                    HorizontalTextAlignment = Util.GetEnum<TextAlignment>(Theme.talrarelStyle.Input.Picker.HorizontalTextAlignment);
                else if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.HorizontalTextAlignment))
                    HorizontalTextAlignment = Util.GetEnum<TextAlignment>(Theme.talrarelStyle.Input.DefaultValues.HorizontalTextAlignment);

                // Assigned unconditionally, which runs Init here and again at the end of the
                // constructor.
                ShowDropDownButton = Theme.talrarelStyle.Input.Picker.ShowDropDownButton;

                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.Picker.CaptionPosition))
                    CaptionPosition = Util.GetEnum<CaptionPositions>(Theme.talrarelStyle.Input.Picker.CaptionPosition);
                else if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.CaptionPosition))
                    CaptionPosition = Util.GetEnum<CaptionPositions>(Theme.talrarelStyle.Input.DefaultValues.CaptionPosition);

                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.Picker.CaptionColor))
                    labelCaption.TextColor = Util.GetColor(Theme.talrarelStyle.Input.Picker.CaptionColor);

                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.Picker.CaptionFontSize))
                    labelCaption.FontSize = double.Parse(Theme.talrarelStyle.Input.Picker.CaptionFontSize, System.Globalization.CultureInfo.InvariantCulture);

                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.FontFamily))
                    FontFamily = Util.GetFontFamily(Theme.talrarelStyle.Input.DefaultValues.FontFamily);
            }

            // Builds the layout even when theming is off, where this is the first call to Init.
            Init();
        }

        /// <summary>
        /// Rebuilds the input row from scratch: the inner picker filling the width, then the clear
        /// icon if enabled, then the drop-down icon if enabled. It can be called repeatedly because
        /// it clears the children first.
        /// </summary>
        void Init()
        {
            // The clear icon is 20% larger than the picker text; a font size of 16 gives 19.2. It
            // is recomputed on each rebuild, not when only FontSize changes.
            iconRemove.IconSize = basePicker.FontSize * 1.2;
            input.Orientation = StackOrientation.Horizontal;
            input.HorizontalOptions = LayoutOptions.FillAndExpand;
            input.Spacing = 0;
            input.Children.Clear();
            input.Children.Add(basePicker);
            input.Children[0].HorizontalOptions = LayoutOptions.FillAndExpand;

            if (showClearButton)
            {
                input.Children.Add(iconRemove);
                // Index 1 is the clear icon because the picker was just added at index 0.
                input.Children[1].HorizontalOptions = LayoutOptions.End;
            }

            if (ShowDropDownButton)
            {
                // Each rebuild creates a new icon with its own click handler; Children.Clear above
                // has already taken the previous icon out of the layout.
                iconDropDown = new talrarelIcon("FontAwesome_Pro_Regular.otf")
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Icon = IconSet.md_Keyboard_Arrow_Down
                };
                // Colored with the theme's caption color, not the enabled or disabled color that
                // IsEnabled applies.
                iconDropDown.IconColor = Theme.GetColor(Theme.talrarelStyle.Text.Caption.TextColor);
                iconDropDown.IconBackgroundColor = Color.Transparent;
                iconDropDown.IconPadding = 0;
                iconDropDown.BackgroundColor = Color.Transparent;
                // The size comes from the lookup list's search icon setting and is parsed with
                // invariant culture.
                iconDropDown.IconSize = double.Parse(Theme.talrarelStyle.LookupList.Control.SearchIconSize, System.Globalization.CultureInfo.InvariantCulture);
                iconDropDown.IconClicked += (sender, args) =>
                {
                    basePicker.Focus();
                };
                input.Children.Add(iconDropDown);
            }
        }

        /// <summary>
        /// Handles the inner picker's SelectedIndexChanged and is virtual, so subclasses can
        /// override it. It copies the index, clears validation errors, derives the item text and
        /// the input value, then notifies listeners.
        /// </summary>
        public virtual void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            // Writing SelectedIndex also writes the inner picker, which already holds this index,
            // so the write does not loop.
            SelectedIndex = basePicker.SelectedIndex;
            
            errorMessages.Clear();

            // Any index out of range, including -1 after a clear, gives an empty item. With Items
            // {"A","B"}, index 1 gives "B", while index -1 or 2 gives "".
            if (SelectedIndex < 0 || SelectedIndex > Items.Count - 1)
                SelectedItem = "";
            else
                SelectedItem = Items[SelectedIndex];

            // Stores the text as the inherited input value, so the value is an empty string after
            // a clear.
            inputValue = SelectedItem;
            // Passes on the inner picker's event args, with this control as the sender.
            SelectedIndexChanged?.Invoke(this, e);
        }

        private void OnClearClicked(object sender, EventArgs e)
        {
            // Goes through the inner picker so its change event runs OnSelectedIndexChanged, which
            // empties SelectedItem and the input value.
            basePicker.SelectedIndex = -1;
        }
    }
}
