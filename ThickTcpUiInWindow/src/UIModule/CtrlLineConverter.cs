/*
 * Multi-binding converter that multiplies an integer by a double factor and truncates the product
 * to int; for example 500 and 0.8 give 400. A value count other than two, or the wrong types,
 * yields null, and converting back throws.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace ThickTcpUiInWindow.UIModule
{
    public class CtrlLineConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Count() != 2)
                return null;
            else if (!(values[0] is int && values[1] is double))
                return null;
            else
            {
                int alarm = (int)values[0];
                double alarmline = (double)values[1];

                // The int cast truncates toward zero, so 7 * 0.5 = 3.5 gives 3 and -7 * 0.5 gives
                // -3.
                return (int)(alarm * alarmline);
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
