// Stand-in for the phone SDK's shell (Microsoft.Phone.Shell): the system tray flag, the page's
// application bar with its buttons and menu items, the application service that raises the
// app's lifetime events (the phone host raises them), and the start-screen tiles, which are kept in
// a file in the app's isolated storage ("Shared/ShellTiles.json") so they outlive a run.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text.Json;
using System.Windows;
using Microsoft.Phone.Controls;

namespace Microsoft.Phone.Shell
{
    public static class SystemTray
    {
        public static void SetIsVisible(DependencyObject element, bool isVisible) { element.SetValue("SystemTray.IsVisible", isVisible); }
    }

    public enum ApplicationBarMode { Default, Minimized }

    public partial class ApplicationBar
    {
        public ApplicationBar()
        {
            // These lists take any number of entries here, unlike the phone's application bar,
            // which allows at most four icon buttons and rejects more.
            Buttons = new List<object>();
            MenuItems = new List<object>();
            IsVisible = true;
            Opacity = 1.0;
        }

        /// <summary>ApplicationBarIconButton items.</summary>
        public IList<object> Buttons { get; private set; }
        /// <summary>ApplicationBarMenuItem items.</summary>
        public IList<object> MenuItems { get; private set; }

        public bool IsVisible { get; set; }
        public double Opacity { get; set; }
        public ApplicationBarMode Mode { get; set; }
    }

    public partial class ApplicationBarMenuItem
    {
        public ApplicationBarMenuItem() { IsEnabled = true; }
        public ApplicationBarMenuItem(string text) : this() { Text = text; }

        public string Text { get; set; }
        public bool IsEnabled { get; set; }

        public event EventHandler Click;

        /// <summary>A tap on the item (the phone host calls it); nothing happens when disabled.</summary>
        public bool RaiseClick()
        {
            if (!IsEnabled) return false;
            if (Click != null) Click(this, EventArgs.Empty);
            return true;
        }
    }

    public partial class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public ApplicationBarIconButton(Uri iconUri) { IconUri = iconUri; }

