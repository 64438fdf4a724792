using Microsoft.Xna.Framework;

namespace vNESLight.Input.VirtualControls
{
    /// <summary>
    /// A touch area in screen coordinates and the key code(s) it sends. A pad diagonal sends a
    /// second key code; SourceRect is the pad tile shown while the area is touched.
    /// </summary>
    public class VirtualButtonDataHitBox
    {
        /// <summary>KeyCode2 when the area sends only one key.</summary>
        public const int NoKey = -1;

        public int X;
        public int Y;
        public int Width;
        public int Height;
        public int KeyCode;
        public int KeyCode2 = NoKey;
        public Rectangle SourceRect;

        public Rectangle Bounds
        {
            get { return new Rectangle(X, Y, Width, Height); }
        }

        public bool Contains(int x, int y)
        {
            return Bounds.Contains(x, y);
        }

        /// <summary>
        /// An area of width x height whose corner lies offsetX, offsetY from (x, y).
        /// </summary>
        public static VirtualButtonDataHitBox FromRelativePos(int x, int y, int offsetX, int offsetY,
            int width, int height, int keyCode)
        {
            return new VirtualButtonDataHitBox
            {
                X = x + offsetX,
                Y = y + offsetY,
                Width = width,
                Height = height,
                KeyCode = keyCode
            };
        }

        /// <summary>
        /// As above, also keeping the tile to show while touched and an optional second key code.
        /// </summary>
        public static VirtualButtonDataHitBox FromRelativePos(Rectangle sourceRect, int x, int y,
            int offsetX, int offsetY, int width, int height, int keyCode, int keyCode2 = NoKey)
        {
            VirtualButtonDataHitBox hitBox = FromRelativePos(x, y, offsetX, offsetY, width, height, keyCode);
            hitBox.SourceRect = sourceRect;
            hitBox.KeyCode2 = keyCode2;
            return hitBox;
        }
    }
}
