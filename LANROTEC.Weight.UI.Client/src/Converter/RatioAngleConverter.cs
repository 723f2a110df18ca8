using System;
using System.Globalization;
using System.Windows.Data;

namespace LANROTEC.Weight.UI.Client.Converter
{
    /// <summary>
    /// (Ratio, Total) -> Ratio / Total scaled by the parameter: 360 gives PercentRing2's arc angle,
    /// 100 its percentage.
    /// </summary>
    public class RatioAngleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return (double)values[0] / (double)values[1] * double.Parse((string)parameter, CultureInfo.InvariantCulture);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
