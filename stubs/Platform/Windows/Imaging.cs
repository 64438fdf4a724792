// Stand-in for the phone UI runtime's bitmaps (System.Windows.Media.Imaging): BitmapImage keeps
// its URI (and reads a PNG's size from the header of the bytes it is given); WriteableBitmap
// holds its pixels. Rendering is not rebuilt: Render leaves the pixels blank.
using System;
using System.IO;

namespace System.Windows.Media.Imaging
{
    [Flags]
    public enum BitmapCreateOptions { None = 0, BackgroundCreation = 16 }

    public partial class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }

        /// <summary>Reads the whole stream (so it may be closed after); a PNG's header gives the size.</summary>
        public void SetSource(Stream streamSource)
        {
            var copy = new MemoryStream();
            streamSource.CopyTo(copy);
            byte[] d = copy.ToArray();
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == (byte)'P' && d[2] == (byte)'N' && d[3] == (byte)'G')
            {
                PixelWidth = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                PixelHeight = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
            }
        }
    }

    public partial class BitmapImage : BitmapSource
    {
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }

        public Uri UriSource { get { return Get<Uri>(); } set { Set(value); } }
        public BitmapCreateOptions CreateOptions { get { return Get<BitmapCreateOptions>(); } set { Set(value); } }
    }

    public partial class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = new int[pixelWidth * pixelHeight];
        }

        /// <summary>Premultiplied ARGB pixels, row by row.</summary>
        public int[] Pixels { get; private set; }

        /// <summary>Drawing an element is not rebuilt: the pixels stay as they are (blank).</summary>
        public void Render(UIElement element, Transform transform) { }

        public void Invalidate() { RaisePropertyChanged("Pixels"); }
    }
}
