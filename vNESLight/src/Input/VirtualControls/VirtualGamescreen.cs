using Microsoft.Xna.Framework;

namespace vNESLight.Input.VirtualControls
{
    /// <summary>
    /// Where the game image is drawn, and the colour the rest of the screen is cleared to.
    /// </summary>
    public class VirtualGamescreen
    {
        public Color ClearColor;
        public Rectangle Bounds;
    }
}
