/*
 * Multi-binding converter that shows an element only when both bound booleans are true. Any other
 * input, including a wrong value count or non-boolean values, yields Hidden, which still reserves
 * the element's layout space.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace ThickTcpUiInWindow.UIModule
{
    public class AnaylzeButtonVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length == 2 && values[0] is bool && values[1] is bool)
            {
                // Index 1 is read as the running flag and index 0 as the visibility flag; the test
                // is a plain AND, so their order does not change the result.
                bool autoPosIsRunning = (bool)values[1];
                bool autoPosVisibility = (bool)values[0];
                if (autoPosIsRunning && autoPosVisibility)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
            else
            {
                return Visibility.Hidden;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
