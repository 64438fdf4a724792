// Stand-in for XNA's drawing types (Microsoft.Xna.Framework.Graphics). Rendering is not rebuilt:
// SpriteBatch records nothing and draws nothing; the types exist so the project's code runs.
using System.Text;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Gives XNA's drawing types only the members this project calls, and these members set no
    /// state. BlendState holds a name alone, and the SpriteFont, DepthStencilState and
    /// RasterizerState classes are empty.
    /// </summary>
    public class BlendState
    {
        public string Name { get; private set; }

        private BlendState(string name) { Name = name; }

        public static readonly BlendState Additive = new BlendState("BlendState.Additive");
        public static readonly BlendState AlphaBlend = new BlendState("BlendState.AlphaBlend");

        public override string ToString() { return Name; }
    }

    public class SpriteFont
    {
    }

    public enum SpriteSortMode
    {
        Deferred = 0
    }

    public class SamplerState
    {
        public static readonly SamplerState PointClamp = new SamplerState();
    }

    public class DepthStencilState
    {
    }

    public class RasterizerState
    {
    }

    /// <summary>
    /// Draws nothing; it only keeps XNA's rule that every Draw sits between one Begin and its End
    /// (breaking it throws InvalidOperationException, as XNA does).
    /// </summary>
    public partial class SpriteBatch
    {
        private bool _begun;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new System.ArgumentNullException("graphicsDevice");
        }

        public void Begin() { Begin(SpriteSortMode.Deferred, null, null, null, null); }
        public void Begin(SpriteSortMode sortMode, BlendState blendState) { Begin(sortMode, blendState, null, null, null); }
        public void Begin(SpriteSortMode sortMode, BlendState blendState, SamplerState samplerState,
            DepthStencilState depthStencilState, RasterizerState rasterizerState)
        {
            if (_begun) throw new System.InvalidOperationException("Begin cannot be called again until End has been successfully called.");
            _begun = true;
        }

        public void End()
        {
            if (!_begun) throw new System.InvalidOperationException("Begin must be called successfully before End can be called.");
            _begun = false;
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color) { Check(texture); }
        public void Draw(Texture2D texture, Vector2 position, Color color) { Check(texture); }
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color) { Check(texture); }

        private void Check(Texture2D texture)
        {
            if (texture == null) throw new System.ArgumentNullException("texture");
            CheckBegun();
        }

        private void CheckBegun()
        {
            if (!_begun) throw new System.InvalidOperationException("Begin must be called successfully before a Draw can be called.");
        }

        /// <summary>
        /// Unlike XNA, which throws ArgumentNullException for a null font or text, this only checks
        /// that Begin has been called.
        /// </summary>
        public void DrawString(SpriteFont spriteFont, StringBuilder text, Vector2 position, Color color) { CheckBegun(); }
    }
}
