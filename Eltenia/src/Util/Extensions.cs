/*
 * Two extension helpers: one turns a bool into "on" or "off", the other folds the detailed page
 * orientations into plain Landscape or Portrait.
 */
using Microsoft.Phone.Shell;
using Microsoft.Phone.Controls;

namespace Eltenia.Util
{
    //
    // Custom extensions.
    //
    public static class Extensions
    {
        public static string ToOnOffString(this bool boolean)
        {
            if (!boolean)
            {
                return "off";
            }

            return "on";
        }

        public static PageOrientation ToShort(this PageOrientation pageOrientation)
        {
            switch (pageOrientation)
            {
                // Plain Landscape and Portrait map to themselves, so calling ToShort twice gives
                // the same result.
                case PageOrientation.Landscape:
                case PageOrientation.LandscapeLeft:
                case PageOrientation.LandscapeRight:
                    return PageOrientation.Landscape;
                case PageOrientation.Portrait:
                case PageOrientation.PortraitUp:
                case PageOrientation.PortraitDown:
                    return PageOrientation.Portrait;
            }
            // Any value not listed above, None included, falls through to None.
            return PageOrientation.None;
        }
    }
}
