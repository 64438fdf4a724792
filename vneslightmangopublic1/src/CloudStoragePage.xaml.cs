/*
 * Shows the page for the cloud storage view model and blocks the user while that view model
 * reports work in progress. On each navigation to the page it fetches the shared view model from
 * App.Locator and hands it SetBusy. From then on the view model drives the dimming, the busy
 * indicator and the back-key lock. Leaving the page drops the reference. The application bar holds
 * one refresh button that asks the view model to reload the current folder.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using vneslightmangopublic1.ViewModel;

namespace vneslightmangopublic1
{
    public partial class CloudStoragePage : PhoneApplicationPage
    {
        /// <summary>
        /// Set only while the page is shown; OnNavigatedFrom clears it again.
        /// </summary>
        private CloudStorageViewModel _vm;
        /// <summary>
        /// Mirrors the last SetBusy call; OnBackKeyPress reads it to decide whether to cancel back
        /// navigation.
        /// </summary>
        private bool _isBusy;

        public CloudStoragePage()
        {
            InitializeComponent();

            BackKeyPress += OnBackKeyPress;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // App bar is built on a fresh navigation; on a back navigation the page keeps the one
            // it already has, and a page made anew after tombstoning builds its own.
            if (e.NavigationMode == NavigationMode.New || ApplicationBar == null)
            {
                CreateApplicationBar();
            }

            _vm = App.Locator.Cloud;
            // The callback is registered on every navigation to the page, so the view model can
            // drive the busy state of this page instance.
            _vm.SetBusyAction(SetBusy);
            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            _vm = null;
            base.OnNavigatedFrom(e);
        }

        private void OnBackKeyPress(object sender, CancelEventArgs e)
        {
            // Back navigation is cancelled exactly while busy, so the page cannot be left in the
            // middle of an operation.
            e.Cancel = _isBusy;
            if(_isBusy)
            {
                string message = "Please wait while the current operation completes.";
                RadMessageBox.Show("error", MessageBoxButtons.OK, message);
            }
        }

        private void SetBusy(bool isBusy)
        {
            _isBusy = isBusy;
            if (isBusy)
            {
                const float disabled = 0.5f;
                // Half opacity shows that the title and content are unavailable, and turning off
                // hit testing also stops them from taking input.
                ContentPanel.Opacity = disabled;
                TitlePanel.Opacity = disabled;
                ContentPanel.IsHitTestVisible = false;
                TitlePanel.IsHitTestVisible = false;
                busyIndicator.Visibility = Visibility.Visible;
            }
            else
            {
                const float enabled = 1;
                ContentPanel.Opacity = enabled;
                TitlePanel.Opacity = enabled;
                ContentPanel.IsHitTestVisible = true;
                TitlePanel.IsHitTestVisible = true;
                busyIndicator.Visibility = Visibility.Collapsed;
            }
            busyIndicator.IsRunning = isBusy;
        }

        private void CreateApplicationBar()
        {
            // The theme resource is Visible on a dark theme and picks the icon folder, e.g. a dark
            // theme gives /AppIcons/Dark/refresh.png.
            bool isDarkTheme = (Visibility) Resources["PhoneDarkThemeVisibility"] == Visibility.Visible;
            string iconTheme = isDarkTheme ? "Dark" : "Light";

            string refreshIconPath = string.Format("/AppIcons/{0}/refresh.png",iconTheme);
            var refresh = new ApplicationBarIconButton(new System.Uri(refreshIconPath, System.UriKind.Relative)) { Text = "refresh" };
            
            // The view model is read from the locator at click time rather than from _vm.
            refresh.Click += (s, e) => App.Locator.Cloud.RefreshCurrentFolder();

            var appBar = new ApplicationBar();
            appBar.Buttons.Add(refresh);

            ApplicationBar = appBar;
        }

        private void radDataBoundListBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Clears the busy state once the list has loaded, restoring opacity and input and
            // hiding the indicator.
            SetBusy(false);
        }

    }
}
