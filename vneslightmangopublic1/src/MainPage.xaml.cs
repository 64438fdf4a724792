/*
 * Code-behind for the main panorama page. It takes its MainViewModel from the DataContext on each
 * navigation, loads data once on the first Loaded event, and then switches the application bar and
 * orientation storyboards as the user moves around. The view model reference is cleared on leaving
 * the page, so handlers ignore events while the page is not shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Controls;
using Telerik.Windows.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Live;
using Microsoft.Live.Controls;
using vneslightmangopublic1.Model;
using vneslightmangopublic1.ViewModel;
using vneslightmangopublic1.DB;
using Eltenia.Util;
using vneslightmangopublic1.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace vneslightmangopublic1
{
    public partial class NewMainPage : PhoneApplicationPage
    {
        private bool _isLoaded;
        private MainViewModel _vm;
        private Controls.JumpList _jumpList;

        // Constructor
        public NewMainPage()
        {
            InitializeComponent();

            _isLoaded = false;
            Loaded += NewMainPage_Loaded;
            OrientationChanged += new EventHandler<OrientationChangedEventArgs>(OnOrientationChanged);
        }

        private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            // Only Landscape and Portrait results start a storyboard; any other value leaves the
            // current layout unchanged.
            var orientation = e.Orientation.ToShort();
            if (orientation == PageOrientation.Landscape)
            {
                this.LandscapeMode.Begin();
            }
            else if (orientation == PageOrientation.Portrait)
            {
                this.PortraitMode.Begin();
            }
        }

        void NewMainPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again each time the page re-enters the visual tree, such as after
            // navigating back, so the flag limits loading to the first time.
            if (!_isLoaded)
            {
                _isLoaded = true;
                App.Locator.Main.CheckIfUpdatedOrFirstRun();

                // Deferred through the dispatcher so the page draws before the data loads; it
                // relies on OnNavigatedTo having already set _vm.
                Dispatcher.BeginInvoke(() =>
                {
                    _vm.LoadData();
                    ApplicationBar = _vm.AppBar;

                    _jumpList = new Controls.JumpList();
                    this.JumpListPanorama.Content = _jumpList;
                });
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            _vm = null;
            base.OnNavigatedFrom(e);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            if (e.NavigationMode == NavigationMode.New && NavigationContext.QueryString.ContainsKey("FromTile"))
            {
                // When the page is started fresh from a tile, it drops the previous back entry, so
                // Back leaves the app instead of returning to an earlier page.
                NavigationService.RemoveBackEntry();
            }

            _vm = (MainViewModel)DataContext;
            base.OnNavigatedTo(e);
        }


        private void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_vm == null)
                return;

            // Index 0 shows the full bar and index 1 a minimized one; other panorama items keep
            // whatever mode was last set.
            if (panorama.SelectedIndex == 0)
            {
                _vm.AppBar.Mode = ApplicationBarMode.Default;
            }
            else if (panorama.SelectedIndex == 1)
            {
                _vm.AppBar.Mode = ApplicationBarMode.Minimized;
            }
        }
    }
}
