/*
 * Binding converters for graph settings text. IntMsConverter labels a sampling interval,
 * TimeLenConverter turns an interval and a point count into a total duration in seconds, and
 * TimeLen2FileSizeConverter returns the length unchanged. Intervals below 10 count in units of
 * 1.28 ms.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace ThickTcpUiInWindow.UIModule
{
    public class IntMsConverter : IValueConverter
    {
        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int i = (int)value;
            // Examples: 1 gives 1.28ms, 50 gives 50ms, and 1000 gives 1s. ToString uses the
            // current culture, not the culture argument.
            if (i < 10)
                return (1.28 * i).ToString() + "ms";
            else if (i >= 1000)
                return ((double)i / 1000).ToString() + "s";
            else
                return i.ToString() + "ms";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
    public class TimeLenConverter : IMultiValueConverter
    {
        #region IMultiValueConverter 成员

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any other input shape, including a missing or non-int value, yields the text "null".
            if (values.Length == 2 && values[0] is int && values[1] is int)
            {
                int interval = (int)values[0];
                int len = (int)values[1];
                double ms;
                // Example: interval 1 with 4000 points is 5120 ms, shown as 5.1s. Interval 100
                // with 500 points is 50000 ms, shown as 50.0s.
                if (interval < 10)
                    ms = 1.28 * interval * len;
                else
                    ms = interval * len;
                // Converting through ticks truncates to whole ticks before the result is turned
                // into seconds.
                return TimeSpan.FromTicks((long)(TimeSpan.TicksPerMillisecond * ms)).TotalSeconds.ToString("F1") + "s";
            }
            else
                return "null";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
    public class TimeLen2FileSizeConverter : IValueConverter
    {
        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed int, or the cast throws.
            int len = (int)value;
            return len;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

}
