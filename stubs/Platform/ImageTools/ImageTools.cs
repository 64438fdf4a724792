// Stand-in for the ImageTools imaging library (ImageTools, ImageTools.IO, ImageTools.IO.Png):
// an ExtendedImage holding RGBA pixels taken from a WriteableBitmap, the encoder/decoder
// registration (which keeps nothing), and a PNG encoder that writes a real PNG through
// StbImageWriteSharp.
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace ImageTools
{
    /// <summary>An image as straight (not premultiplied) RGBA bytes, row by row.</summary>
    public partial class ExtendedImage
    {
        public ExtendedImage(int width, int height)
        {
            PixelWidth = width;
            PixelHeight = height;
            Pixels = new byte[width * height * 4];
        }

        /// <summary>A copy of <paramref name="other"/>.</summary>
        public ExtendedImage(ExtendedImage other)
            : this(other.PixelWidth, other.PixelHeight)
        {
            Buffer.BlockCopy(other.Pixels, 0, Pixels, 0, Pixels.Length);
        }

        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }
        public byte[] Pixels { get; private set; }
    }

    public static partial class ImageExtensions
    {
        /// <summary>The bitmap's pixels (premultiplied ARGB ints) as an RGBA image.</summary>
        public static ExtendedImage ToImage(this WriteableBitmap bitmap)
        {
            var image = new ExtendedImage(bitmap.PixelWidth, bitmap.PixelHeight);
            int[] source = bitmap.Pixels;
            byte[] target = image.Pixels;
            for (int i = 0; i < source.Length && i * 4 < target.Length; i++)
            {
                int argb = source[i];
                int a = (argb >> 24) & 0xFF, r = (argb >> 16) & 0xFF, g = (argb >> 8) & 0xFF, b = argb & 0xFF;
                if (a > 0 && a < 255)
                {
                    r = Math.Min(255, r * 255 / a);
                    g = Math.Min(255, g * 255 / a);
                    b = Math.Min(255, b * 255 / a);
                }
                target[i * 4] = (byte)r;
                target[i * 4 + 1] = (byte)g;
                target[i * 4 + 2] = (byte)b;
                target[i * 4 + 3] = (byte)a;
            }
            return image;
        }
    }
}

namespace ImageTools.IO
{
    public partial interface IImageEncoder
    {
    }

    public partial interface IImageDecoder
    {
    }

    /// <summary>Where the app registers its encoders; nothing reads them, so none is kept.</summary>
    public static partial class Encoders
    {
        public static void AddEncoder<TEncoder>() where TEncoder : IImageEncoder, new()
        {
        }
    }

    /// <summary>Where the app registers its decoders; nothing reads them, so none is kept.</summary>
    public static partial class Decoders
    {
        public static void AddDecoder<TDecoder>() where TDecoder : IImageDecoder, new()
        {
        }
    }
}

namespace ImageTools.IO.Png
{
    public partial class PngEncoder : IImageEncoder
    {
        /// <summary>Writes <paramref name="image"/> to <paramref name="stream"/> as an RGBA PNG.</summary>
        public void Encode(ExtendedImage image, Stream stream)
        {
            new StbImageWriteSharp.ImageWriter().WritePng(image.Pixels, image.PixelWidth, image.PixelHeight,
                StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
        }
    }

    /// <summary>Registered by the app; nothing here reads PNG files through it.</summary>
    public partial class PngDecoder : IImageDecoder
    {
    }
}
