/*
 * Turns on the page's two cloud buttons (browseSkydrive and backupStates) only while the cloud
 * view model reports a connection, and turns them on again when a login event arrives. On each
 * arrival the page hands SetBusy to the AddGame view model, puts the cloud view model's shared
 * sign-in button into SkyDrivePanel and subscribes to LoggedIn. Leaving the page undoes the
 * subscription and takes the button back out. While SetBusy has marked the page busy, the back key
 * is blocked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Telerik.Windows.Controls;
using vneslightmangopublic1.ViewModel;
namespace vneslightmangopublic1 {
    public partial class AddGamePage : PhoneApplicationPage {
        /// <summary>
        /// Written only by SetBusy and read by OnBackKeyPress, so the back key is blocked exactly
        /// while the view model reports work in progress.
        /// </summary>
        bool _isBusy = false;
        public AddGamePage() {
            InitializeComponent();
            BackKeyPress += OnBackKeyPress;
        }


        void OnBackKeyPress(object sender, CancelEventArgs e) {
            // Setting Cancel keeps the page open until the view model calls SetBusy(false).
            e.Cancel = _isBusy;
            if (_isBusy) {
                var messageText = "Please wait while the current operation completes.";



                RadMessageBox.Show("error", MessageBoxButtons.OK, messageText);

                return;
            }
        }
        protected override void OnNavigatedTo(NavigationEventArgs e) {
            CloudStorageViewModel cloudVM = App.Locator.Cloud;
            if (cloudVM.IsConnected) {
                EnableBrowseButton(true);
            } else {
                EnableBrowseButton(false);
            }


            // The AddGame view model calls SetBusy to show or hide the overlay, and it is
            // re-registered on every arrival.
            App.Locator.AddGame.SetBusyIndicator(SetBusy);
            AddSignInButton(cloudVM);

            // OnNavigatedFrom removes this handler, so repeated visits don't add up to several
            // handlers.
            cloudVM.DataService.LoggedIn += (DataService_LoggedIn);
            base.OnNavigatedTo(e);
        }

        void SetBusy(bool isBusy, string text) {
            _isBusy = isBusy;
            if (isBusy) {
                // Backdrop
                float opacity = 0.5f;
                ContentPanel.Opacity = opacity;
                TitlePanel.Opacity = opacity;
                // Half opacity plus disabled hit testing dims both panels and blocks input to them
                // while busyIndicator shows the text.
                ContentPanel.IsHitTestVisible = false;
                TitlePanel.IsHitTestVisible = false;



                busyIndicator.Content = text;
                busyIndicator.Visibility = Visibility.Visible;
            } else {
                float opacity = 1.0f;
                ContentPanel.Opacity = opacity;
                TitlePanel.Opacity = opacity;
                ContentPanel.IsHitTestVisible = true;
                TitlePanel.IsHitTestVisible = true;


                busyIndicator.Visibility = Visibility.Collapsed;
            }
            busyIndicator.IsRunning = isBusy;

        }
        protected override void OnNavigatedFrom(NavigationEventArgs e) {
            CloudStorageViewModel cloudVM = App.Locator.Cloud;

            cloudVM.DataService.LoggedIn -= DataService_LoggedIn;
            // The button belongs to the cloud view model, and a Silverlight element can have only
            // one parent, so it must be taken out before another page can host it.
            if (SkyDrivePanel.Children.Contains(cloudVM.SignInButton)) {
                SkyDrivePanel.Children.Remove(cloudVM.SignInButton);
            }
            base.OnNavigatedFrom(e);
        }


        void AddSignInButton(CloudStorageViewModel cloudVM) {
            if (SkyDrivePanel.Children.Contains(cloudVM.SignInButton)) {
                return;
            }
            // Index 1 puts the button after the panel's first child, so the panel must already
            // hold at least one child.
            SkyDrivePanel.Children.Insert(1, cloudVM.SignInButton);
        }


        void NavigateToSkyDrive(object sender, RoutedEventArgs e) {
            NavigationService.Navigate(new Uri("/CloudStoragePage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// After a sign-in, the buttons are enabled and the page goes straight to the cloud storage
        /// page.
        /// </summary>
        void DataService_LoggedIn(object sender, EventArgs e) {
            EnableBrowseButton(true);
            NavigateToSkyDrive(this, null);
        }

        void EnableBrowseButton(bool enable) {
            browseSkydrive.IsEnabled = enable;
            backupStates.IsEnabled = enable;
        }
    }
}
