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

    public enum SpriteSortMode
    {
        Deferred = 0,
        Immediate = 1,
        Texture = 2,
        BackToFront = 3,
        FrontToBack = 4
    }

    [System.Flags]
    public enum SpriteEffects
    {
        None = 0,
        FlipHorizontally = 1,
        FlipVertically = 2
    }

    public class SamplerState
    {
        public string Name { get; private set; }

        private SamplerState(string name) { Name = name; }

        public static readonly SamplerState PointClamp = new SamplerState("SamplerState.PointClamp");
        public static readonly SamplerState PointWrap = new SamplerState("SamplerState.PointWrap");
        public static readonly SamplerState LinearClamp = new SamplerState("SamplerState.LinearClamp");
        public static readonly SamplerState LinearWrap = new SamplerState("SamplerState.LinearWrap");

        public override string ToString() { return Name; }
    }

    public class DepthStencilState
    {
        public string Name { get; private set; }

        private DepthStencilState(string name) { Name = name; }

        public static readonly DepthStencilState None = new DepthStencilState("DepthStencilState.None");
        public static readonly DepthStencilState Default = new DepthStencilState("DepthStencilState.Default");

        public override string ToString() { return Name; }
    }

    public class RasterizerState
    {
        public string Name { get; private set; }

        private RasterizerState(string name) { Name = name; }

        public static readonly RasterizerState CullNone = new RasterizerState("RasterizerState.CullNone");
        public static readonly RasterizerState CullCounterClockwise = new RasterizerState("RasterizerState.CullCounterClockwise");

        public override string ToString() { return Name; }
    }

    /// <summary>
    /// Draws nothing; it only keeps XNA's rule that every Draw sits between one Begin and its End
    /// (breaking it throws InvalidOperationException, as XNA does).
    /// </summary>
    public partial class SpriteBatch : System.IDisposable
    {
        private bool _begun;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new System.ArgumentNullException("graphicsDevice");
            GraphicsDevice = graphicsDevice;
        }

        public GraphicsDevice GraphicsDevice { get; private set; }
        public bool IsDisposed { get; private set; }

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
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color) { Check(texture); }
        public void Draw(Texture2D texture, Vector2 position, Color color) { Check(texture); }
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color) { Check(texture); }
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation,
            Vector2 origin, float scale, SpriteEffects effects, float layerDepth) { Check(texture); }

        private void Check(Texture2D texture)
        {
            if (texture == null) throw new System.ArgumentNullException("texture");
            CheckBegun();
        }

        private void CheckBegun()
        {
            if (!_begun) throw new System.InvalidOperationException("Begin must be called successfully before a Draw can be called.");
        }

        public void Dispose() { IsDisposed = true; }

        public void DrawString(SpriteFont spriteFont, StringBuilder text, Vector2 position, Color color) { CheckBegun(); }
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color) { CheckBegun(); }
    }
}
