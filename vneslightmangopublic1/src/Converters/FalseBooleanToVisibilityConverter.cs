/*
 * Inverts a boolean into a visibility for bindings: true collapses the element and false shows it;
 * converting back returns the value unchanged.
 */
namespace vneslightmangopublic1.Converters
{
	using System;
	using System.Windows;
	using System.Windows.Data;

	public class FalseBooleanToVisibilityConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A null or non-boolean value fails this unboxing cast.
			var target = (bool)value;

			return target ? Visibility.Collapsed : Visibility.Visible;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return value;
		}

		#endregion
	}
}
