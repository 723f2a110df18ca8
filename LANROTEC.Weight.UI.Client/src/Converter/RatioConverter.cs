/*
 * Scales a ushort by a numeric converter parameter for display and divides it back out when the
 * text is edited. For example, with parameter "2", the value 50 shows as 100.0 and the text "100"
 * returns 50.
 */
using System;
using System.Windows.Data;

namespace LANROTEC.Weight.UI.Client.Converter
{
    public class RatioConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed ushort. A boxed value of any other type fails to unbox.
            ushort v = (ushort)value;

            string pValue = (string)parameter;
            double ratio;
            // If the parameter is missing or not a number, the value passes through as an unscaled
            // double.
            if (!double.TryParse(pValue, out ratio))
                return (double)v;
            else
                return v * ratio;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string v = (string)value;

            double dv;
            // Text that does not parse makes ConvertBack return null instead of a ushort.
            if (!double.TryParse(v, out dv))
                return null;
            else
            {
                // A parameter that is not a string becomes null here and is handled like an
                // unparsable one, so no division takes place.
                string pValue = parameter as string;
                double ratio;
                if (!double.TryParse(pValue, out ratio))
                    return (ushort)dv;
                else
                    return (ushort)(dv / ratio);
            }
        }

        #endregion
    }
}
