/*
 * Drives a game's details page. LoadEntry finds the game in the shared entries cache, loads or
 * creates its save-state slots, and selects the slot matching the game's current save state.
 * CreateApplicationBar builds play, pin, delete-game and delete-SRAM actions for that entry. The
 * slots live in a DatabaseCache tied to the shared database context, and SlideItems exposes that
 * cache's collection to the view. NavigatedFrom writes the chosen slot back to the entry and
 * refreshes both caches, unless the game was deleted. LoadEntry should therefore run before
 * CreateApplicationBar and LoadAndPlay, which read Entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using vneslightmangopublic1.DB;
using vneslightmangopublic1.Model;
using vneslightmangopublic1.ViewModel;
using System.Windows.Media.Imaging;
using System.Windows;
using GalaSoft.MvvmLight.Threading;
using Telerik.Windows.Controls;
using Microsoft.Phone.Shell;

namespace vneslightmangopublic1.ViewModel
{
    public class DetailsViewModel : ViewModelBase
    {
        #region Data
        /// <summary>
        /// Gets the welcome title of this page
        /// </summary>
        public string PageTitle { get; private set; }
        private NesEntry _entry;
        /// <summary>
        /// This is the NESEntry that is used for loading it into the emulator
        /// </summary>
        public NesEntry Entry
        {
            get { return _entry; }
            set
            {
                if (_entry != value)
                {
                    _entry = value;
                    RaisePropertyChanged("Entry");
                }
            }
        }
        private ObservableCollection<SaveState> _slideItems;
        /// <summary>
        /// This is the Bindable DataCollection of SaveState items.  Each slot will have one
        /// associated database entry for it's Slot (index 0-(number of slots-1)), game index, and has a path to it's
        /// full savestate file and thumbnail for UI.
        /// </summary>
        public ObservableCollection<SaveState> SlideItems
        {
            get { return _slideItems; }
            set
            {
                if (_slideItems != value)
                {
                    _slideItems = value;
                    RaisePropertyChanged("SlideItems");
                }
            }
        }

        private SaveState _selectedItem;
        /// <summary>
        /// This SaveState has the slot of the game the user has clicked on.
        /// <br /> 
        /// When the user flips through the save states in the list, it changes then.
        /// </summary>
        public SaveState SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // A null assignment is ignored and the previous selection stays. This covers
                // FirstOrDefault finding no slot that matches Entry.CurrentSavestate.
                if (value == null)
                    return;
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    RaisePropertyChanged("SelectedItem");
                }
            }
        }
        /// <summary>
        /// Index of the loaded game. It starts at -1, meaning none is loaded, so LoadEntry does a
        /// full lookup unless asked for the index it already holds.
        /// </summary>
        private int _currentIndex;
        public int CurrentIndex
        {
            get { return _currentIndex; }
            set
            {
                if (_currentIndex == value)
                    return;
                _currentIndex = value;
                RaisePropertyChanged("CurrentIndex");
            }
        }
        public RelayCommand DeleteSavestate { get; private set; }
        public RelayCommand LoadAndPlay { get; private set; }

        public string EditButtonName { get; private set; }
        public string EditButtonPressedName { get; private set; }

		/// <summary>
		/// Set when the game is deleted from the menu, so NavigatedFrom skips writing the entry
		/// back. Every full LoadEntry resets it.
		/// </summary>
		bool _wasDeleted = false;
		/// <summary>
		/// Database-backed collection of this game's save-state slots; SlideItems is bound to its
		/// DataCollection.
		/// </summary>
		DatabaseCache<SaveState> _saveStateCache;
		/// <summary>
		/// Placeholder image assigned by UpdateSavestateThumbnails, and reused when a save state is
		/// deleted.
		/// </summary>
		BitmapImage _noThumb;
		#endregion

        #region Initialize Stuff Methods
		/// <summary>
		/// Initializes a new instance of the DetailsViewModel class.
		/// </summary>
		public DetailsViewModel()
		{
			PageTitle = "details";
			EditButtonName = "edit";
			EditButtonPressedName = "edit_pressed";
			CurrentIndex = -1;


            // Commands are created only outside design mode, so in the designer DeleteSavestate
            // and LoadAndPlay stay null.
            if (IsInDesignMode)
            {
                // Code runs in Blend --> create design time data.
                Entry = new NesEntry()
                {
                    OriginalShortName = "Mega Man II (U)",
                    ShortName = "Mega Man II (U)",
                    IsPinned = false,
                    CurrentSavestate = 0,
                    LastPlayed = new DateTime(2012, 2, 17, 13, 00, 00)

                };
			}
			else
			{
				// Code runs "for real"
				CreateCommands();
			}
		}
        private void CreateCommands()
        {
            DeleteSavestate = new RelayCommand(() =>
            {
                // The selected state is captured when the command runs. Changing the selection
                // while the dialog is open therefore does not change which state is deleted; that
                // state then shows the placeholder thumbnail.
                SaveState saveState = SelectedItem;
                if (saveState != null)
                {
					RadMessageBox.Show("Delete save state", MessageBoxButtons.OKCancel, "Are you sure?", closedHandler: args =>
					{
						if (args.Result == DialogResult.OK)
						{
							saveState.Delete(true);
							saveState.Thumbnail = _noThumb;
						}
					});
				}
            });

            LoadAndPlay = new RelayCommand(() =>
            {
                // NavigatedFrom runs first, so the chosen slot and both caches are written before
                // leaving for the game page.
                NavigatedFrom();
                NavigationHelper.GoToGamePage(Entry.Index, SelectedItem.Slot);
            });

        }
        public ApplicationBar CreateApplicationBar()
        {
            ApplicationBar bar = new ApplicationBar();

            
            // Picks the Dark or Light icon folder from the phone theme; for example, a dark theme
            // gives "/AppIcons/Dark/play.png".
            string theme = (Visibility)Application.Current.Resources["PhoneDarkThemeVisibility"] == Visibility.Visible ? "Dark" : "Light";


            ApplicationBarIconButton playButton = new ApplicationBarIconButton(new Uri(string.Format("/AppIcons/{0}/play.png",theme), UriKind.Relative));
			playButton.Text = "play";
			playButton.Click += delegate(object s, EventArgs e)
			{
				// A slot of -1 is passed on as -1 and leaves the entry unchanged. Any other slot
				// becomes the entry's current save state before navigating.
				int savestate = -1;
				if (this.SelectedItem.Slot != -1)
				{
					savestate = this.SelectedItem.Slot;
				}
				if(savestate != -1)
					this.Entry.CurrentSavestate = savestate;
				NavigationHelper.GoToGamePage(this.Entry.Index, savestate);
			};

			// The label and icon start from IsPinned. Each click calls the data service and then
			// swaps them; for example, a pinned game shows "unpin", and clicking it sets "pin".
			string pin_state = Entry.IsPinned ? "unpin" : "pin";
			string imgUriString = "/AppIcons/{0}/{1}.png";
            ApplicationBarIconButton pinButton = new ApplicationBarIconButton(new Uri(string.Format(imgUriString, theme , pin_state), UriKind.Relative));
			pinButton.Text = pin_state;
			pinButton.Click += delegate(object s, EventArgs e)
			{
				ApplicationBarIconButton button = s as  ApplicationBarIconButton;
				if (this.Entry.IsPinned)
				{
					App.Locator.NESItem.NESItemDataService.UnPinEntry(this.Entry.Index);
					string label = "pin";
					button.Text = label;
					button.IconUri = new Uri(string.Format(imgUriString,theme,label), UriKind.Relative);
				}
				else
				{
					App.Locator.NESItem.NESItemDataService.PinEntry(this.Entry.Index);
					string label = "unpin";
					button.Text = label;
					button.IconUri = new Uri(string.Format(imgUriString,theme,label), UriKind.Relative); 
				}
			};

            ApplicationBarMenuItem deleteGame = new ApplicationBarMenuItem("delete game");
			deleteGame.Click += delegate(object s, EventArgs e)
			{
				RadMessageBox.Show("Delete game", MessageBoxButtons.OKCancel, "Are you sure?", closedHandler: results =>
				{
					if (results.Result == DialogResult.OK)
					{
						// Set before navigating back, so NavigatedFrom does not write the removed
						// entry back.
						_wasDeleted = true;
						App.Locator.NESItem.NESItemDataService.RemoveEntry(this.Entry.Index);
						NavigationHelper.GoBack();
					}
				});
			};

			ApplicationBarMenuItem deleteSRAM = new ApplicationBarMenuItem("delete SRAM");
			deleteSRAM.Click += delegate(object s, EventArgs e)
			{
				RadMessageBox.Show("Delete SRAM", MessageBoxButtons.OKCancel, "Are you sure?", closedHandler: results =>
				{
					if (results.Result == DialogResult.OK)
					{
						Entry.DeleteSRAM();
						RadMessageBox.Show("SRAM", MessageBoxButtons.OK, "The SRAM data (internal save) was deleted.");
					}
				});
			};


            // The play button comes first, then the pin button.
            bar.Buttons.Add(playButton);
            bar.Buttons.Add(pinButton);
			bar.MenuItems.Add(deleteSRAM);
			bar.MenuItems.Add(deleteGame);

            return bar;

        }
        public void LoadEntry(int index, bool beginInvoke = true)
        {
			// Asking again for the loaded index skips the database and only re-selects the slot
			// matching Entry.CurrentSavestate. The beginInvoke argument chooses whether that
			// happens later on the UI dispatcher or right away.
			if (index == CurrentIndex)
			{
				// if its the same entry, then redisplay the SaveStates
				// so the user can "cycle" through it, and swap the chosen game save state
				if (beginInvoke)
				{
					DispatcherHelper.UIDispatcher.BeginInvoke(() => { SelectedItem = SlideItems.Where(n => n.Slot == Entry.CurrentSavestate).FirstOrDefault(); });
				}
				else
				{
					SelectedItem = SlideItems.Where(n => n.Slot == Entry.CurrentSavestate).FirstOrDefault();
				}
				return;
			}

            CurrentIndex = index;
            _wasDeleted = false;

            // Searches the in-memory entries cache by Index; the first match wins.
            var entry = App.Locator.NESEntriesCache.DataCollection.Where(n => n.Index == index).FirstOrDefault();
			if (entry == null)
			{
				RadMessageBox.Show("Error", MessageBoxButtons.OK, string.Format("Unable to find {0} in the local database", index));
				// Forgotten again, so loading the same index later looks it up anew.
				CurrentIndex = -1;
				return;
			}
			Entry = entry;

			// intialize save states
			if (!Entry.SaveStatesInitialized)
				CreateSaveStates();
			else
			{

				// A game whose slots were created before reads them from the SaveStates table,
				// filtered to this game's index. A first visit creates them instead.
				var states = from n in DBHelper.SaveStates
							 where n.GameIndex == this.Entry.Index
							 select n;


				if (states != null)
				{
					_saveStateCache = new DatabaseCache<SaveState>(states, DBHelper.NesDB);
				}
				else
				{
					CreateSaveStates();
				}
			}

			// Both branches leave _saveStateCache set for this entry, so SlideItems and the
			// thumbnails come from the new cache.
			SlideItems = _saveStateCache.DataCollection;
			UpdateSavestateThumbnails();

			if (beginInvoke)
			{
				DispatcherHelper.UIDispatcher.BeginInvoke(() => { SelectedItem = SlideItems.Where(n => n.Slot == Entry.CurrentSavestate).FirstOrDefault(); });
			}
			else
			{
				SelectedItem = SlideItems.Where(n => n.Slot == Entry.CurrentSavestate).FirstOrDefault();
			}

        }

		void CreateSaveStates()
		{
			// Ten slots, numbered 0 to 9, each with save and thumbnail paths built by the entry
			// from its slot number.
			int SAVE_STATES_TO_CREATE = 10;

			List<SaveState> states = new List<SaveState>();

			for (int i = 0; i < SAVE_STATES_TO_CREATE; i++)
			{
				var s = new SaveState() { GameIndex = Entry.Index, Slot = i, Path = Entry.FullSaveFilePathByIndex(i), ThumbnailPath = Entry.FullSaveStateThumbFilePathByIndex(i) };
				states.Add(s);
			}

			_saveStateCache = new DatabaseCache<SaveState>(states, DBHelper.NesDB, true);
			// Marking the entry and refreshing it in the entries cache makes later LoadEntry calls
			// take the query path instead of creating more slots.
			Entry.SaveStatesInitialized = true;
			App.Locator.NESEntriesCache.Refresh(Entry, true);
		}

		public void UpdateSavestateThumbnails()
		{
			// A new placeholder is made on each call and shared by every slot without a thumbnail.
			_noThumb = new BitmapImage(new Uri("/Icons/nothumb2.png", UriKind.Relative));
			// With None the image is created at once rather than delayed.
			_noThumb.CreateOptions = BitmapCreateOptions.None;

			foreach (var item in this._saveStateCache.DataCollection)
			{

				// Slots whose thumbnail exists get it through ThumbnailMaker; all others get the
				// placeholder, so no slot is left with an earlier image.
				if (item.HasThumbnail())
				{
					item.Thumbnail = ThumbnailMaker.Get(item.ThumbnailPath, BitmapCreateOptions.None);
				}
				else
				{
					item.Thumbnail = _noThumb;
				}
			}
		}
		#endregion

		#region Misc Methods

		public void NavigatedFrom()
		{
			// if the entry was deleted, then dont bother saving the state
			// save the stuff that was updated in the state, however, like current savestate

			if (!_wasDeleted && Entry != null)
			{
				// With no save state selected the entry keeps its current slot.
				if (_selectedItem != null)
					Entry.CurrentSavestate = _selectedItem.Slot;
				// Writes the entry and every save state in the slot cache back before the page is
				// left, followed by a forced garbage collection.
				App.Locator.NESEntriesCache.Refresh(Entry, true);
				_saveStateCache.RefreshAll();
				GC.Collect();
			}
		}
		#endregion
	}
}
