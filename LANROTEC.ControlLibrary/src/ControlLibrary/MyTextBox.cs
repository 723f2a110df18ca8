using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LANROTEC.ControlLibrary
{
    /// <summary>
    /// A text box for a number. Typing keeps at most IntegerNumber digits before the point and
    /// DecimalNumber after it, and a minus sign only when PositiveNumber is off. On leaving, a text
    /// that is no number, lies outside MinValue..MaxValue, is negative while PositiveNumber is on,
    /// or is zero while ZeroNumber is off, is put back to the text the box had on entering, so the
    /// binding gets only valid values.
    /// </summary>
    public class MyTextBox : TextBox
    {
        public int IntegerNumber { get; set; } = 10;
        public int DecimalNumber { get; set; } = 2;
        public bool PositiveNumber { get; set; }
        public bool ZeroNumber { get; set; } = true;
        public double MaxValue { get; set; } = double.MaxValue;
        public double MinValue { get; set; } = double.MinValue;

        string entered;

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            entered = Text;
            base.OnGotFocus(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            string text = Text.Remove(SelectionStart, SelectionLength).Insert(SelectionStart, e.Text);
            string pattern = "^" + (PositiveNumber ? "" : "-?") + @"\d{0," + IntegerNumber + "}"
                + (DecimalNumber > 0 ? @"(\.\d{0," + DecimalNumber + "})?" : "") + "$";
            e.Handled = !Regex.IsMatch(text, pattern);
            base.OnPreviewTextInput(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            double v;
            if (!double.TryParse(Text, NumberStyles.Float, CultureInfo.InvariantCulture, out v)
                || v > MaxValue || v < MinValue || (PositiveNumber && v < 0) || (!ZeroNumber && v == 0))
                Text = entered;
            base.OnLostFocus(e);
        }
    }
}
