using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LANROTEC.Weight.UI.Client.Converter
{
    /// <summary>
    /// BinCnt -> Visible when the bin number in the parameter is one of the weigher's bins, so
    /// Page_Ingredient shows only the bins a weigher has.
    /// </summary>
    public class BinVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)value >= int.Parse((string)parameter) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
