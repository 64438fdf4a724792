/*
 * Value converters for XAML bindings: one paints a ROM status green or red, and the other turns a
 * flag into a visibility.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using vneslightmangopublic1.DB;

namespace vneslightmangopublic1.Converters
{
    public class ROMStatusToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing throws if the bound value is null or is not a ROMStateStatus.
            var status = (ROMStateStatus)value;
            switch (status)
            {
                case ROMStateStatus.OK:
                    return new SolidColorBrush(System.Windows.Media.Colors.Green);
                // Every status other than OK, including Unknown and Duplicate, is shown in red.
                default:
                    return new SolidColorBrush(System.Windows.Media.Colors.Red);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }

    public class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // False maps to Collapsed, so the element also gives up its layout space.
            return (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
