using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using vneslightmangopublic1.ViewModel;
using GalaSoft.MvvmLight.Threading;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Threading;
using Microsoft.Phone.Marketplace;
using vneslightmangopublic1.DB;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;



using vneslightmangopublic1.Model;
using Microsoft.Advertising;

namespace vneslightmangopublic1 {
    public partial class App : Application, IServiceProvider {

        public const bool IsFree = false;

        public const bool IsSideload = false;

        private const string AnalyticsKeyFree = "YOUR_ANALYTICS_KEY_FREE";
        private const string AnalyticsKeyPaid = "YOUR_ANALYTICS_KEY_PAID";

        private bool _contentLoaded;
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/vneslightmangopublic1;component/App.xaml", System.UriKind.Relative));
        }



        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }


        public static Locator Locator {
            get {
                return (Locator)Application.Current.Resources["Locator"];
            }



        }



        /// <summary>
        /// The XNA ContentManager
        /// </summary>
        public ContentManager Content { get; private set; }



        public NesEntriesContext nesDB { get; private set; }
        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App() {


            HandleException = true;
            // Global handler for uncaught exceptions.
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();
            InitializeXnaApplication();

            if (Debugger.IsAttached) {
                // Display frame counter when debugging.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;

            }



            DispatcherHelper.Initialize();



            RootFrame.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentUICulture.Name);


        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated

        private void Application_Launching(object sender, LaunchingEventArgs e) {

            string appKey = AnalyticsKeyPaid;
            appSession = new LocalyticsSession(appKey);
            appSession.open();
            appSession.upload();

            LoadDB();

        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e) {

            string appKey = AnalyticsKeyPaid;
            appSession = new LocalyticsSession(appKey);
            appSession.open();
            appSession.upload();
            if (!e.IsApplicationInstancePreserved) {
                LoadDB();

            } else {

                Locator.NESItem.NESItemDataService.FixUnpinnedItems();

            }

        }


        private void DoCleanUp(IsolatedStorageFile storage) {

            if (storage.FileExists("nesdbv1.sdf"))
                storage.DeleteFile("nesdbv1.sdf");


            string[] fileTypes = { string.Empty, "sav", "temp", "archivetemp" };
            foreach (var fileType in fileTypes) {
                string searchPattern = fileType + "/*";
                if (string.IsNullOrEmpty(fileType)) {
                    searchPattern = "*";
                } else {
                    storage.CreateDirectoryIfNotExists(fileType);
                }

                string[] files = storage.GetFileNames(searchPattern);

                for (int i = 0; i < files.Length; i++) {
                    var path = System.IO.Path.Combine(fileType, files[i]);
                    if (string.IsNullOrEmpty(fileType)) {
                        path = files[i];
                    }
                    if (fileType == "sav") {
                        if (!files[i].EndsWith(".sram")) {
                            storage.DeleteFile(path);
                        }
                    } else {
                        storage.DeleteFile(path);
                    }
                }

            }

            FixSecondaryTiles();
        }

        private void FixSecondaryTiles() {
            var tiles = ShellTile.ActiveTiles.ToList();


            for (int i = 1; i < tiles.Count; i++) {
                tiles[i].Delete();
            }
            var first = tiles.FirstOrDefault();
            if (first != null) {


                StandardTileData data = new StandardTileData {
                    BackgroundImage = new Uri("/Icons/NewIconNormal.png", UriKind.Relative)
                };
                first.Update(data);
            }

        }




        public static LocalyticsSession appSession { get; private set; }
        private void LoadDB() {
            try {
                using (var store = IsolatedStorageFile.GetUserStoreForApplication()) {
                    if (store.FileExists("nesdbv1.sdf")) {
                        DoCleanUp(store);
                    }
                    nesDB = new NesEntriesContext(NesEntriesContext.DBConnectionString);
                    if (!nesDB.DatabaseExists()) {
                        FirstRun = true;
                        nesDB.CreateDatabase();



                        nesDB.HardwareKeyboardConfig.InsertAllOnSubmit(HardwareKeyboardButton.GetDefault());
                        nesDB.SubmitChanges();
                    }

                }
            } catch {

            }
            LicenseInformation license = new LicenseInformation();
            IsTrial = license.IsTrial();
            Locator.Main.LoadData();
            Locator.NESItem.LoadData();
            if (FirstRun) {
                NESZipFileHandler handler = new NESZipFileHandler();
                handler.CreateDataBaseEntriesFromEmbeddedZip(true);
            } else {
                Locator.NESItem.NESItemDataService.FixUnpinnedItems();
            }
        }



        private void AppClosing() {
            Locator.AppSettingsCache.Save();
            DBHelper.NesDB.SubmitChanges();

        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e) {

            AppClosing();



        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e) {

            AppClosing();
            nesDB.Dispose();

        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e) {
            if (Debugger.IsAttached) {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e) {
            if (HandleException) {
                try {
                    RootFrame.Dispatcher.BeginInvoke(() => {
                        MessageBox.Show("I'm sorry, but something unexpected just happened \n\n" + e.ExceptionObject.Message);
                    });
                } catch {

                }
                e.Handled = true;
            }

            Dictionary<string, string> attributes = new Dictionary<string, string>();
            attributes.Add("exception", e.ExceptionObject.Message);
            appSession.tagEvent("App crash", attributes);

        }
        static public bool FirstRun { get; set; }
        static public bool DataBaseUpdated { get; set; }
        static public bool HandleException { get; set; }
        static public string Theme { get; set; }




        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication() {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;


            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e) {
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;



            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion

        #region XNA application initialization

        /// <summary>
        /// Initializes the ContentManager and GameTimer for XNA's FrameworkDispatcher.
        /// </summary>
        private void InitializeXnaApplication() {
            // Initialize the ContentManager
            Content = new ContentManager(this, "Content");

            // Initialize FrameworkDispatcher
            Microsoft.Xna.Framework.GameTimer timer = new Microsoft.Xna.Framework.GameTimer();
            timer.FrameAction +=
                new EventHandler<EventArgs>(FrameworkDispatcherFrameAction);
            timer.Start();
        }

        /// <summary>
        /// Updates the <see cref="FrameworkDispatcher" />.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void FrameworkDispatcherFrameAction(object sender, EventArgs e) {
            FrameworkDispatcher.Update();
        }

        #endregion

        public static bool IsTrial { get; set; }

        public object GetService(Type serviceType) {
            foreach (var service in ApplicationLifetimeObjects) {
                if (serviceType.IsAssignableFrom(service.GetType())) {
                    return service;
                }
            }

            throw new InvalidOperationException("No object in the ApplicationLifetimeObjects is assignable to " + serviceType);
        }

    }
}
