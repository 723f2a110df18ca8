/*
 * Multi-binding converter that scales a total width by the ratio current/max, clamped to 0..1. It
 * returns 100 when it is not given exactly three values.
 */
using System;
using System.Windows.Data;

namespace LANROTEC.Winder.UI.Client.Converter
{
    public class RatioConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Length == 3)
            {
                double ratio;
                double current = System.Convert.ToDouble(values[0]);
                double max = System.Convert.ToDouble(values[1]);
                double totalWidth = System.Convert.ToDouble(values[2]);

                // A max of zero or less forces the ratio to 0, which also avoids dividing by zero.
                if (max <= 0)
                    ratio = 0;
                else
                    ratio = current / max;

                if (ratio < 0)
                    ratio = 0;
                else if (ratio > 1)
                    ratio = 1;

                // Example: current 30, max 120, width 200 gives 0.25 * 200 = 50; current 150
                // clamps to 1 and gives 200.
                return totalWidth * ratio;
            }
            else
            {
                return 100;
            }
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
