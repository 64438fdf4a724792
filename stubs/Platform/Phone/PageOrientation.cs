// Stand-in for the phone SDK's page orientation values (Microsoft.Phone.Controls.PageOrientation).
namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// Orientation values and the orientation-change argument, as plain data only.
    /// </summary>
    [System.Flags]
    public enum PageOrientation
    {
        None = 0,
        Portrait = 1,
        Landscape = 2,
        PortraitUp = 5,
        PortraitDown = 9,
        LandscapeLeft = 18,
        LandscapeRight = 34
    }

    /// <summary>The orientations a page accepts.</summary>
    public enum SupportedPageOrientation
    {
        Portrait = 1,
        Landscape = 2,
        PortraitOrLandscape = 3
    }

    public partial class OrientationChangedEventArgs : System.EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation) { Orientation = orientation; }

        public PageOrientation Orientation { get; private set; }
    }
}
