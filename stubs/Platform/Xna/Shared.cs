// Stand-in for the phone's XNA/UI sharing (Microsoft.Xna.Framework.SharedGraphicsDeviceManager, a
// lifetime object placed in App.xaml, and Microsoft.Xna.Framework.Graphics.UIElementRenderer).
// The manager owns the one GraphicsDevice and is the IGraphicsDeviceService that ContentManager
// finds through the app's GetService. The renderer's texture stays blank: UI rendering is not rebuilt.
using System;
using System.Windows;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public partial class SharedGraphicsDeviceManager : IGraphicsDeviceService
    {
        public SharedGraphicsDeviceManager()
        {
            GraphicsDevice = new GraphicsDevice();
            PresentationInterval = PresentInterval.Default;
            PreferredBackBufferFormat = SurfaceFormat.Color;
            SynchronizeWithVerticalRetrace = true;
            Current = this;
        }

        /// <summary>The manager App.xaml created (the last one made).</summary>
        public static SharedGraphicsDeviceManager Current { get; private set; }

        public GraphicsDevice GraphicsDevice { get; private set; }
        public bool SynchronizeWithVerticalRetrace { get; set; }
        public SurfaceFormat PreferredBackBufferFormat { get; set; }
        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public PresentInterval PresentationInterval { get; set; }
    }
}

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>Renders a UI element into a texture of the given size; here the texture stays blank.</summary>
    public partial class UIElementRenderer : IDisposable
    {
        public UIElementRenderer(UIElement rootElement, int textureWidth, int textureHeight)
        {
            if (rootElement == null) throw new ArgumentNullException("rootElement");
            var manager = SharedGraphicsDeviceManager.Current;
            if (manager == null) throw new InvalidOperationException("UIElementRenderer needs the SharedGraphicsDeviceManager.");
            Texture = new Texture2D(manager.GraphicsDevice, textureWidth, textureHeight);
        }

        public Texture2D Texture { get; private set; }

        public void Render()
        {
            if (Texture.IsDisposed) throw new ObjectDisposedException("UIElementRenderer");
        }

        public void Dispose() { Texture.Dispose(); }
    }
}
