/*
 * Binding converter that returns true only for FR_DATA_TYPE.Valid and false for every other value.
 * The value is cast directly, so null or a boxed value of an unrelated type throws instead of
 * returning false. Converting back throws.
 */
using System;
using System.Windows.Data;
using LANROTEC.Thick.BulkDataModule;

namespace ThickTcpUiInWindow.UIModule
{
    public class IsValidConverter : IValueConverter
    {
        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            FR_DATA_TYPE type = (FR_DATA_TYPE)value;
            if (type == FR_DATA_TYPE.Valid)
                return true;
            else
                return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
