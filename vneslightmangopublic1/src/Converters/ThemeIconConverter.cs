/*
 * Maps an icon name to a bitmap in the folder of the current phone theme. The theme is worked out
 * once and stored in App.Theme for later calls.
 */
namespace vneslightmangopublic1.Converters
{
	using System;
	using System.Windows;
	using System.Windows.Data;
	using System.Windows.Media.Imaging;

	public class ThemeIconConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var iconName = (string) value;
			if (string.IsNullOrEmpty(App.Theme))
				App.Theme = (Visibility) Application.Current.Resources["PhoneDarkThemeVisibility"] ==
				            Visibility.Visible
				            	? "Dark"
				            	: "Light";

			// With a dark theme, the name "add" resolves to the relative path
			// /AppIcons/Dark/add.png.
			var image = new BitmapImage(new System.Uri(string.Format("/AppIcons/{0}/{1}.png", App.Theme, iconName), UriKind.Relative));

			return image;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return value;
		}

		#endregion
	}
}
