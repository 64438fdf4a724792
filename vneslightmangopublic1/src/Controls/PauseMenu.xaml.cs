/*
 * Pause overlay control that turns its button clicks into events for the host page and switches
 * its own layout between portrait and landscape with storyboards. Each click handler re-raises its
 * event with the control as sender, and the sound toggle reports its checked state through a
 * callback. The host shows or hides the menu through IsVisible and sets the orientation through
 * GoPortrait and GoLandscape, which skip the storyboard when that orientation is already current.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace vneslightmangopublic1.Controls
{
    public partial class PauseMenu : UserControl
    {
        public event RoutedEventHandler Resume;
        public event RoutedEventHandler Save;
        public event RoutedEventHandler Load;
        public event RoutedEventHandler MainMenu;
        public event RoutedEventHandler Reset;
        public Action<bool> SoundChanged;
        public bool _isVisible;

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                // Only a real change touches the layout, so setting the same value twice does
                // nothing.
                if (value != _isVisible)
                {
                    LayoutRoot.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                    _isVisible = value;
                }
            }
        }

        public PageOrientation CurrentOrientation { get; private set; }

        public PauseMenu()
        {
            InitializeComponent();
            // Starts as Landscape so the GoPortrait call below does not return early and the
            // portrait storyboard actually runs.
            CurrentOrientation = PageOrientation.Landscape;

            GoPortrait();

            // Trick for making sure all sizes are correct.
            LayoutRoot.Visibility = Visibility.Visible;

            // Measured and arranged at 480 by 800, the portrait page size, while visible, since a
            // collapsed element gets no layout pass.
            LayoutRoot.Measure(new Size(480, 800));
            LayoutRoot.Arrange(new Rect(0, 0, 480, 800));

            LayoutRoot.Visibility = Visibility.Collapsed;
        }

        private void ResumeOnClick(object sender, RoutedEventArgs e)
        {
            if (Resume != null)
                Resume(this, e);
        }

        private void SaveOnClick(object sender, RoutedEventArgs e)
        {
            if (Save != null)
                Save(this, e);
        }

        private void LoadOnClick(object sender, RoutedEventArgs e)
        {
            if (Load != null)
                Load(this, e);
        }

        private void MainMenuOnClick(object sender, RoutedEventArgs e)
        {
            if (MainMenu != null)
                MainMenu(this, e);
        }

        public void GoLandscape()
        {
            if (CurrentOrientation == PageOrientation.Landscape)
                return;

            LandscapeStoryboard.Begin();
            CurrentOrientation = PageOrientation.Landscape;
        }

        public void GoPortrait()
        {
            if (CurrentOrientation == PageOrientation.Portrait)
                return;

            PortraitStoryboard.Begin();
            CurrentOrientation = PageOrientation.Portrait;
        }

        private void ResetOnClick(object sender, RoutedEventArgs e)
        {
            if (Reset != null)
                Reset(this, e);
        }

        private void SoundOnClick(object sender, RoutedEventArgs e)
        {
            // An unset checked state counts as false.
            if (SoundChanged != null)
                SoundChanged(soundButton.IsChecked.GetValueOrDefault());
        }
    }
}
