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
        /// Seeds the dialog with the current slope and offset.
        /// </summary>
        public void Init(double Comp,double Shift)
        {
            mABHelper.A = Comp;
            mABHelper.B = Shift;
            A = mABHelper.A;
            B = mABHelper.B;
        }
        /// <summary>
        /// Copies the edited slope and offset to A and B, where the caller reads them.
        /// </summary>
        private void button_apply_Click(object sender, RoutedEventArgs e)
        {
            A = mABHelper.A;
            B = mABHelper.B;
            this.DialogResult = true;
        }
    }
}
