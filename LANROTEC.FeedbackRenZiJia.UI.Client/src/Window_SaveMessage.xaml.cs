/*
 * Confirmation dialog whose OK and Cancel buttons set DialogResult to true or false and close it,
 * so the caller can act on the result of ShowDialog.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using LANROTEC.ControlLibrary;

namespace LANROTEC.FeedbackRenZiJia.UI.Client
{
    public partial class Window_SaveMessage : WindowBigClose
    {
        public Window_SaveMessage()
        {
            InitializeComponent();
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
