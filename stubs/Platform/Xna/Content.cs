// Stand-in for XNA's content pipeline (Microsoft.Xna.Framework.Content.ContentManager): loads the
// blank placeholder assets shipped with the app under "<app folder>/<RootDirectory>/": a Texture2D
// from "<name>.png" (sized as the PNG says, pixels left blank) and a SpriteFont from
// "<name>.spritefont" (the file must exist). Each asset is loaded once and then shared.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>
    /// Loads placeholder assets from "&lt;app folder&gt;/&lt;RootDirectory&gt;/" rather than XNA's
    /// compiled .xnb files: a Texture2D comes from "&lt;name&gt;.png", and only the PNG's width and
    /// height are read, so its pixels stay zero. A SpriteFont needs only "&lt;name&gt;.spritefont"
    /// to exist.
    /// </summary>
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }
    }

    public partial class ContentManager
    {
        private readonly Dictionary<string, object> _loaded = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            if (serviceProvider == null) throw new ArgumentNullException("serviceProvider");
            ServiceProvider = serviceProvider;
            RootDirectory = rootDirectory ?? string.Empty;
        }

        public IServiceProvider ServiceProvider { get; private set; }
        public string RootDirectory { get; set; }

        public virtual T Load<T>(string assetName)
        {
            if (string.IsNullOrEmpty(assetName)) throw new ArgumentNullException("assetName");
            string key = assetName.Replace('\\', '/');
            lock (_loaded)
            {
                object asset;
                if (_loaded.TryGetValue(key, out asset))
                {
                    if (asset is T) return (T)asset;
                    throw new ContentLoadException("Asset " + assetName + " was loaded as " + asset.GetType().Name + ", not " + typeof(T).Name + ".");
                }
                asset = Read(typeof(T), key);
                _loaded[key] = asset;
                return (T)asset;
            }
        }

        private string AssetPath(string name, string extension)
        {
            return Path.Combine(AppContext.BaseDirectory, RootDirectory.Replace('\\', '/'), name + extension);
        }

        private object Read(Type type, string name)
        {
            if (type == typeof(Texture2D))
            {
                string path = AssetPath(name, ".png");
                if (!File.Exists(path)) throw new ContentLoadException("File not found: " + name + " (" + path + ")");
                int width, height;
                ReadPngSize(path, name, out width, out height);
                // Unlike XNA, whose loaded texture carries the image, this texture holds only zero
                // bytes, so a GetData call on it returns transparent black.
                return new Texture2D(FindGraphicsDevice(), width, height);
            }
            if (type == typeof(SpriteFont))
            {
                string path = AssetPath(name, ".spritefont");
                if (!File.Exists(path)) throw new ContentLoadException("File not found: " + name + " (" + path + ")");
                // The file's contents are never read, and the font returned has no glyphs or
                // metrics.
                return new SpriteFont();
            }
            throw new ContentLoadException("No loader for assets of type " + type.Name + " (" + name + ").");
        }

        /// <summary>The device comes from the service provider, as XNA's loaders take it.</summary>
        private GraphicsDevice FindGraphicsDevice()
        {
            var service = ServiceProvider.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService;
            if (service == null || service.GraphicsDevice == null)
                throw new InvalidOperationException("No graphics device service is available to load content.");
            return service.GraphicsDevice;
        }

        /// <summary>Reads width and height from the PNG's IHDR chunk (bytes 16..23).</summary>
        private static void ReadPngSize(string path, string name, out int width, out int height)
        {
            var header = new byte[24];
            using (var stream = File.OpenRead(path))
            {
                int read = 0, n;
                while (read < header.Length && (n = stream.Read(header, read, header.Length - read)) > 0) read += n;
                if (read < header.Length || header[0] != 0x89 || header[1] != (byte)'P' || header[2] != (byte)'N' || header[3] != (byte)'G'
                    || header[12] != (byte)'I' || header[13] != (byte)'H' || header[14] != (byte)'D' || header[15] != (byte)'R')
                    throw new ContentLoadException("Not a PNG file: " + name);
            }
            width = (header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19];
            height = (header[20] << 24) | (header[21] << 16) | (header[22] << 8) | header[23];
            if (width <= 0 || height <= 0) throw new ContentLoadException("Bad PNG size: " + name);
        }
    }
}
