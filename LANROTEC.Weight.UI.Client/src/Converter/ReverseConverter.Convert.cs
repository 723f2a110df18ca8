using System;
using System.Windows.Data;

namespace LANROTEC.Weight.UI.Client.Converter
{
    public partial class ReverseConverter
    {
        /// <summary>
        /// The other half of the converter: a bool shows as its opposite.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
