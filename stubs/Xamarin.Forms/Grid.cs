// Stand-in for Xamarin.Forms: Grid (row/column definitions and attached properties), AbsoluteLayout, RelativeLayout with Constraint.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xamarin.Forms
{
    public class DefinitionCollection<T> : ObservableCollection<T> { }

    public sealed class RowDefinition : BindableObject
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star);
        public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
    }

    public sealed class ColumnDefinition : BindableObject
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);
        public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
    }

    public sealed class RowDefinitionCollection : DefinitionCollection<RowDefinition> { }
    public sealed class ColumnDefinitionCollection : DefinitionCollection<ColumnDefinition> { }

    public class Grid : Layout<View>
    {
        static BindableProperty A(string name, int def, bool span) => BindableProperty.CreateAttached(name, typeof(int), typeof(Grid), def,
            validateValue: (b, v) => (int)v >= (span ? 1 : 0), propertyChanged: (b, o, n) => (b as View)?.InvalidateParentLayout());
        public static readonly BindableProperty RowProperty = A("Row", 0, false);
        public static readonly BindableProperty ColumnProperty = A("Column", 0, false);
        public static readonly BindableProperty RowSpanProperty = A("RowSpan", 1, true);
        public static readonly BindableProperty ColumnSpanProperty = A("ColumnSpan", 1, true);
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 6d, propertyChanged: (b, o, n) => ((Grid)b).InvalidateParentLayout());
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 6d, propertyChanged: (b, o, n) => ((Grid)b).InvalidateParentLayout());

        public static int GetRow(BindableObject b) => (int)b.GetValue(RowProperty);
        public static int GetColumn(BindableObject b) => (int)b.GetValue(ColumnProperty);
        public static int GetRowSpan(BindableObject b) => (int)b.GetValue(RowSpanProperty);
        public static int GetColumnSpan(BindableObject b) => (int)b.GetValue(ColumnSpanProperty);
        public static void SetRow(BindableObject b, int value) => b.SetValue(RowProperty, value);
        public static void SetColumn(BindableObject b, int value) => b.SetValue(ColumnProperty, value);
        public static void SetRowSpan(BindableObject b, int value) => b.SetValue(RowSpanProperty, value);
        public static void SetColumnSpan(BindableObject b, int value) => b.SetValue(ColumnSpanProperty, value);

        RowDefinitionCollection _rows; ColumnDefinitionCollection _cols;
        public RowDefinitionCollection RowDefinitions { get => _rows ??= Watch(new RowDefinitionCollection()); set { _rows = Watch(value); InvalidateParentLayout(); } }
        public ColumnDefinitionCollection ColumnDefinitions { get => _cols ??= Watch(new ColumnDefinitionCollection()); set { _cols = Watch(value); InvalidateParentLayout(); } }
        public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }

        TC Watch<TC>(TC c) where TC : System.Collections.Specialized.INotifyCollectionChanged { if (c != null) c.CollectionChanged += (s, e) => InvalidateParentLayout(); return c; }

        public interface IGridList<T> : IList<T> where T : View
        {
            void Add(View view, int left, int top);
            void Add(View view, int left, int right, int top, int bottom);
        }

        sealed class GridElementCollection : ElementCollection<View>, IGridList<View>
        {
            readonly Grid _grid;
            public GridElementCollection(Grid grid) : base(grid) { _grid = grid; }
            public void Add(View view, int left, int top)
            {
                if (left < 0 || top < 0) throw new ArgumentOutOfRangeException(left < 0 ? nameof(left) : nameof(top));
                SetRow(view, top); SetColumn(view, left); SetRowSpan(view, 1); SetColumnSpan(view, 1); base.Add(view);
            }
            public void Add(View view, int left, int right, int top, int bottom)
            {
                if (left < 0 || top < 0 || left >= right || top >= bottom) throw new ArgumentOutOfRangeException();
                SetRow(view, top); SetColumn(view, left); SetRowSpan(view, bottom - top); SetColumnSpan(view, right - left); base.Add(view);
            }
        }

        internal override ElementCollection<View> CreateChildren() => new GridElementCollection(this);
        public new IGridList<View> Children => (IGridList<View>)base.Children;

        // Sizes of rows or columns: absolute as given, auto from the children, star shares what is left.
        double[] Sizes(bool rows, double avail, Func<View, double> measure)
        {
            var defs = rows ? RowDefinitions.Select(d => d.Height).ToList() : ColumnDefinitions.Select(d => d.Width).ToList();
            var views = VisibleViews.ToList();
            int n = Math.Max(defs.Count, views.Count == 0 ? 0 : views.Max(v => (rows ? GetRow(v) + GetRowSpan(v) : GetColumn(v) + GetColumnSpan(v))));
            n = Math.Max(n, 1);
            while (defs.Count < n) defs.Add(GridLength.Star);
            var sizes = new double[n];
            double spacing = rows ? RowSpacing : ColumnSpacing;
            bool infinite = double.IsInfinity(avail);
            // Auto sizing here only counts children whose span is one. Xamarin.Forms also grows
            // the last auto row or column so that a child spanning several tracks fits.
            for (int i = 0; i < n; i++)
            {
                if (defs[i].IsAbsolute) sizes[i] = defs[i].Value;
                else if (defs[i].IsAuto || infinite)
                    sizes[i] = views.Where(v => (rows ? GetRow(v) : GetColumn(v)) == i && (rows ? GetRowSpan(v) : GetColumnSpan(v)) == 1).Select(measure).DefaultIfEmpty(0).Max();
            }
            if (!infinite)
            {
                double stars = defs.Where(d => d.IsStar).Sum(d => d.Value);
                double left = Math.Max(0, avail - sizes.Sum() - spacing * (n - 1));
                for (int i = 0; i < n; i++) if (defs[i].IsStar) sizes[i] = stars > 0 ? left * defs[i].Value / stars : 0;
            }
            return sizes;
        }

        internal override Size MeasureChildren(double w, double h)
        {
            var cols = Sizes(false, double.PositiveInfinity, v => v.Measure(w, h, MeasureFlags.IncludeMargins).Request.Width);
            var rows = Sizes(true, double.PositiveInfinity, v => v.Measure(w, h, MeasureFlags.IncludeMargins).Request.Height);
            return new Size(cols.Sum() + ColumnSpacing * (cols.Length - 1), rows.Sum() + RowSpacing * (rows.Length - 1));
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            var cols = Sizes(false, width, v => v.Measure(width, height, MeasureFlags.IncludeMargins).Request.Width);
            var rows = Sizes(true, height, v => v.Measure(width, height, MeasureFlags.IncludeMargins).Request.Height);
            double Pos(double[] s, double sp, int i) => s.Take(i).Sum() + sp * i;
            double Len(double[] s, double sp, int i, int span) => s.Skip(i).Take(span).Sum() + sp * (Math.Min(span, s.Length - i) - 1);
            foreach (var v in VisibleViews)
            {
                int r = Math.Min(GetRow(v), rows.Length - 1), c = Math.Min(GetColumn(v), cols.Length - 1);
                LayoutChildIntoBoundingRegion(v, new Rectangle(x + Pos(cols, ColumnSpacing, c), y + Pos(rows, RowSpacing, r),
                    Len(cols, ColumnSpacing, c, GetColumnSpan(v)), Len(rows, RowSpacing, r, GetRowSpan(v))));
            }
        }
    }

    public class AbsoluteLayout : Layout<View>
    {
        public const double AutoSize = -1;
        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout), new Rectangle(0, 0, AutoSize, AutoSize));
        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);
        public static Rectangle GetLayoutBounds(BindableObject b) => (Rectangle)b.GetValue(LayoutBoundsProperty);
        public static AbsoluteLayoutFlags GetLayoutFlags(BindableObject b) => (AbsoluteLayoutFlags)b.GetValue(LayoutFlagsProperty);
        public static void SetLayoutBounds(BindableObject b, Rectangle bounds) => b.SetValue(LayoutBoundsProperty, bounds);
        public static void SetLayoutFlags(BindableObject b, AbsoluteLayoutFlags flags) => b.SetValue(LayoutFlagsProperty, flags);

        public interface IAbsoluteList<T> : IList<T> where T : View
        {
            void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None);
        }

        sealed class AbsoluteElementCollection : ElementCollection<View>, IAbsoluteList<View>
        {
            public AbsoluteElementCollection(AbsoluteLayout owner) : base(owner) { }
            public void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None) { SetLayoutBounds(view, bounds); SetLayoutFlags(view, flags); base.Add(view); }
        }

        internal override ElementCollection<View> CreateChildren() => new AbsoluteElementCollection(this);
        public new IAbsoluteList<View> Children => (IAbsoluteList<View>)base.Children;

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            foreach (var v in VisibleViews)
            {
                var b = GetLayoutBounds(v); var f = GetLayoutFlags(v);
                var req = v.Measure(width, height).Request;
                double w = b.Width < 0 ? req.Width : f.HasFlag(AbsoluteLayoutFlags.WidthProportional) ? b.Width * width : b.Width;
                double h = b.Height < 0 ? req.Height : f.HasFlag(AbsoluteLayoutFlags.HeightProportional) ? b.Height * height : b.Height;
                double px = f.HasFlag(AbsoluteLayoutFlags.XProportional) ? (width - w) * b.X : b.X;
                double py = f.HasFlag(AbsoluteLayoutFlags.YProportional) ? (height - h) * b.Y : b.Y;
                v.Layout(new Rectangle(x + px, y + py, w, h));
            }
        }
    }

    public sealed class Constraint
    {
        Func<RelativeLayout, double> _measure;
        public static Constraint RelativeToParent(Func<RelativeLayout, double> measure) => new Constraint { _measure = measure };
        internal double Compute(RelativeLayout parent) => _measure(parent);
    }

    public class RelativeLayout : Layout<View>
    {
        public static readonly BindableProperty XConstraintProperty = BindableProperty.CreateAttached("XConstraint", typeof(Constraint), typeof(RelativeLayout), null);
        public static readonly BindableProperty YConstraintProperty = BindableProperty.CreateAttached("YConstraint", typeof(Constraint), typeof(RelativeLayout), null);
        public static readonly BindableProperty WidthConstraintProperty = BindableProperty.CreateAttached("WidthConstraint", typeof(Constraint), typeof(RelativeLayout), null);
        public static readonly BindableProperty HeightConstraintProperty = BindableProperty.CreateAttached("HeightConstraint", typeof(Constraint), typeof(RelativeLayout), null);

        public interface IRelativeList<T> : IList<T> where T : View
        {
            void Add(T view, Constraint xConstraint = null, Constraint yConstraint = null, Constraint widthConstraint = null, Constraint heightConstraint = null);
        }

        sealed class RelativeElementCollection : ElementCollection<View>, IRelativeList<View>
        {
            public RelativeElementCollection(RelativeLayout owner) : base(owner) { }
            public void Add(View view, Constraint xConstraint = null, Constraint yConstraint = null, Constraint widthConstraint = null, Constraint heightConstraint = null)
            {
                view.SetValue(XConstraintProperty, xConstraint); view.SetValue(YConstraintProperty, yConstraint);
                view.SetValue(WidthConstraintProperty, widthConstraint); view.SetValue(HeightConstraintProperty, heightConstraint);
                base.Add(view);
            }
        }

        public RelativeLayout() { VerticalOptions = HorizontalOptions = LayoutOptions.FillAndExpand; }
        internal override ElementCollection<View> CreateChildren() => new RelativeElementCollection(this);
        public new IRelativeList<View> Children => (IRelativeList<View>)base.Children;

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            foreach (var v in VisibleViews)
            {
                var req = v.Measure(width, height).Request;
                double C(BindableProperty p, double d) => v.GetValue(p) is Constraint c ? c.Compute(this) : d;
                v.Layout(new Rectangle(x + C(XConstraintProperty, 0), y + C(YConstraintProperty, 0), C(WidthConstraintProperty, req.Width), C(HeightConstraintProperty, req.Height)));
            }
        }
    }
}
