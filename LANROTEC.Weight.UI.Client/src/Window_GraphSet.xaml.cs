/*
 * A WPF settings dialog that exposes four integer values as properties and binds its own XAML to
 * them. Each setter stores a value and raises PropertyChanged only when the value actually
 * changes. The OK button ends the dialog with a true result, so whoever opened it can read the
 * values back.
 */
using System.Windows;
using LANROTEC.Weight.UI.Client;
using System.ComponentModel;
using LANROTEC.ControlLibrary;

namespace LANROTEC.Weight.UI.Client
{
	//显示管理界面
	public partial class Window_GraphSet : WindowBigClose, INotifyPropertyChanged
    {
        public int FlowInterval
		{
            get { return flowinterval; }
            set
            {
                if (flowinterval == value) return;
             
                // Values below 1 are raised to 1. For example, setting 0 while the stored value is
                // 2 stores 1, but setting 0 while it is already 1 sends no notification.
                if (value < 1)
                    value = 1;
                if (flowinterval != value)
                {
                    flowinterval = value;
                    NotifyPropertyChanged("FlowInterval");
                }
            }

        }

		int flowinterval = 2;              //流程图监控间隔时间

        public int FlowListSize
        {
            get { return flowlistsize; }
            set
            {
                if (flowlistsize != value)
                {
                    flowlistsize = value;
                    NotifyPropertyChanged("FlowListSize");
                }
            }
        }

		int flowlistsize = 400;              //流程图列表保存大小

        public int FlowSaveRows
        {
            get { return flowsaverows; }
            set
            {
                if (flowsaverows != value)
                {
                    flowsaverows = value;
                    NotifyPropertyChanged("FlowSaveRows");
                }
            }
        }

        int flowsaverows = 200;              //流程图列表保存大小

        int xrange;
        public int XRange
        {
            get { return xrange; }
            set
            {
                if (xrange != value)
                {
                    xrange = value;
                    NotifyPropertyChanged("XRange");
                }
            }
        }

        public Window_GraphSet()
		{
			this.InitializeComponent();
            // Pointing the DataContext at the window itself lets the XAML bindings resolve against
            // these properties.
            this.DataContext = this;
		}

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            // Makes ShowDialog return true.
            this.DialogResult = true;
            this.Close();
        }

        protected void NotifyPropertyChanged(string propertyname)
        {
            // The handler is null while nothing has subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

    }
}
