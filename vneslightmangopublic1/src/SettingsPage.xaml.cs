/*
 * Settings page that, on its first load, adds a keyboard configuration control when the device has
 * a hardware keyboard and removes the keyboard pivot otherwise. Leaving the page saves the
 * settings through the view model.
 */
namespace vneslightmangopublic1
{
	using System;
	using System.Windows;
	using Microsoft.Phone.Controls;
	using Telerik.Windows.Controls;
using System.Windows.Navigation;
using vneslightmangopublic1.ViewModel;

	public partial class SettingsPage : PhoneApplicationPage
	{
        /// <summary>
        /// The empty delegate keeps the event non-null, so raising it needs no null check.
        /// </summary>
        public event EventHandler NavigatedFrom = delegate { };
        public void OnNavigatedFrom() { NavigatedFrom(this, EventArgs.Empty); }

        private Controls.KeyboardConfig keyboardConfig;

        public SettingsPage()
        {
			InitializeComponent();
			Loaded += OnLoaded;
			// Leaving the page saves the settings through the view model's save command.
			NavigatedFrom += (s, e) => App.Locator.Settings.DoSaveChanges.Execute(null);
		}

        bool _isLoaded;

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Loaded can fire again when the page is shown anew. The flag keeps the control from
			// being added twice and the pivot from being removed twice.
			if (!_isLoaded)
			{
				if (App.Locator.AppSettingsCache.Data.HasKeyboard)
				{
					keyboardConfig = new Controls.KeyboardConfig();
					keyboardConfig.Load(Orientation);
					OrientationChanged += keyboardConfig.OnOrientationChanged;
					keyboardPanel.Children.Add(keyboardConfig);
				}
				else
				{
					MainPivot.Items.Remove(keyboardPivot);
				}
				_isLoaded = true;
			}
		}

    	protected override void OnNavigatedFrom(NavigationEventArgs e)
		{
			 // Raises NavigatedFrom before the base call, which runs the save hooked up in the
			 // constructor.
			 OnNavigatedFrom();

			base.OnNavigatedFrom(e);
		}
	}
}
