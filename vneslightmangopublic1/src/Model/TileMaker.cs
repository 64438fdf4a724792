/*
 * Builds phone start-screen tiles that reopen GamePage for one game, keyed by a relative Uri
 * holding the entry's Index. CreateSecondary finds any existing tile with that Uri and either
 * updates it or creates a new one, using a rendered thumbnail image when the entry has one.
 * DeleteSecondary removes the tile, and both methods set the entry's IsPinned flag.
 * CheckIfUnpinned compares the IsPinned flags with the shell's active tiles and clears the flags
 * of tiles removed outside the app. The static constructor registers PNG codecs before any image
 * is encoded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Phone.Shell;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows;
using ImageTools.IO;
using ImageTools.IO.Png;
using ImageTools;
using System.IO.IsolatedStorage;
using System.IO;

namespace vneslightmangopublic1.Model
{
    /// <summary>
    /// Creates, updates and removes the pinned secondary tiles for games.
    /// </summary>
    public class TileMaker
    {

        /// <summary>
        /// This is the tile navigation Uri, where {0} becomes the entry's Index; index 7 gives
        /// /GamePage.xaml?index=7. Every method here rebuilds the Uri from this format to match
        /// tiles, so it must stay the same between pinning and lookup.
        /// </summary>
        public const string PinnedUri = "/GamePage.xaml?index={0}";

        /// <summary>
        /// Registers the PNG decoder and encoder with ImageTools once, before the first use of any
        /// TileMaker member, so the PNG handling in CreateFrontTile has codecs available.
        /// </summary>
        static TileMaker()
        {
            Decoders.AddDecoder<PngDecoder>();
            Encoders.AddEncoder<PngEncoder>();
        }

        /// <summary>
        /// Passes a default extended tile data object and the game's Uri to
        /// LiveTileHelper.CreateOrUpdateTile. It returns true without changing IsPinned or looking
        /// for an existing tile itself.
        /// </summary>
        public static bool CreateSecondaryEx(DB.NesEntry entry)
        {
            var tilePinUri = new Uri(String.Format(PinnedUri, entry.Index), UriKind.Relative);

            var extendedTileData = new Telerik.Windows.Controls.RadExtendedTileData();

            Telerik.Windows.Controls.LiveTileHelper.CreateOrUpdateTile(extendedTileData, tilePinUri);

            return true;
        }

        public static bool CreateSecondary(DB.NesEntry entry)
        {

            var tilePinUri = new Uri(String.Format(PinnedUri, entry.Index), UriKind.Relative);
            // Compares Uris against each active tile to find an earlier pin for this index; null
            // means no such tile exists.
            ShellTile tileToFind = ShellTile.ActiveTiles.Where(n => n.NavigationUri == tilePinUri).FirstOrDefault();
            
            StandardTileData tileData = new StandardTileData();
                        
            // With a thumbnail, the tile image is rendered to a file first, and Title stays unset
            // because the name is drawn into the image. Without one, a packaged icon plus the
            // ShortName title is used.
            if (entry.HasThumbnail)
            {
                CreateFrontTile(entry);
                // This must match the file written by CreateFrontTile. The isostore scheme points
                // the shell at the app's Shared/ShellContent folder, which is where tile images
                // have to be stored.
                tileData.BackgroundImage = new Uri("isostore:/Shared/ShellContent/" + entry.ShortName + "_tile_front.png", UriKind.Absolute);
            }
            else
            {
                tileData.BackgroundImage = new Uri("Icons/IconNormalSecondaryTile2.png", UriKind.Relative);
                tileData.Title = entry.ShortName;
            }

            // A new pin calls Create and an existing one calls Update, so pinning twice changes
            // the tile instead of adding a second one.
            if (tileToFind == null)
            {
                ShellTile.Create(tilePinUri, tileData);
            }

            else
            {
                tileToFind.Update(tileData);
                
            }
            // The assignment sets IsPinned and also yields true as the return value.
            return entry.IsPinned = true;



        }


        /// <summary>
        /// Renders a 173 by 173 image made of a 133-pixel row and a 40-pixel row. The thumbnail
        /// fills the full width and the top 133 pixels, and the ShortName is drawn in white theme
        /// font in the bottom row. The result is saved as a PNG under Shared/ShellContent.
        /// </summary>
        private static void CreateFrontTile(DB.NesEntry entry)
        {
            Grid grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(133) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(40) });

            var thumb = entry.Thumbnail;
            // A width of 133 + 40 = 173 matches the grid width; with Stretch.Fill, the thumbnail
            // is scaled to 173 by 133 whatever its aspect ratio.
            System.Windows.Controls.Image image = new System.Windows.Controls.Image() { Source=thumb, Stretch = Stretch.Fill, Width=133+40, Height = 133, VerticalAlignment=System.Windows.VerticalAlignment.Top};
            Grid.SetRowSpan(image, 2);
            Grid.SetRow(image, 0);


            TextBlock text = new TextBlock()
            {
                TextWrapping = TextWrapping.NoWrap,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = new SolidColorBrush(Colors.White),
                Margin = new Thickness(4),
                Text = entry.ShortName,
                FontFamily = Application.Current.Resources["PhoneFontFamilySemiBold"] as FontFamily,
                FontSize = (double)Application.Current.Resources["PhoneFontSizeMedium"],
            };
            Grid.SetRow(text, 1);


            grid.Children.Add(image);
            grid.Children.Add(text);

            // The grid is never added to the visual tree, so Measure and Arrange are called
            // directly to give the children sizes and positions before Render draws them.
            grid.Measure(new Size(133 + 40, 173));
            grid.Arrange(new Rect(0, 0, 133 + 40, 173));
            grid.UpdateLayout();

            WriteableBitmap wb = new WriteableBitmap(133 + 40, 173);
            // A null transform renders the grid at the origin, and Invalidate makes the bitmap's
            // pixels reflect that render.
            wb.Render(grid, null);
            wb.Invalidate();
            //Now to write it to the isolated store.

            var extendedImage = new ExtendedImage(wb.ToImage());

            // The file name comes from ShortName, the same name CreateSecondary uses in its
            // isostore Uri, so entries with equal ShortName share one file.
            var fileToSave = Path.Combine("Shared/ShellContent/", entry.ShortName + "_tile_front.png");

            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Creates the folder on first use so that OpenFile has a directory to write into.
                if (!store.DirectoryExists("Shared/ShellContent/"))
                {
                    store.CreateDirectory("Shared/ShellContent/");
                }

                // FileMode.Create replaces any existing image with this name, so pinning again
                // writes a fresh tile image.
                using (var fileStream = store.OpenFile(fileToSave, FileMode.Create, FileAccess.Write))
                {
                    var pngEncoder = new PngEncoder();
                    pngEncoder.Encode(extendedImage, fileStream);
                }
            }

        }




        /// <summary>
        /// Deletes the tile only if one with the game's Uri exists, but always clears IsPinned, so
        /// the flag ends up false either way.
        /// </summary>
        public static void DeleteSecondary(DB.NesEntry entry)
        {
            var tilePinUri = new Uri(String.Format(PinnedUri, entry.Index), UriKind.Relative);
            ShellTile tileToFind = ShellTile.ActiveTiles.Where(n => n.NavigationUri == tilePinUri).FirstOrDefault();

            if (tileToFind != null)
            {
                tileToFind.Delete();
            }

            entry.IsPinned = false;
        }

        /// <summary>
        /// We're going to use this to sync the Pinned button on the GamePage Appbar with isolated storage's list of tiles.
        /// We got unhooked because a user just deleted the tile.
        /// </summary>
        /// <param name="entries"></param>
        public static void CheckIfUnpinned(IEnumerable<DB.NesEntry> entries)
        {
            // Takes a snapshot of all active tile Uris once, so every entry is tested against the
            // same list.
            var tiles = ShellTile.ActiveTiles.Select(n => n.NavigationUri).ToList();

            var unpinned = new List<DB.NesEntry>();

            foreach (DB.NesEntry entry in entries)
            {
                var tilePinUri = new Uri(String.Format(PinnedUri, entry.Index), UriKind.Relative);
                // Only entries flagged as pinned whose Uri is missing are changed; entries that
                // are pinned and present, or never pinned, are left alone.
                if (entry.IsPinned && !tiles.Contains(tilePinUri))
                {
                    entry.IsPinned = false;
                    unpinned.Add(entry);
                }
            }
            // The cache is refreshed only when at least one flag changed, and the whole entries
            // sequence, not only the changed entries, is passed to RefreshRange.
            if (unpinned.Count > 0)
            {
                App.Locator.NESEntriesCache.RefreshRange(entries);
            }
        }
    }
}
