/*
 * Dialog for a product name. The caller may set FileName before showing it, the text box shows
 * that value on load, and Save copies the edited text back and sets DialogResult to true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using LANROTEC.ControlLibrary;

namespace LANROTEC.FeedbackRenZiJia.UI.Client
{
    public partial class Window_Save : WindowBigClose
    {
        public string FileName;

        public Window_Save()
        {
            InitializeComponent();
        }

        private void button_save_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            FileName = textbox_productname.Text;
        }

        private void WindowBigClose_Loaded(object sender, RoutedEventArgs e)
        {
            textbox_productname.Text = FileName;
        }
    }
}
