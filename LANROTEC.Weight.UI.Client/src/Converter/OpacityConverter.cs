/*
 * Maps a Visibility to an opacity. Visible gives 1, and any other state gives 0.2, so the element
 * stays faintly visible.
 */
using System;
using System.Windows.Data;

namespace LANROTEC.Weight.UI.Client.Converter
{
    public class OpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed Visibility. Mixing 1 and 0.2 in the conditional makes the
            // result a double, so Visible yields 1.0.
            return (System.Windows.Visibility)value == System.Windows.Visibility.Visible ? 1 : 0.2;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
