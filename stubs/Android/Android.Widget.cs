// Stand-in for Mono.Android: Android.Widget (TextView/EditText/Button keeping text, hint, size, typeface and gravity;
// LinearLayout and FrameLayout; ProgressBar; DatePicker; Toast → Android.App.DeviceHost.Toasts).
using System;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation { Vertical = 1 }

    public enum ToastLength { Short = 0, Long = 1 }

    /// <summary>Shows text: its content (plain or with spans), hint, size, typeface, gravity and input type.</summary>
    public class TextView : View
    {
        string text = "";
        Java.Lang.ICharSequence formatted;
        float textSizePx = -1;

        public TextView(Context context) : base(context) { }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public string Text { get => text; set => SetText(value ?? "", null); }
        public Java.Lang.ICharSequence TextFormatted
        {
            get => formatted ?? new Java.Lang.String(text);
            set => SetText(value?.ToString() ?? "", value);
        }
        void SetText(string value, Java.Lang.ICharSequence spanned)
        {
            var old = text;
            text = value;
            formatted = spanned;
            if (old != value) TextChanged?.Invoke(this, new TextChangedEventArgs());
        }

        public string Hint { get; set; }
        public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;
        public InputTypes InputType { get; set; } = InputTypes.Null;
        public IKeyListener KeyListener { get; set; }
        public Typeface Typeface { get; set; }

        /// <summary>The text size in px; setting it takes sp, as on Android.</summary>
        public float TextSize
        {
            get => textSizePx < 0 ? TypedValue.ApplyDimension(ComplexUnitType.Sp, 14f, Resources.DisplayMetrics) : textSizePx;
            set => SetTextSize(ComplexUnitType.Sp, value);
        }
        public void SetTextSize(ComplexUnitType unit, float size) => textSizePx = TypedValue.ApplyDimension(unit, size, Resources.DisplayMetrics);
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = Typeface.Create(tf, style);
        /// <summary>
        /// These three setters have empty bodies, so the view keeps no text colour, hint colour or
        /// minimum height, whereas Android's TextView applies each of them.
        /// </summary>
        public void SetTextColor(Color color) { }
        public void SetHintTextColor(Color color) { }
        public void SetMinHeight(int minHeight) { }
    }

    /// <summary>An editable text field: typing needs a key listener; a touch focuses it.</summary>
    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            KeyListener = new TextKeyListener();
            InputType = InputTypes.ClassText;
            Background = new Android.Graphics.Drawables.StateListDrawable();
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (Enabled && e.ActionMasked == MotionEventActions.Up) RequestFocus();
            base.OnTouchEvent(e);
            return true;
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { Clickable = true; Background = new Android.Graphics.Drawables.StateListDrawable(); }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    /// <summary>A group that stacks its children in one direction.</summary>
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        public Orientation Orientation { get; set; }
        /// <summary>
        /// Both gravity setters do nothing here, while Android's LinearLayout uses the gravity to
        /// place its children.
        /// </summary>
        public void SetGravity(GravityFlags gravity) { }
        public void SetVerticalGravity(GravityFlags verticalGravity) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public bool Indeterminate { get; set; }
    }

    /// <summary>The date chosen in a date picker (month 0-based, as on Android), kept between MinDate and MaxDate (epoch ms).</summary>
    public class DatePicker : FrameLayout
    {
        DateTime date = DateTime.Today;
        public DatePicker(Context context) : base(context) { }

        public DateTime DateTime => date;
        public long MinDate { get; set; } = new DateTimeOffset(new DateTime(1900, 1, 1)).ToUnixTimeMilliseconds();
        public long MaxDate { get; set; } = new DateTimeOffset(new DateTime(2100, 12, 31)).ToUnixTimeMilliseconds();

        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            var chosen = new DateTime(year, month + 1, dayOfMonth);
            var min = DateTimeOffset.FromUnixTimeMilliseconds(MinDate).LocalDateTime.Date;
            var max = DateTimeOffset.FromUnixTimeMilliseconds(MaxDate).LocalDateTime.Date;
            date = chosen < min ? min : chosen > max ? max : chosen;
        }
    }

    /// <summary>A short message; shown ones are listed in Android.App.DeviceHost.Toasts.</summary>
    public class Toast : Java.Lang.Object
    {
        string text;
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };
        /// <summary>
        /// Show only records the text in DeviceHost.Toasts and Cancel does nothing, whereas an
        /// Android toast is displayed on screen and Cancel hides it.
        /// </summary>
        public void Show() => Android.App.DeviceHost.Toasts.Add(text);
        public void Cancel() { }
    }
}
