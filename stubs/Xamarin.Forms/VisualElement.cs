// Stand-in for Xamarin.Forms: VisualElement and View (visual properties, bounds set by layout, measure, focus, gesture recognizers).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Xamarin.Forms
{
    public interface IAnimatable { }

    [Flags] public enum MeasureFlags { None = 0, IncludeMargins = 1 }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(bool isFocused) { IsFocused = isFocused; }
        public bool IsFocused { get; }
    }

    public class VisualElement : NavigableElement, IAnimatable
    {
        static VisualElement s_focused;
        static BindableProperty P<T>(string name, object def = null, BindableProperty.BindingPropertyChangedDelegate changed = null, BindingMode mode = BindingMode.OneWay)
            => BindableProperty.Create(name, typeof(T), typeof(VisualElement), def, mode, propertyChanged: changed);

        public static readonly BindableProperty IsVisibleProperty = P<bool>(nameof(IsVisible), true, (b, o, n) => ((VisualElement)b).InvalidateParentLayout());
        public static readonly BindableProperty IsEnabledProperty = P<bool>(nameof(IsEnabled), true);
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d, coerceValue: (b, v) => Math.Min(1, Math.Max(0, (double)v)));
        public static readonly BindableProperty BackgroundColorProperty = P<Color>(nameof(BackgroundColor), Color.Default);
        public static readonly BindableProperty WidthRequestProperty = P<double>(nameof(WidthRequest), -1d, (b, o, n) => ((VisualElement)b).InvalidateParentLayout());
        public static readonly BindableProperty HeightRequestProperty = P<double>(nameof(HeightRequest), -1d, (b, o, n) => ((VisualElement)b).InvalidateParentLayout());
        public static readonly BindableProperty MinimumWidthRequestProperty = P<double>(nameof(MinimumWidthRequest), -1d);
        public static readonly BindableProperty MinimumHeightRequestProperty = P<double>(nameof(MinimumHeightRequest), -1d);
        public static readonly BindableProperty InputTransparentProperty = P<bool>(nameof(InputTransparent), false);
        public static readonly BindableProperty TranslationXProperty = P<double>(nameof(TranslationX), 0d);
        public static readonly BindableProperty TranslationYProperty = P<double>(nameof(TranslationY), 0d);
        public static readonly BindableProperty ScaleProperty = P<double>(nameof(Scale), 1d);
        public static readonly BindableProperty RotationProperty = P<double>(nameof(Rotation), 0d);
        public static readonly BindableProperty AnchorXProperty = P<double>(nameof(AnchorX), .5d);
        public static readonly BindableProperty AnchorYProperty = P<double>(nameof(AnchorY), .5d);
        static readonly BindablePropertyKey IsFocusedPropertyKey = BindableProperty.CreateReadOnly(nameof(IsFocused), typeof(bool), typeof(VisualElement), false,
            propertyChanged: (b, o, n) => ((VisualElement)b).OnIsFocusedChanged((bool)n));
        public static readonly BindableProperty IsFocusedProperty = IsFocusedPropertyKey.BindableProperty;

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double MinimumWidthRequest { get => (double)GetValue(MinimumWidthRequestProperty); set => SetValue(MinimumWidthRequestProperty, value); }
        public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }
        public double TranslationY { get => (double)GetValue(TranslationYProperty); set => SetValue(TranslationYProperty, value); }
        public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }
        public double Rotation { get => (double)GetValue(RotationProperty); set => SetValue(RotationProperty, value); }
        public double AnchorX { get => (double)GetValue(AnchorXProperty); set => SetValue(AnchorXProperty, value); }
        public double AnchorY { get => (double)GetValue(AnchorYProperty); set => SetValue(AnchorYProperty, value); }
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);

        public double X { get; private set; }
        public double Y { get; private set; }
        public double Width { get; private set; } = -1;
        public double Height { get; private set; } = -1;

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;
        public event EventHandler SizeChanged;

        /// <summary>
        /// In Xamarin.Forms, Focus asks the platform renderer through a focus-change request and
        /// returns its answer. This stub instead sets IsFocused itself. It returns false for a
        /// disabled or hidden element, and it first unfocuses the element recorded in s_focused, so
        /// only one element at a time is focused through it.
        /// </summary>
        public bool Focus()
        {
            if (!IsEnabled || !IsVisible) return false;
            if (IsFocused) return true;
            if (s_focused != null && s_focused != this) s_focused.Unfocus();
            SetValue(IsFocusedPropertyKey, true);
            return true;
        }

        public void Unfocus() { if (IsFocused) SetValue(IsFocusedPropertyKey, false); }

        void OnIsFocusedChanged(bool focused)
        {
            if (focused) { s_focused = this; Focused?.Invoke(this, new FocusEventArgs(true)); }
            else { if (s_focused == this) s_focused = null; Unfocused?.Invoke(this, new FocusEventArgs(false)); }
        }

        public void Layout(Rectangle bounds)
        {
            bool sizeChanged = bounds.Width != Width || bounds.Height != Height;
            if (bounds.X != X) { X = bounds.X; OnPropertyChanged(nameof(X)); }
            if (bounds.Y != Y) { Y = bounds.Y; OnPropertyChanged(nameof(Y)); }
            if (sizeChanged)
            {
                Width = bounds.Width; OnPropertyChanged(nameof(Width));
                Height = bounds.Height; OnPropertyChanged(nameof(Height));
                SizeAllocated(Width, Height);
            }
            else LayoutContent();
        }

        void SizeAllocated(double width, double height)
        {
            OnSizeAllocated(width, height);
            SizeChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnSizeAllocated(double width, double height) => LayoutContent();

        internal virtual void LayoutContent() { }

        public SizeRequest Measure(double widthConstraint, double heightConstraint, MeasureFlags flags = MeasureFlags.None)
        {
            var margin = this is View v && (flags & MeasureFlags.IncludeMargins) != 0 ? v.Margin : default;
            if (!IsVisible) return new SizeRequest(default(Size));
            var r = OnMeasure(widthConstraint - margin.HorizontalThickness, heightConstraint - margin.VerticalThickness).Request;
            double w = WidthRequest >= 0 ? WidthRequest : r.Width, h = HeightRequest >= 0 ? HeightRequest : r.Height;
            if (MinimumWidthRequest >= 0) w = Math.Max(w, MinimumWidthRequest);
            if (MinimumHeightRequest >= 0) h = Math.Max(h, MinimumHeightRequest);
            return new SizeRequest(new Size(w + margin.HorizontalThickness, h + margin.VerticalThickness));
        }

        /// <summary>
        /// Xamarin.Forms asks the platform for the native size here. This stub returns
        /// IntrinsicSize instead, a fixed 40 by 40 unless a subclass overrides it.
        /// </summary>
        protected virtual SizeRequest OnMeasure(double widthConstraint, double heightConstraint) => new SizeRequest(IntrinsicSize(widthConstraint));

        // What a native control would ask for; nothing is drawn here, so text controls estimate from their text.
        internal virtual Size IntrinsicSize(double widthConstraint) => new Size(40, 40);

        /// <summary>
        /// Uses fixed ratios instead of real font metrics. For example, fontSize 10 gives a line
        /// height of 14 and a character width of 5.5, so "abcd" under a width constraint of 11
        /// wraps to 2 rows and yields Size(11, 28). A zero or negative font size falls back to 14,
        /// and an infinite or non-positive constraint keeps each line on one row.
        /// </summary>
        internal static Size TextSize(string text, double fontSize, double widthConstraint, double padW = 0, double padH = 0)
        {
            if (fontSize <= 0) fontSize = 14;
            double lineH = Math.Ceiling(fontSize * 1.33), charW = fontSize * 0.55;
            var lines = (text ?? "").Split('\n');
            double maxW = 0; int n = 0;
            double avail = double.IsInfinity(widthConstraint) || widthConstraint <= 0 ? double.PositiveInfinity : Math.Max(charW, widthConstraint - padW);
            foreach (var l in lines)
            {
                double w = l.Length * charW;
                int rows = double.IsInfinity(avail) ? 1 : Math.Max(1, (int)Math.Ceiling(w / avail));
                n += rows; maxW = Math.Max(maxW, Math.Min(w, avail));
            }
            return new Size(Math.Ceiling(maxW) + padW, n * lineH + padH);
        }

        bool _layoutPending;
        // Re-lays out the laid-out root (page) of this element: at once off the UI thread, else once per UI turn.
        internal void InvalidateParentLayout()
        {
            VisualElement root = this;
            foreach (var a in Ancestors()) if (a is VisualElement v) root = v;
            // Nothing happens until the root has been laid out once (its Width is still -1) or
            // while a pass is already queued, so several changes in one UI turn cause a single
            // re-layout.
            if (root.Width < 0 || root._layoutPending) return;
            root._layoutPending = true;
            Action run = () => { root._layoutPending = false; root.LayoutContent(); };
            if (Internals.MainLoop.IsMainThread) Internals.MainLoop.Post(run); else run();
        }
    }

    public class View : VisualElement
    {
        ObservableCollection<IGestureRecognizer> _gestures;

        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill,
            propertyChanged: (b, o, n) => ((View)b).InvalidateParentLayout());
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill,
            propertyChanged: (b, o, n) => ((View)b).InvalidateParentLayout());
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness),
            propertyChanged: (b, o, n) => ((View)b).InvalidateParentLayout());

        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }

        public IList<IGestureRecognizer> GestureRecognizers
        {
            get
            {
                if (_gestures == null)
                {
                    _gestures = new ObservableCollection<IGestureRecognizer>();
                    _gestures.CollectionChanged += (s, e) =>
                    {
                        if (e.OldItems != null) foreach (var g in e.OldItems) if (g is Element el && el.Parent == this) el.Parent = null;
                        if (e.NewItems != null) foreach (var g in e.NewItems) if (g is Element el) el.Parent = this;
                    };
                }
                return _gestures;
            }
        }

        protected override void OnBindingContextChanged()
        {
            if (_gestures != null) foreach (var g in _gestures) if (g is BindableObject b) SetInheritedBindingContext(b, BindingContext);
            base.OnBindingContextChanged();
        }
    }

}
