// Stand-in for the phone ad SDK (Microsoft.Advertising, Microsoft.Advertising.Mobile.Xna): ads
// are only placed and removed; nothing is fetched or shown (no network). The phone host hears
// (HostOutput) where a banner is placed and when they go.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Microsoft.Advertising
{
    public partial class AdErrorEventArgs : EventArgs
    {
        public Exception Error { get; private set; }
    }
}

namespace Microsoft.Advertising.Mobile.Xna
{
    /// <summary>One banner placed on the game screen.</summary>
    public partial class DrawableAd
    {
        internal DrawableAd() { }

        public event EventHandler<Microsoft.Advertising.AdErrorEventArgs> ErrorOccurred;
    }

    /// <summary>The game's ads: created, updated, drawn and removed by the page.</summary>
    public partial class AdComponent
    {
        private readonly List<DrawableAd> _ads = new List<DrawableAd>();

        private AdComponent() { }

        public static AdComponent Current { get; private set; }

        public static void Initialize(string applicationId)
        {
            Current = new AdComponent();
        }

        public DrawableAd CreateAd(string adUnitId, Rectangle displayRectangle)
        {
            var ad = new DrawableAd();
            _ads.Add(ad);
            Microsoft.Phone.Controls.HostOutput.WriteLine("[ad] banner at " + displayRectangle.X + "," + displayRectangle.Y
                + " " + displayRectangle.Width + "x" + displayRectangle.Height);
            return ad;
        }

        public void RemoveAll()
        {
            if (_ads.Count > 0) Microsoft.Phone.Controls.HostOutput.WriteLine("[ad] banners removed");
            _ads.Clear();
        }

        public void Update(TimeSpan elapsedTime)
        {
        }

        public void Draw()
        {
        }
    }
}
