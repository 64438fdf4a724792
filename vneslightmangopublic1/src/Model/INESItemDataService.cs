/*
 * Contract for the game-list service. It loads NesEntry items into a full observable list and a
 * recent list, gets, adds and removes entries by index, tracks pinning, saves the recent list and
 * returns a grouping descriptor.
 */
using vneslightmangopublic1.DB;
using System.Collections.ObjectModel;
using Telerik.Windows.Data;

namespace vneslightmangopublic1.Model
{
    public interface INESItemDataService
    {
        bool IsLoaded { get; set; }
        void LoadData();
        ObservableCollection<NesEntry> Data { get; }
        ObservableCollection<NesEntry> Recent { get; }
        void AddEntry(NesEntry nesEntry);
        void RemoveEntry(int index);
        NesEntry GetEntry(int index);
        void AddRecentlyPlayed(DB.NesEntry entry);
        void RefreshEntry(NesEntry entry);
        void SaveRecentList();
        DataDescriptor Groups();
        void UnPinEntry(int index);
        void PinEntry(int index);
        void FixUnpinnedItems();
    }
}
