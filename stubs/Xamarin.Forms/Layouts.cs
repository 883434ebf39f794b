// Stand-in for Xamarin.Forms: layouts as containers (Layout, Layout<T>, StackLayout, ContentView, ContentPresenter, Frame, ScrollView) with a simple layout pass.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    // Children list of a layout: adding sets Parent and raises ChildAdded/DescendantAdded on the owner.
    public class ElementCollection<T> : ObservableCollection<T> where T : Element
    {
        readonly Element _owner;
        internal ElementCollection(Element owner) { _owner = owner; }
        protected override void InsertItem(int index, T item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            int at = IndexOf(item);
            if (at >= 0) { base.RemoveItem(at); _owner.RemoveLogicalChild(item); if (at < index) index--; }
            else if (item.Parent != _owner) (item.Parent as Layout)?.RemoveChild(item);
            base.InsertItem(index, item); _owner.AddLogicalChild(item); (_owner as VisualElement)?.InvalidateParentLayout();
        }
        protected override void RemoveItem(int index)
        {
            var item = this[index]; base.RemoveItem(index); _owner.RemoveLogicalChild(item); (_owner as VisualElement)?.InvalidateParentLayout();
        }
        protected override void SetItem(int index, T item)
        {
            var old = this[index]; base.SetItem(index, item); _owner.RemoveLogicalChild(old); _owner.AddLogicalChild(item); (_owner as VisualElement)?.InvalidateParentLayout();
        }
        protected override void ClearItems()
        {
            var old = this.ToList(); base.ClearItems(); foreach (var o in old) _owner.RemoveLogicalChild(o); (_owner as VisualElement)?.InvalidateParentLayout();
        }
    }

    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness),
            propertyChanged: (b, o, n) => ((Layout)b).InvalidateParentLayout(), defaultValueCreator: b => ((Layout)b).DefaultPadding);
        internal virtual Thickness DefaultPadding => default;
        public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Create(nameof(IsClippedToBounds), typeof(bool), typeof(Layout), false);

        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsClippedToBounds { get => (bool)GetValue(IsClippedToBoundsProperty); set => SetValue(IsClippedToBoundsProperty, value); }

        internal virtual void RemoveChild(Element child) => RemoveLogicalChild(child);

        internal override void LayoutContent()
        {
            var p = Padding;
            LayoutChildren(p.Left, p.Top, Math.Max(0, Width - p.HorizontalThickness), Math.Max(0, Height - p.VerticalThickness));
        }

        protected abstract void LayoutChildren(double x, double y, double width, double height);

        internal IEnumerable<View> VisibleViews => LogicalChildren.OfType<View>().Where(v => v.IsVisible);

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var p = Padding;
            var s = MeasureChildren(widthConstraint - p.HorizontalThickness, heightConstraint - p.VerticalThickness);
            return new SizeRequest(new Size(s.Width + p.HorizontalThickness, s.Height + p.VerticalThickness));
        }

        internal virtual Size MeasureChildren(double w, double h)
        {
            double mw = 0, mh = 0;
            foreach (var v in VisibleViews) { var r = v.Measure(w, h, MeasureFlags.IncludeMargins).Request; mw = Math.Max(mw, r.Width); mh = Math.Max(mh, r.Height); }
            return new Size(mw, mh);
        }

        public static void LayoutChildIntoBoundingRegion(VisualElement child, Rectangle region)
        {
            if (child is View view)
            {
                var m = view.Margin;
                region = new Rectangle(region.X + m.Left, region.Y + m.Top, Math.Max(0, region.Width - m.HorizontalThickness), Math.Max(0, region.Height - m.VerticalThickness));
                var req = child.Measure(region.Width, region.Height).Request;
                double w = Math.Min(req.Width, region.Width), h = Math.Min(req.Height, region.Height);
                double x = Align(view.HorizontalOptions.Alignment, region.X, region.Width, ref w);
                double y = Align(view.VerticalOptions.Alignment, region.Y, region.Height, ref h);
                child.Layout(new Rectangle(x, y, w, h));
            }
            else child.Layout(region);
        }

        static double Align(LayoutAlignment a, double start, double avail, ref double size)
        {
            switch (a)
            {
                case LayoutAlignment.Fill: size = avail; return start;
                case LayoutAlignment.Center: return start + (avail - size) / 2;
                case LayoutAlignment.End: return start + avail - size;
                default: return start;
            }
        }
    }

    public abstract class Layout<T> : Layout where T : View
    {
        ElementCollection<T> _children;
        public IList<T> Children => _children ??= CreateChildren();
        internal virtual ElementCollection<T> CreateChildren() => new ElementCollection<T>(this);
        internal override void RemoveChild(Element child) { if (child is T t) Children.Remove(t); else base.RemoveChild(child); }
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            foreach (var v in VisibleViews) LayoutChildIntoBoundingRegion(v, new Rectangle(x, y, width, height));
        }
    }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical,
            propertyChanged: (b, o, n) => ((StackLayout)b).InvalidateParentLayout());
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6d,
            propertyChanged: (b, o, n) => ((StackLayout)b).InvalidateParentLayout());
        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }

        bool Vertical => Orientation == StackOrientation.Vertical;

        internal override Size MeasureChildren(double w, double h)
        {
            double main = 0, cross = 0; int n = 0;
            foreach (var v in VisibleViews)
            {
                var r = v.Measure(Vertical ? w : double.PositiveInfinity, Vertical ? double.PositiveInfinity : h, MeasureFlags.IncludeMargins).Request;
                main += Vertical ? r.Height : r.Width; cross = Math.Max(cross, Vertical ? r.Width : r.Height); n++;
            }
            main += Math.Max(0, n - 1) * Spacing;
            return Vertical ? new Size(cross, main) : new Size(main, cross);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            var views = VisibleViews.ToList();
            var sizes = views.Select(v => v.Measure(Vertical ? width : double.PositiveInfinity, Vertical ? double.PositiveInfinity : height, MeasureFlags.IncludeMargins).Request).ToList();
            double total = sizes.Sum(s => Vertical ? s.Height : s.Width) + Math.Max(0, views.Count - 1) * Spacing;
            double avail = Vertical ? height : width;
            int expanders = views.Count(v => (Vertical ? v.VerticalOptions : v.HorizontalOptions).Expands);
            // Space is only added here, never taken away: when the requests exceed the available
            // length, children keep their full requested size and run past the end. Xamarin.Forms
            // StackLayout instead compresses children toward their minimum sizes.
            double extra = expanders > 0 && avail > total ? (avail - total) / expanders : 0;
            double pos = Vertical ? y : x;
            for (int i = 0; i < views.Count; i++)
            {
                var v = views[i];
                double len = (Vertical ? sizes[i].Height : sizes[i].Width) + ((Vertical ? v.VerticalOptions : v.HorizontalOptions).Expands ? extra : 0);
                LayoutChildIntoBoundingRegion(v, Vertical ? new Rectangle(x, pos, width, len) : new Rectangle(pos, y, len, height));
                pos += len + Spacing;
            }
        }
    }

    public class ContentView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null,
            propertyChanged: (b, o, n) => { var cv = (ContentView)b; cv.RemoveLogicalChild((Element)o); cv.AddLogicalChild((Element)n); cv.InvalidateParentLayout(); });
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        internal override void RemoveChild(Element child) { if (child == Content) Content = null; }
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            foreach (var v in VisibleViews) LayoutChildIntoBoundingRegion(v, new Rectangle(x, y, width, height));
        }
    }

    public class ContentPresenter : Layout
    {
        /// <summary>
        /// In this stub, Content starts as null with no binding. A Xamarin.Forms ContentPresenter
        /// binds its Content to the Content of its templated parent by default.
        /// </summary>
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPresenter), null,
            propertyChanged: (b, o, n) => { var cp = (ContentPresenter)b; cp.RemoveLogicalChild((Element)o); cp.AddLogicalChild((Element)n); cp.InvalidateParentLayout(); });
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        internal override void RemoveChild(Element child) { if (child == Content) Content = null; }
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            foreach (var v in VisibleViews) LayoutChildIntoBoundingRegion(v, new Rectangle(x, y, width, height));
        }
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1.0f);
        internal override Thickness DefaultPadding => new Thickness(20);
        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }

    public class ScrollView : Layout
    {
        View _content;
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(ScrollOrientation), typeof(ScrollView), ScrollOrientation.Vertical);
        public ScrollOrientation Orientation { get => (ScrollOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public View Content
        {
            get => _content;
            set
            {
                if (_content == value) return;
                RemoveLogicalChild(_content); _content = value; AddLogicalChild(value); OnPropertyChanged(); InvalidateParentLayout();
            }
        }
        public double ScrollX { get; private set; }
        public double ScrollY { get; private set; }

        internal override void RemoveChild(Element child) { if (child == _content) Content = null; }

        public Task ScrollToAsync(double x, double y, bool animated)
        {
            // This stub sets ScrollX and ScrollY at once, clamps them only at zero, ignores
            // animated and returns a completed task. In Xamarin.Forms, the renderer performs the
            // scroll and reports the resulting position, and the task completes when the scroll
            // finishes.
            ScrollX = Math.Max(0, x); ScrollY = Math.Max(0, y);
            OnPropertyChanged(nameof(ScrollX)); OnPropertyChanged(nameof(ScrollY));
            return Task.CompletedTask;
        }

        internal override Size MeasureChildren(double w, double h)
        {
            if (_content == null || !_content.IsVisible) return default;
            bool vert = Orientation != ScrollOrientation.Horizontal, hor = Orientation != ScrollOrientation.Vertical;
            return _content.Measure(hor ? double.PositiveInfinity : w, vert ? double.PositiveInfinity : h, MeasureFlags.IncludeMargins).Request;
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            if (_content == null) return;
            var s = MeasureChildren(width, height);
            bool vert = Orientation != ScrollOrientation.Horizontal, hor = Orientation != ScrollOrientation.Vertical;
            LayoutChildIntoBoundingRegion(_content, new Rectangle(x, y, hor ? Math.Max(width, s.Width) : width, vert ? Math.Max(height, s.Height) : height));
        }
    }
}
