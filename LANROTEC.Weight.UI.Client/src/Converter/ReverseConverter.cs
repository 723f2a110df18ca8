/*
 * Holds ConvertBack for the partial ReverseConverter. It always throws, so bindings using this
 * converter must not write back to their source.
 */
using System;
using System.Windows.Data;

namespace LANROTEC.Weight.UI.Client.Converter
{
    public partial class ReverseConverter : IValueConverter
    {
        #region IValueConverter Members

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
