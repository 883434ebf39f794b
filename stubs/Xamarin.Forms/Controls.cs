// Stand-in for Xamarin.Forms: controls (Label, Span, FormattedString, Button, Image, InputView, Entry, Editor, SearchBar, Picker, DatePicker, TimePicker, Switch, CheckBox, ActivityIndicator, BoxView, Keyboard).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    static class Bp
    {
        internal static BindableProperty Of<TOwner, T>(string name, object def = null, BindableProperty.BindingPropertyChangedDelegate changed = null,
            BindingMode mode = BindingMode.OneWay, BindableProperty.CoerceValueDelegate coerce = null, BindableProperty.CreateDefaultValueDelegate creator = null)
            => BindableProperty.Create(name, typeof(T), typeof(TOwner), def, mode, propertyChanged: changed, coerceValue: coerce, defaultValueCreator: creator);
        internal static void Remeasure(BindableObject b, object o, object n) => (b as VisualElement)?.InvalidateParentLayout();
    }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty = Bp.Of<Label, string>(nameof(Text), null, (b, o, n) => { if (n != null) ((Label)b).FormattedText = null; Bp.Remeasure(b, o, n); });
        public static readonly BindableProperty FormattedTextProperty = Bp.Of<Label, FormattedString>(nameof(FormattedText), null, (b, o, n) => { if (n != null) { ((FormattedString)n).Parent = (Label)b; ((Label)b).Text = null; } Bp.Remeasure(b, o, n); });
        public static readonly BindableProperty TextColorProperty = Bp.Of<Label, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty FontSizeProperty = Bp.Of<Label, double>(nameof(FontSize), -1d, Bp.Remeasure);
        public static readonly BindableProperty FontFamilyProperty = Bp.Of<Label, string>(nameof(FontFamily));
        public static readonly BindableProperty FontAttributesProperty = Bp.Of<Label, FontAttributes>(nameof(FontAttributes), FontAttributes.None);
        public static readonly BindableProperty FontProperty = Bp.Of<Label, Font>(nameof(Font), default(Font));
        public static readonly BindableProperty HorizontalTextAlignmentProperty = Bp.Of<Label, TextAlignment>(nameof(HorizontalTextAlignment), TextAlignment.Start);
        public static readonly BindableProperty VerticalTextAlignmentProperty = Bp.Of<Label, TextAlignment>(nameof(VerticalTextAlignment), TextAlignment.Start);
        public static readonly BindableProperty LineBreakModeProperty = Bp.Of<Label, LineBreakMode>(nameof(LineBreakMode), LineBreakMode.WordWrap);
        public static readonly BindableProperty PaddingProperty = Bp.Of<Label, Thickness>(nameof(Padding), default(Thickness), Bp.Remeasure);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public FormattedString FormattedText { get => (FormattedString)GetValue(FormattedTextProperty); set => SetValue(FormattedTextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

        internal override Size IntrinsicSize(double w) => TextSize(Text ?? FormattedText?.ToString(), FontSize, w, Padding.HorizontalThickness, Padding.VerticalThickness);
    }

    public class Span : Element
    {
        public static readonly BindableProperty TextProperty = Bp.Of<Span, string>(nameof(Text), "");
        public static readonly BindableProperty TextColorProperty = Bp.Of<Span, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty FontSizeProperty = Bp.Of<Span, double>(nameof(FontSize), -1d);
        public static readonly BindableProperty FontFamilyProperty = Bp.Of<Span, string>(nameof(FontFamily));
        public static readonly BindableProperty FontAttributesProperty = Bp.Of<Span, FontAttributes>(nameof(FontAttributes), FontAttributes.None);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
    }

    public class FormattedString : Element
    {
        public FormattedString()
        {
            _spans.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null) foreach (Span x in e.OldItems) RemoveLogicalChild(x);
                if (e.NewItems != null) foreach (Span x in e.NewItems) AddLogicalChild(x);
                OnPropertyChanged(nameof(Spans));
            };
        }
        public IList<Span> Spans => _spans;
        readonly ObservableCollection<Span> _spans = new ObservableCollection<Span>();
        public override string ToString() => string.Concat(_spans.Select(s => s.Text));
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = Bp.Of<Button, string>(nameof(Text), null, Bp.Remeasure);
        public static readonly BindableProperty TextColorProperty = Bp.Of<Button, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty FontSizeProperty = Bp.Of<Button, double>(nameof(FontSize), -1d, Bp.Remeasure);
        public static readonly BindableProperty FontFamilyProperty = Bp.Of<Button, string>(nameof(FontFamily));
        public static readonly BindableProperty FontAttributesProperty = Bp.Of<Button, FontAttributes>(nameof(FontAttributes), FontAttributes.None);
        public static readonly BindableProperty BorderColorProperty = Bp.Of<Button, Color>(nameof(BorderColor), Color.Default);
        public static readonly BindableProperty BorderWidthProperty = Bp.Of<Button, double>(nameof(BorderWidth), -1d);
        public static readonly BindableProperty CornerRadiusProperty = Bp.Of<Button, int>(nameof(CornerRadius), -1);
        public static readonly BindableProperty PaddingProperty = Bp.Of<Button, Thickness>(nameof(Padding), default(Thickness));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

        /// <summary>
        /// SendClicked raises only this event, since the stub has no Command. In Xamarin.Forms, a
        /// click also executes the button's Command.
        /// </summary>
        public event EventHandler Clicked;

        // The user taps the button (nothing happens while it is disabled).
        public void SendClicked() { if (IsEnabled) Clicked?.Invoke(this, EventArgs.Empty); }

        internal override Size IntrinsicSize(double w) => TextSize(Text, FontSize, w, 32 + Padding.HorizontalThickness, 24 + Padding.VerticalThickness);
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = Bp.Of<Image, ImageSource>(nameof(Source), null, Bp.Remeasure);
        public static readonly BindableProperty AspectProperty = Bp.Of<Image, Aspect>(nameof(Aspect), Aspect.AspectFit);
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue) { OldTextValue = oldTextValue; NewTextValue = newTextValue; }
        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    public class Keyboard
    {
        readonly string _name;
        Keyboard(string name) { _name = name; }
        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Email { get; } = new Keyboard("Email");
        public static Keyboard Telephone { get; } = new Keyboard("Telephone");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");
        public override string ToString() => _name;
    }

    public class InputView : View
    {
        public static readonly BindableProperty TextProperty = Bp.Of<InputView, string>(nameof(Text), null,
            (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)), BindingMode.TwoWay);
        public static readonly BindableProperty KeyboardProperty = Bp.Of<InputView, Keyboard>(nameof(Keyboard), Keyboard.Default, null, BindingMode.OneWay, (b, v) => v ?? Keyboard.Default);
        public static readonly BindableProperty PlaceholderProperty = Bp.Of<InputView, string>(nameof(Placeholder));
        public static readonly BindableProperty PlaceholderColorProperty = Bp.Of<InputView, Color>(nameof(PlaceholderColor), Color.Default);
        public static readonly BindableProperty TextColorProperty = Bp.Of<InputView, Color>(nameof(TextColor), Color.Default);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Color PlaceholderColor { get => (Color)GetValue(PlaceholderColorProperty); set => SetValue(PlaceholderColorProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        internal virtual double TextFontSize => 14;
        internal override Size IntrinsicSize(double w) { var s = TextSize(string.IsNullOrEmpty(Text) ? Placeholder ?? " " : Text, TextFontSize, w, 16, 26); return new Size(Math.Max(s.Width, 100), s.Height); }
    }

    public class Entry : InputView
    {
        public static readonly BindableProperty IsPasswordProperty = Bp.Of<Entry, bool>(nameof(IsPassword), false);
        public static readonly BindableProperty FontSizeProperty = Bp.Of<Entry, double>(nameof(FontSize), -1d);
        public static readonly BindableProperty FontFamilyProperty = Bp.Of<Entry, string>(nameof(FontFamily));
        public static readonly BindableProperty FontAttributesProperty = Bp.Of<Entry, FontAttributes>(nameof(FontAttributes), FontAttributes.None);
        public static readonly BindableProperty HorizontalTextAlignmentProperty = Bp.Of<Entry, TextAlignment>(nameof(HorizontalTextAlignment), TextAlignment.Start);

        public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }

        /// <summary>
        /// SendCompleted raises only this event. Xamarin.Forms also executes Entry.ReturnCommand,
        /// which this stub lacks.
        /// </summary>
        public event EventHandler Completed;

        // The user presses the keyboard's return key.
        public void SendCompleted() { if (IsEnabled) Completed?.Invoke(this, EventArgs.Empty); }

        internal override double TextFontSize => FontSize;
    }

    public class Editor : InputView
    {
        public static readonly BindableProperty FontSizeProperty = Bp.Of<Editor, double>(nameof(FontSize), -1d);
        public static readonly BindableProperty FontFamilyProperty = Bp.Of<Editor, string>(nameof(FontFamily));
        public static readonly BindableProperty FontAttributesProperty = Bp.Of<Editor, FontAttributes>(nameof(FontAttributes), FontAttributes.None);
        public static readonly BindableProperty AutoSizeProperty = Bp.Of<Editor, EditorAutoSizeOption>(nameof(AutoSize), EditorAutoSizeOption.Disabled);

        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public EditorAutoSizeOption AutoSize { get => (EditorAutoSizeOption)GetValue(AutoSizeProperty); set => SetValue(AutoSizeProperty, value); }

        public event EventHandler Completed;
        public void SendCompleted() { if (IsEnabled) Completed?.Invoke(this, EventArgs.Empty); }
        internal override double TextFontSize => FontSize;
    }

    public class SearchBar : InputView
    {
        public static readonly BindableProperty FontSizeProperty = Bp.Of<SearchBar, double>(nameof(FontSize), -1d);
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        /// <summary>
        /// OnSearchButtonPressed raises only this event. Xamarin.Forms also executes SearchCommand,
        /// which this stub lacks.
        /// </summary>
        public event EventHandler SearchButtonPressed;
        // The user presses the search key.
        public void OnSearchButtonPressed() { if (IsEnabled) SearchButtonPressed?.Invoke(this, EventArgs.Empty); }
        internal override double TextFontSize => FontSize;
    }

    public class Picker : View
    {
        readonly ObservableCollection<string> _items = new ObservableCollection<string>();
        public Picker() { _items.CollectionChanged += (s, e) => { if (ItemsSource == null) ClampIndex(); }; }

        public static readonly BindableProperty TitleProperty = Bp.Of<Picker, string>(nameof(Title));
        public static readonly BindableProperty TextColorProperty = Bp.Of<Picker, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty FontSizeProperty = Bp.Of<Picker, double>(nameof(FontSize), -1d);
        public static readonly BindableProperty FontFamilyProperty = Bp.Of<Picker, string>(nameof(FontFamily));
        public static readonly BindableProperty ItemsSourceProperty = Bp.Of<Picker, IList>(nameof(ItemsSource), null, (b, o, n) => ((Picker)b).OnItemsSourceChanged((IList)o, (IList)n));
        public static readonly BindableProperty SelectedIndexProperty = Bp.Of<Picker, int>(nameof(SelectedIndex), -1, (b, o, n) => ((Picker)b).OnSelectedIndexChanged(), BindingMode.TwoWay,
            (b, v) => { var p = (Picker)b; int c = p.Count; return c == 0 ? -1 : Math.Min(Math.Max((int)v, -1), c - 1); });
        public static readonly BindableProperty SelectedItemProperty = Bp.Of<Picker, object>(nameof(SelectedItem), null, (b, o, n) => ((Picker)b).OnSelectedItemChanged(n), BindingMode.TwoWay);

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        /// <summary>
        /// Items stays writable here while ItemsSource is set. Edits then change only the shown
        /// strings, until the source next raises a change. Xamarin.Forms locks Items in that case
        /// and throws when it is modified.
        /// </summary>
        public IList<string> Items => _items;

        public event EventHandler SelectedIndexChanged;

        int Count => ItemsSource?.Count ?? _items.Count;

        void OnItemsSourceChanged(IList o, IList n)
        {
            if (o is INotifyCollectionChanged oc) oc.CollectionChanged -= OnSourceCollectionChanged;
            if (n is INotifyCollectionChanged nc) nc.CollectionChanged += OnSourceCollectionChanged;
            _items.Clear();
            if (n != null) foreach (var x in n) _items.Add(x?.ToString());
            ClampIndex();
        }
        void OnSourceCollectionChanged(object s, NotifyCollectionChangedEventArgs e) => OnItemsSourceChanged(null, ItemsSource);
        void ClampIndex()
        {
            int c = Count, i = SelectedIndex, clamped = c == 0 ? -1 : Math.Min(i, c - 1);
            if (clamped != i) SelectedIndex = clamped; else UpdateSelectedItem();
        }

        void OnSelectedIndexChanged() { UpdateSelectedItem(); SelectedIndexChanged?.Invoke(this, EventArgs.Empty); }

        void UpdateSelectedItem()
        {
            int i = SelectedIndex;
            object item = i < 0 ? null : ItemsSource != null ? ItemsSource[i] : _items[i];
            if (!Equals(SelectedItem, item)) SetValue(SelectedItemProperty, item);
        }
        void OnSelectedItemChanged(object item)
        {
            int i = ItemsSource != null ? ItemsSource.IndexOf(item) : item == null ? -1 : _items.IndexOf(item.ToString());
            if (i != SelectedIndex) SelectedIndex = i;
        }
        internal override Size IntrinsicSize(double w) => TextSize(SelectedIndex >= 0 ? _items[SelectedIndex] : Title ?? " ", FontSize, w, 16, 26);
    }

    public class DatePicker : View
    {
        public static readonly BindableProperty FormatProperty = Bp.Of<DatePicker, string>(nameof(Format), "d");
        public static readonly BindableProperty DateProperty = Bp.Of<DatePicker, DateTime>(nameof(Date), null, null, BindingMode.TwoWay,
            (b, v) => { var p = (DatePicker)b; var d = ((DateTime)v).Date; return d > p.MaximumDate ? p.MaximumDate : d < p.MinimumDate ? p.MinimumDate : d; },
            b => DateTime.Today);
        /// <summary>
        /// Here, raising MinimumDate above Date (or lowering MaximumDate below it) leaves Date
        /// unchanged, and nothing stops the minimum from passing the maximum. Xamarin.Forms moves
        /// Date into the new range and rejects such limits.
        /// </summary>
        public static readonly BindableProperty MinimumDateProperty = Bp.Of<DatePicker, DateTime>(nameof(MinimumDate), new DateTime(1900, 1, 1));
        public static readonly BindableProperty MaximumDateProperty = Bp.Of<DatePicker, DateTime>(nameof(MaximumDate), new DateTime(2100, 12, 31));
        public static readonly BindableProperty TextColorProperty = Bp.Of<DatePicker, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty FontSizeProperty = Bp.Of<DatePicker, double>(nameof(FontSize), -1d);
        public static readonly BindableProperty FontFamilyProperty = Bp.Of<DatePicker, string>(nameof(FontFamily));
        public string Format { get => (string)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }
        public DateTime Date { get => (DateTime)GetValue(DateProperty); set => SetValue(DateProperty, value); }
        public DateTime MinimumDate { get => (DateTime)GetValue(MinimumDateProperty); set => SetValue(MinimumDateProperty, value); }
        public DateTime MaximumDate { get => (DateTime)GetValue(MaximumDateProperty); set => SetValue(MaximumDateProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        internal override Size IntrinsicSize(double w) => TextSize(Date.ToString(Format), FontSize, w, 16, 26);
    }

    public class TimePicker : View
    {
        public static readonly BindableProperty FormatProperty = Bp.Of<TimePicker, string>(nameof(Format), "t");
        public static readonly BindableProperty TimeProperty = Bp.Of<TimePicker, TimeSpan>(nameof(Time), TimeSpan.Zero, null, BindingMode.TwoWay,
            (b, v) => (TimeSpan)v < TimeSpan.Zero || ((TimeSpan)v).TotalHours >= 24 ? throw new ArgumentException("Time must be within a day") : v);
        public static readonly BindableProperty TextColorProperty = Bp.Of<TimePicker, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty FontSizeProperty = Bp.Of<TimePicker, double>(nameof(FontSize), -1d);
        public static readonly BindableProperty FontFamilyProperty = Bp.Of<TimePicker, string>(nameof(FontFamily));
        public string Format { get => (string)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }
        public TimeSpan Time { get => (TimeSpan)GetValue(TimeProperty); set => SetValue(TimeProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        internal override Size IntrinsicSize(double w) => TextSize(DateTime.Today.Add(Time).ToString(Format), FontSize, w, 16, 26);
    }

    public class ToggledEventArgs : EventArgs
    {
        public ToggledEventArgs(bool value) { Value = value; }
        public bool Value { get; }
    }

    public class Switch : View
    {
        public static readonly BindableProperty IsToggledProperty = Bp.Of<Switch, bool>(nameof(IsToggled), false,
            (b, o, n) => ((Switch)b).Toggled?.Invoke(b, new ToggledEventArgs((bool)n)), BindingMode.TwoWay);
        public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }
        public event EventHandler<ToggledEventArgs> Toggled;
    }

    public class CheckBox : View
    {
        /// <summary>
        /// Changing IsChecked raises no event in this stub, whereas the Xamarin.Forms CheckBox
        /// raises CheckedChanged.
        /// </summary>
        public static readonly BindableProperty IsCheckedProperty = Bp.Of<CheckBox, bool>(nameof(IsChecked), false, null, BindingMode.TwoWay);
        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = Bp.Of<ActivityIndicator, bool>(nameof(IsRunning), false);
        public static readonly BindableProperty ColorProperty = Bp.Of<ActivityIndicator, Color>(nameof(Color), Color.Default);
        public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class BoxView : View
    {
        public static readonly BindableProperty ColorProperty = Bp.Of<BoxView, Color>(nameof(Color), Color.Default);
        public static readonly BindableProperty CornerRadiusProperty = Bp.Of<BoxView, CornerRadius>(nameof(CornerRadius), default(CornerRadius));
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }
}
