using System.Windows;
using System.Windows.Controls;
using LANROTEC.ControlLibrary;

namespace ThickTcpUiInWindow
{
    /// <summary>
    /// Window_ABHelper.xaml 的交互逻辑
    /// </summary>
    public partial class Window_ABHelper : WindowBigClose
    {
        ABHelper mABHelper;
        public double A, B;
        public Window_ABHelper()
        {
            InitializeComponent();
            mABHelper = new ABHelper();
            this.DataContext = mABHelper;
            
        }
        /// <summary>
        /// Seeds the dialog with the current slope and offset; A and B keep these start values
        /// until the caller reads them again.
        /// </summary>
        public void Init(double Comp,double Shift)
        {
            mABHelper.A = Comp;
            mABHelper.B = Shift;
            A = mABHelper.A;
            B = mABHelper.B;
        }
        /// <summary>
        /// Closing with true only tells the caller to accept; the caller then reads the edited
        /// values from the bound helper.
        /// </summary>
        private void button_apply_Click(object sender, RoutedEventArgs e)
        {
            A = mABHelper.A;
            B = mABHelper.B;
            this.DialogResult = true;
        }
    }
}
