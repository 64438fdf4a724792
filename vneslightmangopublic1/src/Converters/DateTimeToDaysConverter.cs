/*
 * Turns a bound DateTime into relative text such as "3 days ago", picking the largest whole unit
 * of time elapsed since then; converting back returns the value unchanged.
 */
namespace vneslightmangopublic1.Converters
{
    using System;
    using System.Windows;
    using System.Windows.Data;

    public class DateTimeToDaysConverter : IValueConverter
    {
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
            // A null value is treated as DateTime.MinValue, and a value of any other type fails
            // this unboxing cast.
            var date = (DateTime)(value ?? DateTime.MinValue);

            // A null or DateTime.MinValue stands for a date that was never set and shows as "never".
            if (date == DateTime.MinValue)
                return "never";

            var now = DateTime.Now;
            var diff = now.Subtract(date);

            // Only the largest nonzero part is shown: 1 day 5 hours gives "1 day ago", and 0 days
            // 2 hours gives "2 hours ago". A future date has negative parts, so it ends at "less
            // than a minute ago".
            if (diff.Days > 0)
            {
                var plural = diff.Days > 1 ? "s" : "";
                return string.Format("{0} day{1} ago", diff.Days, plural);
            }

            if (diff.Hours > 0)
            {
                var plural = diff.Hours > 1 ? "s" : "";
                return string.Format("{0} hour{1} ago", diff.Hours, plural);
            }

			if (diff.Minutes > 0)
			{
				var plural = diff.Minutes > 1 ? "s" : "";
				return string.Format("{0} minute{1} ago", diff.Minutes, plural);
			}

			return "less than a minute ago";
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return value;	
		}

			#endregion
	}
}
