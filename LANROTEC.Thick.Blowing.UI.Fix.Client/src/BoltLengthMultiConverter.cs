/*
 * Multi-binding converter that turns a double speed, a TimeSpan period and an int count into the
 * period's minutes divided by count, times speed.
 */
namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
	using System;
	using System.Globalization;
	using System.Linq;
	using System.Windows.Data;

	public class BoltLengthMultiConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			if (values.Count() != 3)
			{
				return null;
			}
			if (values[0] is double && values[1] is TimeSpan && values[2] is int)
			{
				double speed = (double)values[0];
				TimeSpan period = (TimeSpan)values[1];
				int count = (int)values[2];
				// Example: 10 minutes, count 5, speed 2 gives 10 / 5 * 2 = 4.
				return period.TotalMinutes / count * speed;
			}
			return null;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
