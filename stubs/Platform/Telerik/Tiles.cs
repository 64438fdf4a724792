// Stand-in for the Telerik tile helpers and interaction effects (Telerik.Windows.Controls):
// LiveTileHelper forwards to the phone's start-screen tiles (Microsoft.Phone.Shell.ShellTile);
// InteractionEffectManager only keeps the element types that would get the tilt effect.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Phone.Shell;

namespace Telerik.Windows.Controls
{
    /// <summary>Tile data for LiveTileHelper; it carries what a standard tile does.</summary>
    public partial class RadExtendedTileData : StandardTileData
    {
    }

    public static partial class LiveTileHelper
    {
        /// <summary>Updates the tile that opens <paramref name="navigationUri"/>, or creates it.</summary>
        public static void CreateOrUpdateTile(RadExtendedTileData data, Uri navigationUri)
        {
            ShellTile tile = ShellTile.ActiveTiles.FirstOrDefault(t => t.NavigationUri == navigationUri);
            if (tile == null) ShellTile.Create(navigationUri, data);
            else tile.Update(data);
        }
    }

    public static partial class InteractionEffectManager
    {
        private static readonly List<Type> _allowedTypes = new List<Type>();

        /// <summary>Element types that show the press effect (no effect is drawn here).</summary>
        public static IList<Type> AllowedTypes { get { return _allowedTypes; } }
    }
}
