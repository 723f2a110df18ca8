/*
 * Does the same conversion as the IPEPConverter in the Converter namespace: an IPEndPoint becomes
 * its address:port text, and text is parsed back through StringConverter.ToIPEndPoint.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Misc;

namespace LANROTEC.FeedbackRenZiJia.UI.Client.UIModule {
    public class IPEPConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var cv = (System.Net.IPEndPoint)value;
            return cv.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var cv = (string)value;
            return StringConverter.ToIPEndPoint(cv);
        }

    }
}
