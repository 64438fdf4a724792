/*
 * Design-time INESItemDataService that serves ten fixed game titles and leaves most other members
 * as no-ops. LoadData fills Data once and then derives Recent from it. Groups buckets entries by
 * the first letter of their file name.
 */
using System;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;
using vneslightmangopublic1.Model;
using vneslightmangopublic1.DB;
using Telerik.Windows.Data;

namespace vneslightmangopublic1.Design
{
    public class NESItemDataService : INESItemDataService
    {
        public bool IsLoaded
        {
            get;
            set;
        }

        public ObservableCollection<NesEntry> Data
        {
            get;
            set;
        }

        public ObservableCollection<NesEntry> Recent
        {
            get;
            set;
        }

        /// <summary>
        /// Does nothing, so Recent changes only when RefreshRecent rebuilds it.
        /// </summary>
        public void AddRecentlyPlayed(NesEntry entry)
        {
            // Intentionally left blank.
        }

        public void RefreshRecent()
        {


            // Recent becomes the first six entries of Data, or all of them when there are six or
            // fewer. With the ten test titles that gives six. Data must already be set, so call
            // LoadData first.
            if (Data.Count > 6)
            {
                Recent = new ObservableCollection<NesEntry>(Data.Take(6));
            }
            else
            {
                Recent = new ObservableCollection<NesEntry>(Data);
            }
        }

        public void LoadData()
        {
            // The IsLoaded guard turns repeat calls into no-ops, so Data and Recent are not
            // replaced.
            if (!IsLoaded)
            {
                var testData = new[] { "Battle Kid", "Donkey Kong", "Super Mario Bros 3", 
                "Kid Icarus", "Contra", "Contra II", "Contra III", 
                "Duck Tales", "Dr. Mario", "Super Bat puncher" };

                Data = new ObservableCollection<NesEntry>();
                foreach (var item in testData)
                {
                    // Every entry gets Index 0, so entries can't be told apart by index.
                    Data.Add(new NesEntry()
                    {
                        FileName = item + ".nes",
                        Index = 0
                    });
                }

                // Recent is a new collection, not a live view, so it has to be rebuilt after Data
                // is filled.
                RefreshRecent();

                IsLoaded = true;
            }
        }

        public DataDescriptor Groups()
        {
            // For example, "Battle Kid.nes" maps to "b", and "Donkey Kong.nes" and "Dr. Mario.nes"
            // both map to "d". Lowercasing puts upper- and lower-case names in the same bucket.
            return new GenericGroupDescriptor<NesEntry, string>() { KeySelector = item => item.FileName.ToLowerInvariant().Substring(0, 1) };
        }

        public void SaveRecentList()
        {
        }

        public void RefreshEntry(NesEntry entry)
        {


        }

        public NesEntry GetEntry(int index)
        {
            // Returns null for every index, so callers must handle a missing entry.
            return null;

        }

        public void AddEntry(NesEntry entry)
        {
        }

        public void PinEntry(int index)
        {

        }

        public void UnPinEntry(int index)
        {

        }

        public void FixUnpinnedItems()
        {

        }

        public void RemoveEntry(int index)
        {

        }
    }
}
