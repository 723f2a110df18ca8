/*
 * Converts between byte arrays and hex text for WPF bindings, writing each byte as two uppercase
 * hex digits with no separators and parsing such text back into bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Data;

namespace ThickTcpUiInWindow
{
	public class BytesConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null) return "";
			byte[] data = (byte[])value;
			string ret = "";
			for (int i = 0; i < data.Length; i++) ret += data[i].ToString("X2");
			return ret;
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string str = (string)value;
			string hex = "";
			List<byte> datas = new List<byte>();
			for (int i = 0; i < str.Length; i++)
			{
				if (str[i] != ' ') hex += str[i];
				// A byte is emitted after two hex digits or when a space ends a one-digit group,
				// so "A 1B" gives {0x0A, 0x1B}; parsing stops at the first unparsable group,
				// keeping the bytes already read.
				if ((str[i] == ' ' && hex.Length != 0) || hex.Length >= 2)
				{
					byte d = 0;
					if (byte.TryParse(hex, System.Globalization.NumberStyles.AllowHexSpecifier, null, out d))
					{
						datas.Add(d);
					}
					else
					{
						break;
					}
					hex = "";
				}
			}
			return datas.ToArray();
        }
    }
}
