// Stand-in for XNA's math types (Microsoft.Xna.Framework): Vector2, Rectangle and Color,
// with the members this project calls. Rectangle and Vector2 keep public mutable fields as XNA's do.
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Vector2, Rectangle and Color behave as XNA's do for the members given here. Unlike XNA,
    /// Color keeps R, G, B and A as public byte fields rather than as properties over a packed
    /// value, and it has no == operator.
    /// </summary>
    public struct Vector2 : IEquatable<Vector2>
    {
        public float X;
        public float Y;

        public Vector2(float x, float y) { X = x; Y = y; }

        public static Vector2 Zero { get { return new Vector2(0, 0); } }

        public static bool operator ==(Vector2 a, Vector2 b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }

        public bool Equals(Vector2 other) { return this == other; }
        public override bool Equals(object obj) { return obj is Vector2 && this == (Vector2)obj; }
        public override int GetHashCode() { return X.GetHashCode() ^ (Y.GetHashCode() << 1); }
        public override string ToString() { return "{X:" + X + " Y:" + Y + "}"; }
    }

    public struct Rectangle : IEquatable<Rectangle>
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height)
        {
            X = x; Y = y; Width = width; Height = height;
        }

        /// <summary>Right and bottom edges are outside, as in XNA.</summary>
        public bool Contains(int x, int y) { return x >= X && x < X + Width && y >= Y && y < Y + Height; }

        public static bool operator ==(Rectangle a, Rectangle b)
        {
            return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
        }
        public static bool operator !=(Rectangle a, Rectangle b) { return !(a == b); }
        public bool Equals(Rectangle other) { return this == other; }
        public override bool Equals(object obj) { return obj is Rectangle && this == (Rectangle)obj; }
        public override int GetHashCode() { return X ^ (Y << 8) ^ (Width << 16) ^ (Height << 24); }
        public override string ToString() { return "{X:" + X + " Y:" + Y + " Width:" + Width + " Height:" + Height + "}"; }
    }

    public struct Color
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        public Color(int r, int g, int b) : this(r, g, b, 255) { }
        public Color(int r, int g, int b, int a)
        {
            R = Clamp(r); G = Clamp(g); B = Clamp(b); A = Clamp(a);
        }

        private static byte Clamp(int v) { return (byte)(v < 0 ? 0 : v > 255 ? 255 : v); }

        /// <summary>Scales every channel, alpha included, as XNA's premultiplied colours do.</summary>
        public static Color operator *(Color c, float s)
        {
            return new Color((int)(c.R * s), (int)(c.G * s), (int)(c.B * s), (int)(c.A * s));
        }

        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Red { get { return new Color(255, 0, 0); } }
    }
}
