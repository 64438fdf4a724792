/*
 * Wires the view models and caches together through MVVM Light's SimpleIoc. The static constructor
 * runs once, before the first Locator is used; it sets SimpleIoc as the service locator and
 * registers every type. The instance properties then resolve through ServiceLocator on each read,
 * and SimpleIoc hands back the same default instance every time. In design mode the settings
 * cache, entry cache and item data service are replaced by sample data, so XAML designers work
 * without the database.
 */
using System.Linq;
using System.Runtime.CompilerServices;

using GalaSoft.MvvmLight;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using vneslightmangopublic1.Model;
using vneslightmangopublic1.Design;
using vneslightmangopublic1.DB;
using Telerik.Windows.Controls;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Eltenia.Util;

namespace vneslightmangopublic1.ViewModel
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class Locator
    {
        /// <summary>
        /// Initializes a new instance of the Locator class.
        /// </summary>
        public Locator()
        {
        }

        #region ViewModels

        public DetailsViewModel Details
        {
            get
            {
                return ServiceLocator.Current.GetInstance<DetailsViewModel>();
            }
        }

        public AddGameViewModel AddGame
        {
            get
            {
                return ServiceLocator.Current.GetInstance<AddGameViewModel>();
            }
        }

        public SettingsCache<AppSettings> AppSettingsCache
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SettingsCache<AppSettings>>();
            }
        }

        public DatabaseCache<NesEntry> NESEntriesCache
        {
            get
            {
                return ServiceLocator.Current.GetInstance<DatabaseCache<NesEntry>>();
            }
        }

        public DatabaseCache<HardwareKeyboardButton> HardwareKeyboardButtonsCache
        {
            get
            {
                return ServiceLocator.Current.GetInstance<DatabaseCache<HardwareKeyboardButton>>();
            }
        }

        public KeyboardConfigViewModel KeyboardConfig
        {
            get
            {
                return ServiceLocator.Current.GetInstance<KeyboardConfigViewModel>();
            }
        }

        public CloudStorageViewModel Cloud
        {
            get
            {
                return ServiceLocator.Current.GetInstance<CloudStorageViewModel>();
            }
        }

        public NESItemViewModel NESItem
        {
            get
            {
                return ServiceLocator.Current.GetInstance<NESItemViewModel>();
            }
        }

        public SettingsViewModel Settings
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SettingsViewModel>();
            }
        }

        public AboutViewModel About
        {
            get
            {
                return ServiceLocator.Current.GetInstance<AboutViewModel>();
            }
        }

        public MainViewModel Main
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }

        #endregion

        public static void Cleanup()
        {
        }

        static Locator()
        {
            // The provider must be set before any property is read, because every getter goes
            // through ServiceLocator.Current.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            if (!ViewModelBase.IsInDesignModeStatic)
            {
                // Registered as factories, so the settings load and the database query run only
                // when first resolved, not when the Locator starts.
                SimpleIoc.Default.Register<SettingsCache<AppSettings>>(() => new SettingsCache<AppSettings>(AppSettings.MangoDefault(), "appSettings"));
                // Entries are served ordered by file name, and the cache is tied to the shared
                // database context from DBHelper.
                SimpleIoc.Default.Register<DatabaseCache<NesEntry>>
                    (() => new DatabaseCache<NesEntry>(from n in DBHelper.NesDB.NesEntries orderby n.FileName select n, DBHelper.NesDB));

            }
            else
            {
                SimpleIoc.Default.Register<SettingsCache<AppSettings>>(() => new SettingsCache<AppSettings>(AppSettings.MangoDefault(), "appSettings"));
                // The design-time cache wraps sample data with no database context.
                SimpleIoc.Default.Register<DatabaseCache<NesEntry>>(() => new DatabaseCache<NesEntry>(new Design.NESItemDataService().Data, null, false));
            }

            // This instance is captured by the NESItemViewModel factory below; the interface
            // registration separately lets SimpleIoc build its own instance for other consumers.
            INESItemDataService nesItemService;
            if (ViewModelBase.IsInDesignModeStatic)
            {
                nesItemService = new Design.NESItemDataService();
                SimpleIoc.Default.Register<INESItemDataService, Design.NESItemDataService>();
            }
            else
            {
                nesItemService = new Model.NESItemDataService();
                SimpleIoc.Default.Register<INESItemDataService, Model.NESItemDataService>();
            }
            SimpleIoc.Default.Register<NESItemViewModel>(() => new NESItemViewModel(nesItemService));

            // Registered without factories, these are built by SimpleIoc through their
            // constructors, with any registered services supplied as arguments.
            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<SettingsViewModel>();
            SimpleIoc.Default.Register<AboutViewModel>();
            SimpleIoc.Default.Register<KeyboardConfigViewModel>();
            SimpleIoc.Default.Register<CloudStorageViewModel>();
            SimpleIoc.Default.Register<AddGameViewModel>();
            SimpleIoc.Default.Register<DetailsViewModel>();

            // Registered outside the design-mode check, so this cache reads DBHelper in both modes
            // once it is resolved.
            SimpleIoc.Default.Register<DatabaseCache<HardwareKeyboardButton>>
                    (() => new DatabaseCache<HardwareKeyboardButton>(DBHelper.HardwareKeyboardConfig, DBHelper.NesDB, false));

            // Adds these control types, app-wide, to the set that Telerik's interaction effect
            // applies to.
            InteractionEffectManager.AllowedTypes.Add(typeof(Button));
            InteractionEffectManager.AllowedTypes.Add(typeof(ListBoxItem));
            InteractionEffectManager.AllowedTypes.Add(typeof(RadDataBoundListBoxItem));
        }
    }
}
