using System.Windows;

namespace LANROTEC.ControlLibrary
{
    /// <summary>
    /// Asks the operator to confirm: true for OK.
    /// </summary>
    public static class MyMessageBox
    {
        public static bool? Show(string message)
        {
            return MessageBox.Show(message, "", MessageBoxButton.OKCancel) == MessageBoxResult.OK;
        }
    }
}
