/*
 * Backs the settings page. It exposes the settings object held in the locator's shared cache,
 * fixed lists of frameskip levels and sample rates, help texts and relay commands. Each preset
 * command writes a preset into AppSettings and then calls SaveChanges, which persists the same
 * cache. The phone-generation command chains two dialogs and falls back to a manual choice when
 * automatic detection recognises neither generation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using vneslightmangopublic1.Model;
using vneslightmangopublic1.DB;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.Phone.Info;
using Eltenia.Util;
using Telerik.Windows.Controls;

namespace vneslightmangopublic1.ViewModel
{
    public class SettingsViewModel : ViewModelBase
    {      
        /// <summary>
        /// Null until LoadData runs; after that it holds the cache taken from App.Locator.
        /// </summary>
        SettingsCache<AppSettings> _settingsCache;
        public AppSettings AppSettings { get; private set; }
        public IEnumerable FramerateCaps { get; private set; }
        public IEnumerable Bitrates { get; private set; }
        public IEnumerable FrameskipLevels { get; private set; }
        public string PageTitle { get; private set; }
        public string FrameSkipHelp { get; private set; }
        public string SoundHelp { get; private set; }
        public string BitrateHelp { get; private set; }
        public RelayCommand SetNodoNoSound { get; private set; }
        public RelayCommand SetNodoSound { get; private set; }
        public RelayCommand SetMango { get; private set; }
        public RelayCommand DoSaveChanges { get; private set; }       
        public RelayCommand RestoreDemoGames { get; private set; }
        public RelayCommand ResetSettings { get; private set; }
        public RelayCommand ChoosePhoneGen { get; private set; }
        /// <summary>
        /// Guards LoadData so that later calls keep the first cache reference.
        /// </summary>
        bool _isLoaded;

        public SettingsViewModel()
        {
            PageTitle = "SETTINGS";            
            CreateText();
            // Must come before the next line, since _settingsCache is still null until LoadData
            // assigns it and reading its Data would throw.
            LoadData();
            AppSettings = _settingsCache.Data;
            // Yields 0 through 4, five frameskip choices.
            FrameskipLevels = Enumerable.Range(0, 5);
            // Audio sample rates in Hz offered for the sound setting.
            Bitrates = new int[]{8000,22050,44100};
            CreateCommands();
           
        }

        void CreateText()
        {
            FrameSkipHelp = "Increase the amount if the emulation is running slow. (1st gen. defaults: 2) (2nd gen. defaults: 1)";
            BitrateHelp = "The higher the better quality of sound, but more CPU intensive.";
            SoundHelp = "Enabled sound, may cause slowdowns on first generation devices. Increase the frame skipping for 1Ghz 2nd gen. devices. (HTC Radar, ZTE Tania, F-T IS12T)";
        }

         /// <summary>
         /// Public so it can be called again, but after the first call it does nothing.
         /// </summary>
         public void LoadData()
        {
            if (!_isLoaded)
            {                
                _settingsCache = App.Locator.AppSettingsCache;
                _isLoaded = true;
            }
        }

         void CreateCommands()
         {
             SetNodoNoSound = new RelayCommand(() =>
                 {
                     // The preset writes into the current settings object, and the save that
                     // follows keeps it across restarts.
                     AppSettings.SetNodoDefaults(AppSettings);
                     SaveChanges();
                     
                 });

             SetNodoSound = new RelayCommand(() => { AppSettings.SetNodoSoundDefaults(AppSettings); SaveChanges(); });
             SetMango = new RelayCommand(() => { AppSettings.SetMangoDefaults(AppSettings); SaveChanges(); });
             DoSaveChanges = new RelayCommand(SaveChanges);
             RestoreDemoGames = new RelayCommand(() => 
             {
                 var handler = new NESZipFileHandler();
                 // Builds database entries from the zip embedded in the app; SubmitChanges then
                 // commits them before HasChanged is set.
                 handler.CreateDataBaseEntriesFromEmbeddedZip(false);
                 DBHelper.NesDB.SubmitChanges();
                 DBHelper.NesDB.HasChanged = true;
                 MessageBox.Show("Restore complete.");
             });
             ResetSettings = new RelayCommand(() => 
             {
                 // Only PhoneGen values 1 and 2 pick a preset. Any other value leaves the settings
                 // unchanged, but they are still saved.
                 if (AppSettings.PhoneGen == 1) AppSettings.SetNodoDefaults(AppSettings);
                 else if (AppSettings.PhoneGen == 2) AppSettings.SetMangoDefaults(AppSettings);

                 SaveChanges();
             }
                 );
             ChoosePhoneGen = new RelayCommand(() => 
                 {
                     // Kept as a lambda so that both the "manual" button and the failed
                     // auto-detect path can open the same chooser.
                     Action chooseGen = () => 
                     {
                         RadMessageBox.Show(new string[] {"first","second"}, "Choose phone generation", "Please select if your device is a first or second generation Windows Phone.", null, false, false, HorizontalAlignment.Stretch, VerticalAlignment.Top, (args) => 
                             {
                                 // The first button ("first") gives OK and first-gen defaults; any
                                 // other result, including the "second" button, applies second-gen
                                 // defaults.
                                 if (args.Result == DialogResult.OK) AppSettings.SetNodoDefaults(AppSettings);
                                 else AppSettings.SetMangoDefaults(AppSettings);

                                 SaveChanges();
                             }
                             );
                     };

                     RadMessageBox.Show(new string[] { "manual", "auto detect" }, "Choose phone generation", "Select if you want to auto detect phone gen. or manually select it.", null, false, false, HorizontalAlignment.Stretch, VerticalAlignment.Top, (args) => 
                         {
                             // OK comes from the first button, "manual"; any other result runs
                             // auto-detection.
                             if (args.Result == DialogResult.OK) chooseGen.Invoke();
                             else
                             {
                                 var devGen = new DeviceGeneration();
                                 // Manufacturer and model are joined by a single space before
                                 // matching.
                                 var deviceName = DeviceStatus.DeviceManufacturer + " " + DeviceStatus.DeviceName;
                                 // The second-gen check runs first, so a name that matches both
                                 // lists is treated as second gen.
                                 if (devGen.IsSecondGen(deviceName)) 
                                 { 
                                     AppSettings.SetMangoDefaults(AppSettings); 
                                     // Auto-detected presets are saved like every other preset.
                                     SaveChanges();
                                     RadMessageBox.Show("Auto detect", MessageBoxButtons.OK, "Second gen. phone found.", null, false, true, HorizontalAlignment.Stretch, VerticalAlignment.Top, null);

                                 }
                                 else if (devGen.IsFirstGen(deviceName)) 
                                 { 
                                     AppSettings.SetNodoDefaults(AppSettings);
                                     SaveChanges();
                                     RadMessageBox.Show("Auto detect", MessageBoxButtons.OK, "First gen. phone found.", null, false, true, HorizontalAlignment.Stretch, VerticalAlignment.Top, null);

                                 }
                                 else chooseGen.Invoke();
                             }
                         }
                         );
                 }
                 );
         }

         /// <summary>
         /// Persists the whole cache. AppSettings was read from the cache's Data in the
         /// constructor, and every command edits it before calling this.
         /// </summary>
         public void SaveChanges()
         {
             _settingsCache.Save();
         }


    
    
    }
}
