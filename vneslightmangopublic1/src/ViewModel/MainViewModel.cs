/*
 * Backs the main page. It builds the application bar with add, settings, about and feedback
 * entries, exposes navigation commands and runs start-up work. LoadData syncs stored ROMs on the
 * first run and checks directories once per instance. CheckIfUpdatedOrFirstRun detects a first run
 * or a version change, records the keyboard, applies defaults by device generation and may ask the
 * user through dialogs. Because it clears App.FirstRun, LoadData has to run before it for the
 * first-run ROM sync to happen.
 */
namespace vneslightmangopublic1.ViewModel
{
	using System;
	using System.Windows;
	using System.Windows.Threading;
	using GalaSoft.MvvmLight.Command;
    using Microsoft.Phone.Info;
    using Microsoft.Phone.Shell;
	using Microsoft.Phone.Tasks;
	using Eltenia.Util;
	using Telerik.Windows.Controls;
	using vneslightmangopublic1.DB;
	using vneslightmangopublic1.Model;

    public class MainViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
		public string PageTitle { get; private set; }

		/// <summary>
		/// Set by LoadData so that its work runs once per view model.
		/// </summary>
		public bool IsLoaded { get; private set; }

        #region commands

		/// <summary>
		/// Gets the Navigate Command
		/// <example>Navigate Param:
		/// string
		/// </example>
		/// </summary>

		public RelayCommand<string> NavigateCommand
		{ get; private set; }
		
		/// <summary>
		/// Gets the GamePageNavigation Command
		/// <example>GamePageNavigation Param:
		/// int
		/// </example>
		/// </summary>

		public RelayCommand<int> GamePageNavigation
		{ get; private set; }

        #endregion

        public ApplicationBar AppBar
        {
            get;
            private set;
        }

        public MainViewModel()
		{
            PageTitle = "vNESLight";

            

			CreateCommands();
            CreateAppBar();
		}

    	private void CreateAppBar()
    	{
            // The guard keeps a second call from replacing the bar and its handlers.
            if (AppBar != null)
                return;

            AppBar = new ApplicationBar();

            // The theme is read from the phone resources here rather than from App.Theme, so on a
            // light theme the add icon path is /AppIcons/Light/add.png.
            string theme = (Visibility)Application.Current.Resources["PhoneDarkThemeVisibility"] == Visibility.Visible
                    ? "Dark"
                    : "Light";

            var add = new ApplicationBarIconButton(new Uri(string.Format("/AppIcons/{0}/add.png", theme), UriKind.Relative));
            add.Text = "add game";
            add.Click += (s, e) => NavigationHelper.Navigate("/AddGamePage.xaml");
            AppBar.Buttons.Add(add);

			var settings = new ApplicationBarMenuItem("settings");
			settings.Click += (s, e) => NavigationHelper.Navigate("/SettingsPage.xaml");

			var about = new ApplicationBarMenuItem("about");
			about.Click += (s, e) => NavigationHelper.Navigate("/AboutPage.xaml");

			var feedback = new ApplicationBarMenuItem("send feedback");
			feedback.Click += (s, e) =>
			{
				// The subject is the app name, then "Version", then major.minor, then "Feedback".
				var email = new EmailComposeTask {To = "feedback@app.example", Subject = String.Format("{0} Version {1}.{2} Feedback", AppSettings.AppName, AppSettings.VersionMajor, AppSettings.VersionMinor)};
				email.Show();
			};

			AppBar.MenuItems.Add(settings);
			AppBar.MenuItems.Add(feedback);
			AppBar.MenuItems.Add(about);

            AppBar.Opacity = .5;
            AppBar.Mode = ApplicationBarMode.Default;
    	}

       

		private void CreateCommands()
        {
			NavigateCommand = new RelayCommand<string>(NavigationHelper.Navigate);
			// Index 3 navigates to /GamePage.xaml?index=3.
			GamePageNavigation = new RelayCommand<int>((int index) =>
			                                           NavigationHelper.Navigate(string.Format("/GamePage.xaml?index={0}",
			                                                                                   index)));
        }

