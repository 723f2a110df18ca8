/*
 * Value converter that turns a nonzero int group value into true and zero into false, and turns it
 * back to 1 or 0.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using LANROTEC.Thick.Base;
using Misc;
using System.Windows.Forms.DataVisualization.Charting;

namespace ThickTcpUiInWindow
{
    /// <summary>
    /// 判断时数据组ID
    /// </summary>
    public class Group2boolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast needs a boxed int; any other type, or null, throws instead of
            // converting.
            int val = (int)value;
            // Any nonzero value maps to true, so 2 or -1 both give true, and converting back
            // yields 1, not the original number.
            if (val == 0)
                return false;
            else
                return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool val = (bool)value;
            if (!val)
                return 0;
            else
                return 1;
        }
    }
  

}
