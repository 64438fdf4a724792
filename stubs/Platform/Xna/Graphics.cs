// Stand-in for XNA's drawing types (Microsoft.Xna.Framework.Graphics). Rendering is not rebuilt:
// SpriteBatch records nothing and draws nothing; the types exist so the project's code runs.
using System.Text;

namespace Microsoft.Xna.Framework.Graphics
{
    public class BlendState
    {
        public string Name { get; private set; }

        private BlendState(string name) { Name = name; }

        public static readonly BlendState Additive = new BlendState("BlendState.Additive");
        public static readonly BlendState AlphaBlend = new BlendState("BlendState.AlphaBlend");
        public static readonly BlendState Opaque = new BlendState("BlendState.Opaque");
        public static readonly BlendState NonPremultiplied = new BlendState("BlendState.NonPremultiplied");

        public override string ToString() { return Name; }
    }

    public class SpriteFont
    {
        public string Name { get; set; }
    }

    public partial class SpriteBatch
    {
        public void DrawString(SpriteFont spriteFont, StringBuilder text, Vector2 position, Color color) { }
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color) { }
    }
}
