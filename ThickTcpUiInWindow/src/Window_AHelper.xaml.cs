using System.Windows;
using System.Windows.Controls;
using LANROTEC.ControlLibrary;

namespace ThickTcpUiInWindow
{
    /// <summary>
    /// Window_AHelper.xaml 的交互逻辑
    /// </summary>
    public partial class Window_AHelper : WindowBigClose
    {
        ABHelper mABHelper;
        public double A ;
        public Window_AHelper()
        {
            InitializeComponent();
            mABHelper = new ABHelper();
            this.DataContext = mABHelper;
            
        }
        /// <summary>
        /// Seeds the dialog with the current slope.
        /// </summary>
        public void Init(double Comp)
        {
            mABHelper.A = Comp;
            A = mABHelper.A;          
        }
        /// <summary>
        /// Copies the edited slope to A, where the caller reads it.
        /// </summary>
        private void button_apply_Click(object sender, RoutedEventArgs e)
        {
            A = mABHelper.A;
            this.DialogResult = true;
        }
    }
}