        public Uri IconUri { get; set; }
    }

    public enum IdleDetectionMode { Enabled, Disabled }

    public partial class LaunchingEventArgs : EventArgs { }

    public partial class ActivatedEventArgs : EventArgs
    {
        public ActivatedEventArgs(bool isApplicationInstancePreserved) { IsApplicationInstancePreserved = isApplicationInstancePreserved; }

        /// <summary>True when the app was only paused (its pages and objects are still there).</summary>
        public bool IsApplicationInstancePreserved { get; private set; }
    }

    public partial class DeactivatedEventArgs : EventArgs { }

    public partial class ClosingEventArgs : EventArgs { }

    /// <summary>The app's lifetime object (placed in App.xaml); the phone host raises its events.</summary>
    public partial class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        public void RaiseLaunching()
        {
            if (Launching != null) Launching(this, new LaunchingEventArgs());
        }

        public void RaiseActivated(bool isApplicationInstancePreserved)
        {
            if (Activated != null) Activated(this, new ActivatedEventArgs(isApplicationInstancePreserved));
        }

        public void RaiseDeactivated()
        {
            if (Deactivated != null) Deactivated(this, new DeactivatedEventArgs());
        }

        public void RaiseClosing()
        {
            if (Closing != null) Closing(this, new ClosingEventArgs());
        }
    }

    public abstract partial class ShellTileData
    {
        public string Title { get; set; }
    }

    public partial class StandardTileData : ShellTileData
    {
        /// <summary>
        /// The phone's StandardTileData also carries Count, BackTitle, BackContent and
        /// BackBackgroundImage; this stub stores only Title and BackgroundImage.
        /// </summary>
        public Uri BackgroundImage { get; set; }
    }

    /// <summary>
    /// A start-screen tile. The first of ActiveTiles is the app's own tile ("/"), the others were
    /// pinned by the app. Every read and change goes to the tiles file, so tiles outlive a run.
    /// </summary>
    public partial class ShellTile
    {
        public const string TilesFile = "Shared/ShellTiles.json";
        private static readonly object _lock = new object();

        private ShellTile(TileRecord record) { Record = record; }

        internal TileRecord Record { get; private set; }

        public Uri NavigationUri { get { return new Uri(Record.Uri, UriKind.Relative); } }

        public static IEnumerable<ShellTile> ActiveTiles
        {
            get { lock (_lock) { return Load().Select(r => new ShellTile(r)).ToList(); } }
        }

        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            if (navigationUri == null) throw new ArgumentNullException("navigationUri");
            string uri = navigationUri.OriginalString;
            if (navigationUri.IsAbsoluteUri || !uri.StartsWith("/") || uri == "/")
                throw new ArgumentException("A secondary tile needs a relative URI of a page: " + uri);
            lock (_lock)
            {
                List<TileRecord> tiles = Load();
                if (tiles.Any(t => t.Uri == uri)) throw new InvalidOperationException("Tiles can only be created once for the same NavigationUri.");
                var record = new TileRecord { Uri = uri };
                record.Apply(initialData);
                tiles.Add(record);
                Save(tiles);
            }
            // Pinning here only records the tile and writes a line, and the app keeps running; on
            // the phone, creating a secondary tile sends the user to the start screen and
            // deactivates the app.
            HostOutput.WriteLine("[start] tile pinned: " + uri);
        }

        public void Update(ShellTileData data)
        {
            lock (_lock)
            {
                List<TileRecord> tiles = Load();
                TileRecord stored = tiles.FirstOrDefault(t => t.Uri == Record.Uri);
                if (stored == null) return;
                stored.Apply(data);
                Save(tiles);
                Record = stored;
            }
        }

        public void Delete()
        {
            if (Record.Uri == "/") throw new InvalidOperationException("The application tile cannot be deleted.");
            lock (_lock)
            {
                List<TileRecord> tiles = Load();
                tiles.RemoveAll(t => t.Uri == Record.Uri);
                Save(tiles);
            }
            HostOutput.WriteLine("[start] tile removed: " + Record.Uri);
        }

        public override string ToString()
        {
            return Record.Uri + (string.IsNullOrEmpty(Record.Title) ? "" : " \"" + Record.Title + "\"")
                + (Record.BackgroundImage == null ? "" : " image=" + Record.BackgroundImage);
        }

        private static List<TileRecord> Load()
        {
            List<TileRecord> tiles = null;
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(TilesFile))
                {
                    using (var stream = store.OpenFile(TilesFile, FileMode.Open, FileAccess.Read))
                    using (var reader = new StreamReader(stream))
                    {
                        string json = reader.ReadToEnd();
                        try { tiles = JsonSerializer.Deserialize<List<TileRecord>>(json); } catch (JsonException) { }
                    }
                }
            }
            tiles = tiles ?? new List<TileRecord>();
            if (!tiles.Any(t => t.Uri == "/")) tiles.Insert(0, new TileRecord { Uri = "/" });
            return tiles;
        }

        private static void Save(List<TileRecord> tiles)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.DirectoryExists("Shared")) store.CreateDirectory("Shared");
                using (var stream = store.OpenFile(TilesFile, FileMode.Create, FileAccess.Write))
                using (var writer = new StreamWriter(stream))
                {
                    writer.Write(JsonSerializer.Serialize(tiles));
                }
            }
        }

        internal sealed class TileRecord
        {
            public string Uri { get; set; }
            public string Title { get; set; }
            public string BackgroundImage { get; set; }

            // Like the phone, a value left unset (null) in the data keeps the tile's current one.
            public void Apply(ShellTileData data)
            {
                if (data == null) return;
                if (data.Title != null) Title = data.Title;
                StandardTileData standard = data as StandardTileData;
                if (standard == null) return;
                if (standard.BackgroundImage != null) BackgroundImage = standard.BackgroundImage.OriginalString;
            }
        }
    }
}
