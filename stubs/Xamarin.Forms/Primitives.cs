// Stand-in for Xamarin.Forms: value types (Thickness, CornerRadius, LayoutOptions, Point, Size, Rectangle, SizeRequest, GridLength, Font) and enums.
using System;
using System.Globalization;
using System.Linq;

namespace Xamarin.Forms
{
    public struct Thickness : IEquatable<Thickness>
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public double HorizontalThickness => Left + Right;
        public double VerticalThickness => Top + Bottom;
        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
        public bool Equals(Thickness o) => Left == o.Left && Top == o.Top && Right == o.Right && Bottom == o.Bottom;
        public override bool Equals(object obj) => obj is Thickness t && Equals(t);
        public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
        public override string ToString() => $"{Left},{Top},{Right},{Bottom}";
        internal static Thickness Parse(string s)
        {
            var v = s.Split(',', ' ').Where(x => x.Length > 0).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            switch (v.Length)
            {
                case 1: return new Thickness(v[0]);
                case 2: return new Thickness(v[0], v[1]);
                case 4: return new Thickness(v[0], v[1], v[2], v[3]);
                default: throw new FormatException($"Cannot convert \"{s}\" into Xamarin.Forms.Thickness");
            }
        }
    }

    public struct CornerRadius : IEquatable<CornerRadius>
    {
        /// <summary>
        /// Only a uniform constructor exists here; Xamarin.Forms also has one taking four separate
        /// corner radii.
        /// </summary>
        public CornerRadius(double uniformRadius) { TopLeft = TopRight = BottomLeft = BottomRight = uniformRadius; }
        public double TopLeft { get; }
        public double TopRight { get; }
        public double BottomLeft { get; }
        public double BottomRight { get; }
        public static implicit operator CornerRadius(double uniformRadius) => new CornerRadius(uniformRadius);
        public bool Equals(CornerRadius o) => TopLeft == o.TopLeft && TopRight == o.TopRight && BottomLeft == o.BottomLeft && BottomRight == o.BottomRight;
        public override bool Equals(object obj) => obj is CornerRadius c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(TopLeft, TopRight, BottomLeft, BottomRight);
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    public struct LayoutOptions : IEquatable<LayoutOptions>
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
        public bool Equals(LayoutOptions o) => Alignment == o.Alignment && Expands == o.Expands;
        public override bool Equals(object obj) => obj is LayoutOptions l && Equals(l);
        public override int GetHashCode() => HashCode.Combine(Alignment, Expands);
    }

    /// <summary>
    /// Xamarin.Forms gives Point an (x, y) constructor and offset and distance helpers; this stub
    /// has none, so points are built with property initializers.
    /// </summary>
    public struct Point : IEquatable<Point>
    {
        public double X { get; set; }
        public double Y { get; set; }
        public bool Equals(Point o) => X == o.X && Y == o.Y;
        public override bool Equals(object obj) => obj is Point p && Equals(p);
        public override int GetHashCode() => HashCode.Combine(X, Y);
    }

    public struct Size : IEquatable<Size>
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
        public bool Equals(Size o) => Width == o.Width && Height == o.Height;
        public override bool Equals(object obj) => obj is Size s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(Width, Height);
        public override string ToString() => $"{{Width={Width} Height={Height}}}";
    }

    public struct Rectangle : IEquatable<Rectangle>
    {
        public Rectangle(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public bool Equals(Rectangle o) => X == o.X && Y == o.Y && Width == o.Width && Height == o.Height;
        public override bool Equals(object obj) => obj is Rectangle r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);
        public override string ToString() => $"{{X={X} Y={Y} Width={Width} Height={Height}}}";
    }

    /// <summary>
    /// Only Request is kept; the Xamarin.Forms SizeRequest also carries a Minimum size and a
    /// two-argument constructor.
    /// </summary>
    public struct SizeRequest
    {
        public SizeRequest(Size request) { Request = request; }
        public Size Request { get; set; }
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public struct GridLength : IEquatable<GridLength>
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        public GridLength(double value, GridUnitType type)
        {
            if (value < 0 || double.IsNaN(value)) throw new ArgumentException("value is less than 0 or is not a number", nameof(value));
            Value = value; GridUnitType = type;
        }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;
        public bool IsAuto => GridUnitType == GridUnitType.Auto;
        public bool IsStar => GridUnitType == GridUnitType.Star;
        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
        public static GridLength Star => new GridLength(1, GridUnitType.Star);
        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);
        public bool Equals(GridLength o) => Value == o.Value && GridUnitType == o.GridUnitType;
        public override bool Equals(object obj) => obj is GridLength g && Equals(g);
        public override int GetHashCode() => HashCode.Combine(Value, GridUnitType);
    }

    public struct Font
    {
        public string FontFamily { get; private set; }
        public double FontSize { get; private set; }
        public FontAttributes FontAttributes { get; private set; }
        public static Font OfSize(string name, double size) => new Font { FontFamily = name, FontSize = size };
        public Font WithAttributes(FontAttributes fontAttributes) { var f = this; f.FontAttributes = fontAttributes; return f; }
    }

    [Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    public enum NamedSize { Default, Micro, Small, Medium, Large }
    public enum TextAlignment { Start, Center, End }
    /// <summary>
    /// HeadTruncation and MiddleTruncation from Xamarin.Forms are missing, so the numeric value of
    /// TailTruncation differs from the library's.
    /// </summary>
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, TailTruncation }
    public enum StackOrientation { Vertical, Horizontal }
    public enum ScrollOrientation { Vertical, Horizontal }
    public enum Aspect { AspectFit, AspectFill, Fill }
    /// <summary>
    /// Xamarin.Forms also lists Desktop, TV and Watch.
    /// </summary>
    public enum TargetIdiom { Unsupported, Phone, Tablet }
    /// <summary>
    /// Lacks the Canceled status that Xamarin.Forms defines after Completed.
    /// </summary>
    public enum GestureStatus { Started = 0, Running = 1, Completed = 2 }
    public enum EditorAutoSizeOption { Disabled = 0, TextChanges = 1 }
    /// <summary>
    /// Only RecycleElement exists; Xamarin.Forms also has RetainElement and
    /// RecycleElementAndDataTemplate.
    /// </summary>
    public enum ListViewCachingStrategy { RecycleElement = 1 }
    /// <summary>
    /// The PositionProportional and SizeProportional combinations of Xamarin.Forms are absent, so
    /// their flag pairs must be written out.
    /// </summary>
    [Flags] public enum AbsoluteLayoutFlags { None = 0, XProportional = 1, YProportional = 2, WidthProportional = 4, HeightProportional = 8, All = ~0 }
    /// <summary>
    /// Only NewPage and Success exist here; Xamarin.Forms also has Back, Forward and Refresh events
    /// and Cancel, Timeout and Failure results.
    /// </summary>
    public enum WebNavigationEvent { NewPage = 3 }
    public enum WebNavigationResult { Success = 1 }
}
