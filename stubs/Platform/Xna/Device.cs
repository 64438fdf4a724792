// Stand-in for XNA's graphics device and textures (Microsoft.Xna.Framework.Graphics): the device
// keeps nothing and draws nothing; a Texture2D really holds its pixels (GetData/SetData) and
// SaveAsPng writes a real PNG, scaled to the size asked for.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Keeps a texture's pixels in a byte array and writes a real PNG from them. The device clears
    /// and shares nothing, and disposing a resource only sets a flag.
    /// </summary>
    public enum SurfaceFormat
    {
        Color = 0,
        Bgr565 = 1
    }

    public enum PresentInterval
    {
        Default = 0,
        Immediate = 3
    }

    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }
    }

    public abstract class GraphicsResource : IDisposable
    {
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unlike XNA, nothing is released here and no Disposing event is raised. A disposed
        /// Texture2D keeps its pixels, and GetData, SetData and SaveAsPng still work on it.
        /// </summary>
        protected virtual void Dispose(bool disposing) { IsDisposed = true; }
    }

    public abstract class Texture : GraphicsResource
    {
        public SurfaceFormat Format { get; protected set; }
    }

    /// <summary>The device's texture slots (GraphicsDevice.Textures[0] = null frees slot 0).</summary>
    public sealed class TextureCollection
    {
        private readonly Texture[] _slots = new Texture[16];

        public Texture this[int index]
        {
            get { return _slots[index]; }
            set { _slots[index] = value; }
        }
    }

    public partial class GraphicsDevice
    {
        private readonly TextureCollection _textures = new TextureCollection();

        public TextureCollection Textures { get { return _textures; } }

        /// <summary>
        /// An empty body: unlike XNA, the render target is left as it was, and nothing is filled
        /// with the colour.
        /// </summary>
        public void Clear(Color color) { }

        /// <summary>The phone's SetSharingMode: on while XNA draws into the page, off when it leaves.</summary>
        public void SetSharingMode(bool enabled) { }
    }

    public partial class Texture2D : Texture
    {
        private readonly byte[] _pixels;

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
            : this(graphicsDevice, width, height, false, SurfaceFormat.Color) { }

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, bool mipMap, SurfaceFormat format)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
            if (width <= 0 || height <= 0) throw new ArgumentOutOfRangeException(width <= 0 ? "width" : "height");
            Width = width;
            Height = height;
            Format = format;
            _pixels = new byte[width * height * BytesPerPixel(format)];
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        private static int BytesPerPixel(SurfaceFormat format)
        {
            switch (format)
            {
                case SurfaceFormat.Color: return 4;
                case SurfaceFormat.Bgr565: return 2;
                default: throw new NotSupportedException("Surface format " + format);
            }
        }

        public void SetData<T>(T[] data) where T : struct
        {
            if (data == null) throw new ArgumentNullException("data");
            SetData(data, 0, data.Length);
        }

        /// <summary>Copies elementCount elements of data, from startIndex on, to the texture's start.</summary>
        public void SetData<T>(T[] data, int startIndex, int elementCount) where T : struct
        {
            if (data == null) throw new ArgumentNullException("data");
            var bytes = MemoryMarshal.AsBytes(new ReadOnlySpan<T>(data, startIndex, elementCount));
            if (bytes.Length > _pixels.Length)
                throw new ArgumentException("The data is larger than the texture.", "data");
            CheckElementSize<T>();
            bytes.CopyTo(_pixels);
        }

        public void GetData<T>(T[] data) where T : struct
        {
            if (data == null) throw new ArgumentNullException("data");
            GetData(data, 0, data.Length);
        }

        /// <summary>Copies the texture's first elementCount elements into data from startIndex on.</summary>
        public void GetData<T>(T[] data, int startIndex, int elementCount) where T : struct
        {
            if (data == null) throw new ArgumentNullException("data");
            CheckElementSize<T>();
            var target = MemoryMarshal.AsBytes(new Span<T>(data, startIndex, elementCount));
            if (target.Length > _pixels.Length)
                throw new ArgumentException("The data is larger than the texture.", "data");
            new ReadOnlySpan<byte>(_pixels, 0, target.Length).CopyTo(target);
        }

        private void CheckElementSize<T>() where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            int bpp = BytesPerPixel(Format);
            if (size % bpp != 0 && bpp % size != 0)
                throw new InvalidOperationException("The type " + typeof(T).Name + " does not fit the surface format " + Format + ".");
        }

        /// <summary>The pixel at (x, y) as a colour, from a Color or Bgr565 surface.</summary>
        public Color GetPixel(int x, int y)
        {
            int i = y * Width + x;
            switch (Format)
            {
                case SurfaceFormat.Color:
                    return new Color(_pixels[i * 4], _pixels[i * 4 + 1], _pixels[i * 4 + 2], _pixels[i * 4 + 3]);
                default:
                {
                    int v = _pixels[i * 2] | (_pixels[i * 2 + 1] << 8);
                    int r = (v >> 11) & 0x1F, g = (v >> 5) & 0x3F, b = v & 0x1F;
                    return new Color((r << 3) | (r >> 2), (g << 2) | (g >> 4), (b << 3) | (b >> 2));
                }
            }
        }

        /// <summary>Writes the texture as a PNG of width x height pixels (nearest-pixel scaling).</summary>
        public void SaveAsPng(Stream stream, int width, int height)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            if (width <= 0 || height <= 0) throw new ArgumentOutOfRangeException(width <= 0 ? "width" : "height");
            var rgba = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                int sy = (int)((long)y * Height / height);
                for (int x = 0; x < width; x++)
                {
                    var c = GetPixel((int)((long)x * Width / width), sy);
                    int o = (y * width + x) * 4;
                    rgba[o] = c.R; rgba[o + 1] = c.G; rgba[o + 2] = c.B; rgba[o + 3] = c.A;
                }
            }
            new StbImageWriteSharp.ImageWriter().WritePng(rgba, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
        }
    }
}
