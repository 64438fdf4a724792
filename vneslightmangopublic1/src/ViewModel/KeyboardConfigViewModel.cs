/*
 * Exposes the stored keyboard-to-button mappings for binding and saves a changed key back to the
 * database.
 */
using System.Collections.ObjectModel;
using vneslightmangopublic1.DB;
using GalaSoft.MvvmLight;
using Microsoft.Xna.Framework.Input;
using GalaSoft.MvvmLight.Command;
using System.Windows;

namespace vneslightmangopublic1.ViewModel
{
    public class KeyboardConfigViewModel : ViewModelBase
    {
        public ObservableCollection<HardwareKeyboardButton> KeyboardConfig { get; private set; }

        public RelayCommand<int> SetKey { get; private set; }

        public void UpdateKey(int index, Keys key)
        {
            // The index must lie within the collection; an out-of-range index throws before
            // anything is changed.
            var item = KeyboardConfig[index];
            item.Key = key;
            DBHelper.RefreshItem(item);
        }

        public KeyboardConfigViewModel()
        {
            KeyboardConfig = DBHelper.HardwareKeyboardConfig;
        }
    }
}
