/*
 * Static accessors give the database context held by the running App object, its SaveStates table,
 * and a snapshot of the hardware keyboard configuration. Every member reads App.Current again on
 * each call, so all callers share that one context and its change tracking.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using System.Windows;
using System.Data.Linq;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using vneslightmangopublic1.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using vneslightmangopublic1.ViewModel;

namespace vneslightmangopublic1.DB
{
    // shortcut to the application's database context
    public static class DBHelper
    {
        public static NesEntriesContext NesDB
        {
            get
            {
                return (App.Current as App).nesDB;
            }
        }
        public static Table<SaveState> SaveStates
        {
            get
            {
                return NesDB.SaveStates;
                
            }
        }

        public static ObservableCollection<HardwareKeyboardButton>  HardwareKeyboardConfig
        {
            get
            {
                // Each read builds a new collection from the table. Adding or removing items in it
                // does not insert or delete rows, but the items themselves are entities of the
                // shared context.
                return new ObservableCollection<HardwareKeyboardButton>(NesDB.HardwareKeyboardConfig);
            }
            
        }


        public static void RefreshItem(object item)
        {
            // Reloads the database values but keeps this item's unsaved changes, which the
            // submit then writes.
            NesDB.Refresh(RefreshMode.KeepChanges, item);
            SubmitChanges();
        }


        public static void SubmitChanges()
        {
            // Writes every pending change tracked by the shared context, not only those of one
            // item.
            NesDB.SubmitChanges();
        }
    }
}
