using Microsoft.Xna.Framework;

namespace vNESLight.Input.VirtualControls
{
    /// <summary>
    /// One on-screen button: where it is drawn, its released and pressed tiles and the area a
    /// touch must fall in. The rectangles are fields so a layout can adjust one part of them.
    /// </summary>
    public class VirtualButtonData
    {
        public Vector2 Position;
        public Rectangle SourceRect;
        public Rectangle SourceRectPressed;
        /// <summary>When false the button shows its released tile even while held.</summary>
        public bool TwoStates;
        public VirtualButtonDataHitBox HitBox;
    }
}
