/*
 * Keeps recently played entries newest first, up to Max, and converts them to and from a
 * comma-separated string of entry indexes kept in the app settings cache. Every change sets
 * IsDirty. Save writes the string into the settings cache and can also commit it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using vneslightmangopublic1.DB;
using vneslightmangopublic1.Controls;
namespace vneslightmangopublic1.Model
{
    public class RecentlyPlayedCollection {

        public ObservableCollection<NesEntry> Data { get; private set; }
        public int Max { get; private set; }
        public bool IsDirty { get; private set; }
        public RecentlyPlayedCollection(int max = 6) {
            Max = max;
            Data = new ObservableCollection<NesEntry>();
        }

        /// <summary>
        /// This constructor always fixes Max at 6.
        /// </summary>
        public RecentlyPlayedCollection(string data)
            : this(6)
        {
            FromDataString(data);
        }
        private void FromDataString(string data) {
            // int.Parse throws on any piece that isn't a number, so an empty string fails too, and
            // LoadData passes only non-empty strings. For example, "3,7" yields entries 3 and 7 in
            // that order.
            var splitString = data.Split(',');
            var nums = from n in splitString
                       select int.Parse(n);
            var indexes = nums.ToArray();

            var dataService = App.Locator.NESItem.NESItemDataService;
            foreach (var n in indexes) {
                NesEntry entry = dataService.GetEntry(n);
                if (entry != null) {
                    Data.Add(entry);
                }
            }
        }
        public void AddOrUpdate(NesEntry item) {
            IsDirty = true;
            // An entry already in the list moves to the front and its Thumbnail is cleared. Taking
            // it out first means re-adding it never evicts another entry.
            if (Data.Contains(item)) {
                item.Thumbnail = null;
                Data.Remove(item);
            }
            if (Data.Count >= Max) {
                // With Max 6 and six entries, the entry at position 5 is dropped and the new one
                // goes in at 0, so Count stays 6.
                Data.RemoveAt(Max - 1);
            }
            Data.Insert(0, item);

        }
        public bool Contains(NesEntry item) {
            return Data.Contains(item);
        }
        public void Remove(NesEntry item) {
            if (Contains(item)) {
                IsDirty = true;
                Data.Remove(item);
            }
        }
        public void Clear() {
            Data.Clear();
            IsDirty = true;
        }

        public void Save(bool commit = true) {
            var settingsCache = App.Locator.AppSettingsCache;
            settingsCache.Data.RecentlyPlayedList = ToString();
            // With commit false the string is only staged in the settings cache, not saved.
            if (commit) {
                settingsCache.Save();
            }
        }
        public override string ToString() {
            if (Data.Count > 0) {
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < Data.Count; i++) {
                    // No trailing comma, e.g. indexes 4, 9, 2 give "4,9,2". An empty list gives an
                    // empty string, which LoadData treats as no saved list.
                    if (i == Data.Count - 1) {
                        builder.Append(Data[i].Index);
                    } else {
                        builder.Append(Data[i].Index + ",");
                    }

                }
                return builder.ToString();
            } else {
                return string.Empty;
            }
        }
    }
}
