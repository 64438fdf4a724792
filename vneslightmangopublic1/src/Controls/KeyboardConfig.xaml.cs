/*
 * Lets the user rebind keys. Each entry of the keyboard config view model is tied to a button of
 * the same name in the layout. Clicking a button opens a key-grab window, and the chosen key is
 * written back through the view model. Load wires the buttons once and applies the portrait or
 * landscape layout animation, and OnOrientationChanged switches it on later rotations.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.Input;
using Eltenia.Util;
using vneslightmangopublic1.DB;
using vneslightmangopublic1.ViewModel;

namespace vneslightmangopublic1.Controls
{
    public partial class KeyboardConfig
    {
        private KeyboardConfigViewModel _keyboardConfigViewModel;
        private List<Button> _canvasButtons;
        private KeyGrabWindow _keyGrabWindow;
        private bool _isLoaded;

        // Constructor
        public KeyboardConfig()
        {
            InitializeComponent();
            _keyboardConfigViewModel = App.Locator.KeyboardConfig;
            _keyGrabWindow = new KeyGrabWindow();
        }

        public void Load(PageOrientation currentOrientation)
        {
            // Wiring runs only once; a second pass would attach another Click handler to every
            // button.
            if (_isLoaded)
                return;

            _canvasButtons = new List<Button>();

            foreach (var button in _keyboardConfigViewModel.KeyboardConfig)
            {
                // The element name is the entry's Name in lower case, e.g. Name "A" looks up "a",
                // and the cast needs a Button of that name.
                var canvasButton = (Button)FindName(button.Name.ToLowerInvariant());
                // Tag keeps Index, which buttonOnClick uses as a position in KeyboardConfig, so
                // Index must match the entry's place in the list.
                canvasButton.Tag = button.Index;
                canvasButton.Click += buttonOnClick;
                _canvasButtons.Add(canvasButton);
            }
            PortraitMode.Begin();
            // Portrait is started first, then the actual orientation is applied over it.
            OnOrientationChanged(this, new OrientationChangedEventArgs(currentOrientation));
            _isLoaded = true;

          }           

        void buttonOnClick(object sender, RoutedEventArgs e)
        {
            var id = (int)(sender as Button).Tag;
            var button = _keyboardConfigViewModel.KeyboardConfig[id];
            // The window opens showing the current key, and the callback stores the chosen key
            // under the same index.
            _keyGrabWindow.Show(button.Key, (key =>
                                    {
                                        _keyboardConfigViewModel.UpdateKey(id, key);
                                    }));
        }

        public void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            // ToShort folds the orientation into Landscape or Portrait; any other value leaves the
            // layout unchanged.
            var o = e.Orientation.ToShort();
            if(o == PageOrientation.Landscape)
            {
                LandscapeMode.Begin();
            }
            else if (o == PageOrientation.Portrait)
            {
                PortraitMode.Begin();
            }
        }        
    }
}
