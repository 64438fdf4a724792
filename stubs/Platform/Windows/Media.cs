// Stand-in for the phone UI runtime's drawing values (System.Windows.Media): colours, brushes,
// font families, image sources and the transform type. Nothing is drawn; they are values the
// elements keep.
using System;
using System.Reflection;

namespace System.Windows.Media
{
    public partial struct Color
    {
        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color(); }

        /// <summary>Reads a named colour ("White").</summary>
        public static Color Parse(string text)
        {
            text = text.Trim();
            PropertyInfo named = typeof(Colors).GetProperty(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (named == null) throw new FormatException("Unknown colour " + text);
            return (Color)named.GetValue(null, null);
        }
    }

    public static partial class Colors
    {
        public static Color White { get { return Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF); } }
        public static Color Red { get { return Color.FromArgb(0xFF, 0xFF, 0x00, 0x00); } }
        public static Color Green { get { return Color.FromArgb(0xFF, 0x00, 0x80, 0x00); } }
        public static Color Transparent { get { return Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF); } }
    }

    public partial class Brush : DependencyObject { }

    public partial class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { }
    }

    public partial class FontFamily
    {
        public FontFamily(string familyName) { }
    }

    public partial class ImageSource : DependencyObject { }

    public enum Stretch { Fill = 1, Uniform = 2 }

    public partial class Transform : DependencyObject { }
}
