using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace vNESLight.Input.VirtualControls
{
    /// <summary>
    /// The on-screen pad: drawn at Position from Tileset with CurrentSource, which is DefaultSource
    /// at rest and the touched direction's tile otherwise.
    /// </summary>
    public class VirtualDirectionalPad
    {
        public Vector2 Position;
        public Rectangle CurrentSource;
        public Rectangle DefaultSource;
        public string Tileset;
        public List<VirtualButtonDataHitBox> HitBoxes;
    }
}
