/*
 * Converts a Visibility into a boolean that is true only for Visible, so Collapsed gives false;
 * converting back returns the value unchanged.
 */
namespace vneslightmangopublic1.Converters
{
	using System;
	using System.Windows;
	using System.Windows.Data;

	public class VisibilityToBooleanConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var target = (Visibility)value;

			return target == Visibility.Visible;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return value;
		}

		#endregion
	}
}
