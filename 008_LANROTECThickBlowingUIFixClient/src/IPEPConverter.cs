namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
	using System;
	using System.Globalization;
	using System.Net;
	using System.Windows.Data;

	/// <summary>
	/// Shows an IPEndPoint as "ip:port" and reads it back from that text.
	/// </summary>
	public class IPEPConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return ((IPEndPoint)value).ToString();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Misc.StringConverter.ToIPEndPoint((string)value);
		}
	}
}
