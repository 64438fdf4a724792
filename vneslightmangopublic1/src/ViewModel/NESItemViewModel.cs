/*
 * View model for the list of NES entries that exposes MVVM Light commands for navigation and for
 * adding, removing, pinning and unpinning entries. The index-taking commands pass their argument
 * straight to the data service or NavigationHelper, while the Menu variants act on
 * RecentSelectedIndex instead. UpdateCurrentItem has to run first to set that index and load
 * RecentSelectedItem, so a menu command works on the entry last passed to it.
 */
using System.Data.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using vneslightmangopublic1.Model;

namespace vneslightmangopublic1.ViewModel
{
    public class NESItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Set only by the constructor, and every command built there calls into this instance.
        /// </summary>
        public INESItemDataService NESItemDataService { get; private set; }

        // Commands
        public RelayCommand<int> GamePageNavigation { get; private set; }
        public RelayCommand DetailsPageNavigationMenu { get; private set; }
        public RelayCommand<DB.NesEntry> AddEntry { get; private set; }
        public RelayCommand<int> RemoveEntry { get; private set; }
        public RelayCommand RemoveEntryMenu { get; private set; }
        public RelayCommand<int> PinEntry { get; private set; }
        public RelayCommand PinEntryMenu { get; private set; }
        public RelayCommand<int> UnPinEntry { get; private set; }
        public RelayCommand UnPinEntryMenu { get; private set; }
        public RelayCommand<int> UpdateCurrentItem { get; private set; }
        public RelayCommand<int> DetailsPageNavigation { get; private set; }

        // Variables
        public const string RecentSelectedIndexPropertyName = "RecentSelectedIndex";
        public const string RecentSelectedItemPropertyName = "RecentSelectedItem";

        private int _recentSelectedIndex;
        public int RecentSelectedIndex
        {
            get { return _recentSelectedIndex; }
            set
            {
                // Equal values return early, so no PropertyChanged is raised for them.
                if (_recentSelectedIndex == value)
                    return;

                _recentSelectedIndex = value;
                RaisePropertyChanged(RecentSelectedIndexPropertyName);
            }
        }

        private DB.NesEntry _recentSelectedItem;
        public DB.NesEntry RecentSelectedItem
        {
            get { return _recentSelectedItem; }
            set
            {
                // Compared with ==, so setting the same entry again raises no notification.
                if (_recentSelectedItem == value)
                    return;

                _recentSelectedItem = value;
                RaisePropertyChanged(RecentSelectedItemPropertyName);
            }
        }


        public NESItemViewModel(INESItemDataService itemDataService)
        {
            NESItemDataService = itemDataService;
            // Commands are created after the service is stored, because the method-group commands
            // bind to NESItemDataService at creation.
            CreateCommands();
        }

        public void LoadData()
        {
            NESItemDataService.LoadData();
        }

        private void CreateCommands()
        {
            GamePageNavigation = new RelayCommand<int>(index =>
            {
                NavigationHelper.GoToGamePage(index);
            });

            DetailsPageNavigation = new RelayCommand<int>(index =>
            {
                NavigationHelper.GoToDetailsPage(index);
            });

            DetailsPageNavigationMenu = new RelayCommand(() =>
            {
                NavigationHelper.GoToDetailsPage(RecentSelectedIndex);
            });

            AddEntry = new RelayCommand<DB.NesEntry>(NESItemDataService.AddEntry);

            RemoveEntry = new RelayCommand<int>(NESItemDataService.RemoveEntry);

            RemoveEntryMenu = new RelayCommand(() =>
            {
                NESItemDataService.RemoveEntry(RecentSelectedIndex);
                // After removal the old index no longer names the removed entry, so it is reset to
                // -1; RecentSelectedItem keeps the removed entry until the next UpdateCurrentItem.
                RecentSelectedIndex = -1;
            });

            PinEntry = new RelayCommand<int>(NESItemDataService.PinEntry);

            PinEntryMenu = new RelayCommand(() =>
            {
                NESItemDataService.PinEntry(RecentSelectedIndex);
            });

            UnPinEntry = new RelayCommand<int>(NESItemDataService.UnPinEntry);

            UnPinEntryMenu = new RelayCommand(() =>
            {
                NESItemDataService.UnPinEntry(RecentSelectedIndex);
            });

            // For example, UpdateCurrentItem with 3 stores 3 and fetches entry 3, after which
            // PinEntryMenu pins and DetailsPageNavigationMenu opens details for that same index.
            UpdateCurrentItem = new RelayCommand<int>(index =>
            {
                RecentSelectedIndex = index;
                RecentSelectedItem = NESItemDataService.GetEntry(index);
            });

        }
    }
}
