// Stand-in for Silverlight 5's System.Windows.Media (Color(s), Brush, SolidColorBrush, Geometry, Stretch,
// ImageSource, VisualTreeHelper), System.Windows.Media.Imaging.BitmapImage (keeps its Uri) and System.Windows.Shapes
// (Shape, Path, Rectangle) (headless).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls.Primitives;

namespace System.Windows.Media
{
    public enum Stretch { None = 0, Fill = 1, Uniform = 2, UniformToFill = 3 }

    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
        public override string ToString() => string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);

        // "#AARRGGBB", "#RRGGBB", "#RGB" or a color name.
        internal static Color Parse(string s)
        {
            s = s.Trim();
            if (!s.StartsWith("#"))
            {
                // Names are looked up through System.Drawing.Color, so an unknown name gives a
                // color with all four bytes zero here rather than a parse error.
                var kc = System.Drawing.Color.FromName(s);
                return FromArgb(kc.A, kc.R, kc.G, kc.B);
            }
            string h = s.Substring(1);
            if (h.Length <= 4) h = string.Concat(h.Select(ch => new string(ch, 2)));
            uint v = uint.Parse(h.Length == 6 ? "FF" + h : h, NumberStyles.HexNumber);
            return FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
        }
    }

    /// <summary>
    /// Only four of Silverlight's named colors are defined here, each with the same value as in
    /// Silverlight.
    /// </summary>
    public sealed class Colors
    {
        public static Color Gray => Color.FromArgb(255, 128, 128, 128);
        public static Color Red => Color.FromArgb(255, 255, 0, 0);
        public static Color Transparent => Color.FromArgb(0, 255, 255, 255);
        public static Color White => Color.FromArgb(255, 255, 255, 255);
    }

    public abstract class Brush : DependencyObject { }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
        public override string ToString() => Color.ToString();
    }

    public abstract class ImageSource : DependencyObject { }
    public abstract class Geometry : DependencyObject { }

    public sealed class PathGeometry : Geometry
    {
        internal string Data; // path markup, kept as text
    }

    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference) => (reference as UIElement)?.GetVisualChildren().Count() ?? 0;
        public static DependencyObject GetChild(DependencyObject reference, int childIndex) => ((UIElement)reference).GetVisualChildren().ElementAt(childIndex);
        public static DependencyObject GetParent(DependencyObject reference) => (reference as UIElement)?.parentNode;
        public static IEnumerable<Popup> GetOpenPopups() => Popup.openPopups.ToArray();
    }
}

namespace System.Windows.Media.Imaging
{
    public sealed class BitmapImage : ImageSource
    {
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
        public override string ToString() => UriSource?.OriginalString ?? "";
    }
}

namespace System.Windows.Shapes
{
    public abstract class Shape : FrameworkElement
    {
        public static readonly DependencyProperty FillProperty = DependencyProperty.Reg<Shape, Media.Brush>("Fill");
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Reg<Shape, Media.Brush>("Stroke");
        public Media.Brush Fill { get => (Media.Brush)GetValue(FillProperty); set => SetValue(FillProperty, value); }
        public Media.Brush Stroke { get => (Media.Brush)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }
        public double StrokeThickness { get; set; } = 1;
        public Media.Stretch Stretch { get; set; }
    }

    public sealed class Rectangle : Shape { }

    public sealed class Path : Shape
    {
        public Media.Geometry Data { get; set; }
    }
}
