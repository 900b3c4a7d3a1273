// Stand-in for Silverlight 5's value types and enums of System.Windows (Thickness, GridLength, Point, FontWeight(s),
// Visibility, alignments, TextWrapping, MessageBox enums) (headless).
using System;
using System.Globalization;

namespace System.Windows
{
    public enum Visibility { Visible = 0, Collapsed = 1 }
    public enum HorizontalAlignment { Left = 0, Center = 1, Right = 2, Stretch = 3 }
    public enum VerticalAlignment { Top = 0, Center = 1, Bottom = 2, Stretch = 3 }
    public enum TextWrapping { Wrap = 2, NoWrap = 1 }
    public enum GridUnitType { Auto = 0, Pixel = 1, Star = 2 }
    public enum MessageBoxButton { OK = 0, OKCancel = 1 }
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    public struct Thickness
    {
        public Thickness(double uniformLength) { Left = Top = Right = Bottom = uniformLength; }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }
        public GridLength(double value, GridUnitType type) { Value = type == GridUnitType.Auto ? 1 : value; GridUnitType = type; }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public bool IsAuto => GridUnitType == GridUnitType.Auto;
        public bool IsStar => GridUnitType == GridUnitType.Star;
        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
        internal static GridLength Parse(string s)
        {
            s = s.Trim();
            if (s.Equals("Auto", StringComparison.OrdinalIgnoreCase)) return Auto;
            if (!s.EndsWith("*")) return new GridLength(double.Parse(s, CultureInfo.InvariantCulture));
            s = s.TrimEnd('*');
            return new GridLength(s.Length == 0 ? 1 : double.Parse(s, CultureInfo.InvariantCulture), GridUnitType.Star);
        }
    }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct FontWeight
    {
        internal int w;
        public override bool Equals(object o) => o is FontWeight f && f.w == w;
        public override int GetHashCode() => w;
        public static bool operator ==(FontWeight a, FontWeight b) => a.w == b.w;
        public static bool operator !=(FontWeight a, FontWeight b) => a.w != b.w;
    }

    public static class FontWeights
    {
        public static FontWeight Light => new FontWeight { w = 300 };
        public static FontWeight Normal => new FontWeight { w = 400 };
        public static FontWeight SemiBold => new FontWeight { w = 600 };
        public static FontWeight Bold => new FontWeight { w = 700 };
        /// <summary>
        /// Only the four names above parse. Any other name gives Normal, including names
        /// Silverlight's FontWeights defines, such as Medium or Black, which keep their own weight
        /// there.
        /// </summary>
        internal static FontWeight Parse(string s) => typeof(FontWeights).GetProperty(s.Trim(), Reflection.BindingFlags.Public | Reflection.BindingFlags.Static | Reflection.BindingFlags.IgnoreCase)?.GetValue(null) is FontWeight f ? f : Normal;
    }
}
