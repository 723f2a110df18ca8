using System;
using System.Globalization;
using System.Windows.Data;

namespace ThickTcpUiInWindow.Converter
{
    /// <summary>
    /// (FirstBoltNo, BoltNo) -> the bolt's index, BoltNo - FirstBoltNo.
    /// </summary>
    public class BoltNo2BoltIndexConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)values[1] - (int)values[0];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// True when the value equals the ConverterParameter.
    /// </summary>
    public class Equals2BoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A radio button's IsChecked for the enum value given as ConverterParameter; checking it
    /// sets that value.
    /// </summary>
    public class EnumToIsCheckedConverter<T> : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? parameter : Binding.DoNothing;
        }
    }
}
