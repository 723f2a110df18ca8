/*
 * Dialog bound to its own Old and New integers. It raises PropertyChanged only when a value really
 * changes and closes with a true DialogResult when apply is clicked.
 */
using System.Windows;
using System.ComponentModel;

namespace ThickTcpUiInWindow
{
    /// <summary>
    /// Window_ADScale.xaml 的交互逻辑
    /// </summary>
    public partial class Window_ADScale : LANROTEC.ControlLibrary.WindowBigClose, INotifyPropertyChanged
    {
    	private int old = 0;
        private int _new = 0;
        public int Old
        {
            get { return old; }
		    set { if (old != value) { old = value; NotifyPropertyChanged("Old"); } }
        }
        public int New
        {
            get { return _new; }
            set { if (_new != value) { _new = value; NotifyPropertyChanged("New"); } }
        }
        
      
        public Window_ADScale()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        private void button_apply_Click(object sender, RoutedEventArgs e)
        {
           // DialogResult can be set only on a window shown with ShowDialog. The caller then gets
           // true and can read Old and New.
           this.DialogResult = true;
           this.Close();
        }

        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
