/*
 * Multi-binding converter that returns true when the first of three bound numbers is greater than
 * the second minus the third, so it is within that margin of the second or above it; converting
 * back is not supported.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace LANROTEC.Winder.UI.Client.Converter
{
    public class IsGTMultiValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Count() != 3)
                return false;
            double[] ds=new double[3];
            for (int i = 0; i < 3; i++)
            {
                // Each value is parsed from its ToString using the current culture, not the
                // culture argument. A count other than three, or any value that fails to parse,
                // yields false.
                if (!double.TryParse(values[i].ToString(), out ds[i]))
                    return false;
            }
            // Example: 950, 1000, 100 gives 950 > 900, so true; 850, 1000, 100 gives false.
            if (ds[0] > ds[1] - ds[2])
                return true;
            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