        public void LoadData()
        {

            if (IsLoaded)
                return;

            // The sav and roms folders are created and the ROM list is reconciled with storage
            // only on the first run.
            if (App.FirstRun)
            {
                // create the program directory if this is the first run.
                var firstTimeSetup = new IsolatedStorageRomChecker();
                firstTimeSetup.Check();
            }

            // Runs on each instance's first LoadData call, whether or not this is a first run.
            var dirChecker = new DirectoryChecker();
            dirChecker.Check();
           

            IsLoaded = true;
		}

        public void CheckIfUpdatedOrFirstRun()
		{
			var settingsCache = App.Locator.AppSettingsCache;
			var appSettings = settingsCache.Data;

			bool saveSettings = false;

			// Settings are rewritten on a first run, when no version is stored, or when the stored
			// version differs from the running one.
			if (App.FirstRun)
				saveSettings = true;
			else if (string.IsNullOrEmpty(appSettings.CurrentVersion))
				saveSettings = true;
			else if (appSettings.CurrentVersion != AppSettings.AppVersion)
				saveSettings = true;

			if (saveSettings)
			{
                // new or updated
                System.Action checkForKeyboard = () =>
                    {
                        if (appSettings.HasKeyboard)
                        {
                            RadMessageBox.Show("Keyboard found", MessageBoxButtons.OKCancel,
                                               "Would you like to use the hardware keyboard on your phone? You may want to change the keyboard configuration in the settings.",
                                               null, false, true,
                                               HorizontalAlignment.Stretch, VerticalAlignment.Top, args =>
                                                   {
                                                       appSettings.UseKeyboard = args.Result == DialogResult.OK;
                                                       settingsCache.Save();
                                                   });
                        }
                    };
                // The manufacturer and device name are joined with a space and matched against the
                // known device generations.
                string deviceName = DeviceStatus.DeviceManufacturer + " " + DeviceStatus.DeviceName;
                var deviceGen = new DeviceGeneration();
                // The keyboard flag is refreshed from the device on every first run or update,
                // before the prompt reads it.
                appSettings.HasKeyboard = DeviceStatus.IsKeyboardPresent;
                // Second-generation devices get the Mango defaults and first-generation ones the
                // Nodo defaults. An unknown device gets the Nodo defaults at once, and the user's
                // pick replaces them later.
                if (deviceGen.IsSecondGen(deviceName))
                {
                    AppSettings.SetMangoDefaults(appSettings);
                    checkForKeyboard();
                }
                else if(deviceGen.IsFirstGen(deviceName))
                {
                    AppSettings.SetNodoDefaults(appSettings);
                    checkForKeyboard();
                }
                else
                {
                    AppSettings.SetNodoDefaults(appSettings);
                    // The chosen defaults are applied and saved in the callback, followed by the
                    // keyboard prompt, so both steps wait on the user's answer.
                    RadMessageBox.Show(new[]{"first", "second"}, "Unknown device", 
                        "Please select if your device is a first or second generation Windows Phone. This can be changed in the settings.",
                        null, false, false,
                        HorizontalAlignment.Stretch, VerticalAlignment.Top, args =>
                            {
                                if (args.Result == DialogResult.OK)
                                {
                                    AppSettings.SetNodoDefaults(appSettings);
                                }
                                else
                                {
                                    AppSettings.SetMangoDefaults(appSettings);
                                }
                                settingsCache.Save();
                                checkForKeyboard();                                
                            });
                }

				// Storing the running version stops the next start from repeating this setup.
				appSettings.CurrentVersion = AppSettings.AppVersion;
				settingsCache.Save();

				// Clearing FirstRun here means a later LoadData skips the first-run ROM check.
				App.DataBaseUpdated = App.FirstRun = false;
			}

		}
		private void LoadMainMenuData()
		{
		}
	}
}
