/*
 * Serves the NES entry list from the locator's shared database cache, plus a recently-played list,
 * and carries out pin, unpin, add and remove on entries. LoadData has to run first, because it
 * assigns _cache and _recentlyPlayed, and the IsLoaded flag keeps it to a single run. The
 * recently-played list is rebuilt from a comma-separated string of entry indexes kept in the app
 * settings. Changes to entries go back through the cache's Refresh, Add and Remove.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using Telerik.Windows.Data;
using vneslightmangopublic1.DB;


using Telerik.Windows.Controls;
using vneslightmangopublic1.ViewModel;
using Microsoft.Phone.Shell;
using vneslightmangopublic1.Controls;

namespace vneslightmangopublic1.Model {
    public class NESItemDataService : INESItemDataService {


        #region Fields
        /// <summary>
        /// {0} takes the entry's Index, so a tile opens that game's page.
        /// </summary>
        public const string PinnedUri = "/GamePage.xaml?index={0}";

        private DatabaseCache<NesEntry> _cache;
        private RecentlyPlayedCollection _recentlyPlayed;

        #endregion


        #region Properties
        public bool IsLoaded { get; set; }

        public ObservableCollection<NesEntry> Data { get { return _cache.DataCollection; } }
        public ObservableCollection<NesEntry> Recent { get { return _recentlyPlayed.Data; } }


        public DataDescriptor Groups() {
            var descriptor = new GenericGroupDescriptor<NesEntry, string>();
            // Groups entries by the lowercase first character of FileName, e.g. "Zelda.nes" goes
            // under "z", so every FileName must hold at least one character.
            descriptor.KeySelector = (item) => item.FileName.ToLowerInvariant().Substring(0, 1);
            return descriptor;

        }
    #endregion



        #region Functions
        public void LoadData() {

            if (!IsLoaded) {
                // The flag is set before any work, so later calls return at once.
                IsLoaded = true;
                _cache = App.Locator.NESEntriesCache;

                // This depends on _cache, which is assigned on the line above.
                FixUnpinnedItems();
                string rawRecent = App.Locator.AppSettingsCache.Data.RecentlyPlayedList;
                if (!string.IsNullOrEmpty(rawRecent)) {
                    // The restoring constructor looks up each stored index with GetEntry and
                    // silently drops indexes that no longer match an entry.
                    _recentlyPlayed = new RecentlyPlayedCollection(rawRecent);
                } else {
                    _recentlyPlayed = new RecentlyPlayedCollection(6);
                }


                // Comes last because it reads _recentlyPlayed, which is built just above.
                CreateSmallThumbnails();


            }
        }


        public void FixUnpinnedItems() {
            // Only pinned entries go to TileMaker, and nothing is called when none are pinned; App
            // also calls this on launch and when it resumes with its instance kept.
            var items = _cache.DataCollection.Where(n => n.IsPinned).ToList();
            if (items.Count > 0) {
                TileMaker.CheckIfUnpinned(items);

            }

        }

        private void CreateSmallThumbnails() {

            var thumbnails = from n in _cache.DataCollection
                             where n.HasThumbnail
                             select n;

            foreach (var n in thumbnails) {
                // BackgroundCreation decodes the bitmap off the UI thread. Every entry with a
                // thumbnail gets the small image, and only recent entries get the full-size one
                // below.
                n.SmallThumbnail = ThumbnailMaker.Get(n.FullSmallThumbnailPath, BitmapCreateOptions.BackgroundCreation);

            }


            foreach (var n in _recentlyPlayed.Data) {
                if (n.HasThumbnail) {
                    n.Thumbnail = ThumbnailMaker.Get(n.FullThumbnailPath, BitmapCreateOptions.BackgroundCreation);

                }
            }
        }

        public NesEntry GetEntry(int index) {
            // Matches on the entry's Index property, not its position in Data, and returns null
            // when no entry has that index.
            return (from n in Data
                    where n.Index == index
                    select n).FirstOrDefault();
        }


        public void PinEntry(int index) {
            // -1 stands for no selection.
            if (index == -1)
                return;
            var item = GetEntry(index);
            // The entry is refreshed only when TileMaker reports that the tile was created.
            if (TileMaker.CreateSecondary(item)) {
                RefreshEntry(item);
            }


        }
        public void SaveRecentList() {
            _recentlyPlayed.Save(true);
        }
        public void UnPinEntry(int index) {
            UnPinEntry(GetEntry(index));

        }
        public void UnPinEntry(NesEntry entry) {
            TileMaker.DeleteSecondary(entry);
            RefreshEntry(entry);
        }
        public void RefreshEntry(int index) {

            RefreshEntry(GetEntry(index));
        }
        public void RefreshEntry(NesEntry entry) {
            _cache.Refresh(entry, true);


        }
        public void AddEntry(NesEntry entry) {
            _cache.Add(entry);
        }
        public void AddRecentlyPlayed(NesEntry entry) {
            _recentlyPlayed.AddOrUpdate(entry);
        }

        /// <summary>
        /// The index must match an entry, because item is used without a null check. The tile is
        /// removed while the entry is still cached, then the entry leaves the cache and the recent
        /// list, and item.Delete runs last.
        /// </summary>
        public void RemoveEntry(int index) {
            if (index == -1)
                return;
            var item = GetEntry(index);
            if (item.IsPinned) {
                UnPinEntry(index);
            }
            _cache.Remove(item);
           
            if (Recent.Contains(item)) {
                // Recent is the raw ObservableCollection, so IsDirty is not set here, and the list
                // is saved directly instead.
                Recent.Remove(item);
                SaveRecentList();
            }
            item.Delete(true);

        }
        #endregion




    }
}
