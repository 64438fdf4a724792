/*
 * Full-screen list of ROM states: the constructor places the control inside a full-screen
 * RadWindow, Load sets the sorted list, Show opens the window and the close button shuts it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using vneslightmangopublic1.DB;

namespace vneslightmangopublic1.Controls
{
    public partial class ROMStateViewer : UserControl
    {
        private Telerik.Windows.Controls.RadWindow _window;

        public ROMStateViewer()
        {
            InitializeComponent();

            _window = new Telerik.Windows.Controls.RadWindow();
            _window.IsFullScreen = true;
            _window.Content = this;
        }

        public void Load(IEnumerable<ROMState> items)
        {
            // Displaying them in our precious custom order
            listBox.ItemsSource = from n in items orderby n.IsUnknown, n.IsDuplicate, n.IsInvalid, n.IsOk select n;
        }

        public void Show()
        {
            _window.IsOpen = true;
        }

        private void CloseOnClick(object sender, RoutedEventArgs e)
        {
            _window.IsOpen = false;
        }
    }
}
