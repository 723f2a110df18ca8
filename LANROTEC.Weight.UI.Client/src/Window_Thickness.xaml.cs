/*
 * A dialog that collects set thickness, film width, rim width and a rim-recycle flag. It starts
 * from the defaults 80, 500, 10 and true, and binds to itself. OK checks the values before it
 * closes the dialog with a true result.
 */
using LANROTEC.ControlLibrary;
using System.ComponentModel;
using System.Windows;

namespace LANROTEC.Weight.UI.Client
{
    /// <summary>
    /// Window_Thickness.xaml 的交互逻辑
    /// </summary>
    public partial class Window_Thickness : WindowBigClose, INotifyPropertyChanged
    {
        private int setthickness = 80;
        public int SetThickness
        {
            get { return this.setthickness; }
            set 
            {
                if (this.setthickness != value)
                {
                    this.setthickness = value;
                    NotifyPropertyChanged("SetThickness");
                }
            }
        }

        private int filmwidth = 500;
        public int FilmWidth
        {
            get { return this.filmwidth; }
            set 
            {
                if (this.filmwidth != value)
                {
                    this.filmwidth = value;
                    NotifyPropertyChanged("FilmWidth");
                }
            }
        }

        private int rimwidth = 10;
        public int RimWidth
        {
            get { return this.rimwidth; }
            set 
            {
                if (this.rimwidth != value)
                {
                    this.rimwidth = value;
                    NotifyPropertyChanged("RimWidth");
                }
            }
        }

        private bool isRimNoRecycle = true;
        public bool IsRimNoRecycle
        {
            get { return this.isRimNoRecycle; }
            set 
            {
                if(this.isRimNoRecycle != value)
                {
                    this.isRimNoRecycle = value;
                    NotifyPropertyChanged("IsRimNoRecycle");
                }
            }
        }

        public Window_Thickness()
        {
            InitializeComponent();

            DataContext = this;
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            // The checks run in order, and the first one that fails shows a warning and leaves the
            // dialog open. A thickness of exactly 10 passes.
            if (SetThickness < 10)
            {
                Window_WarningTip.Show("异常", "设置厚度 必须大于 10um");
                return;
            }
            // A film width of exactly 300 passes.
            if (FilmWidth < 300)
            {
                Window_WarningTip.Show("异常", "吹膜宽度 必须大于 300mm");
                return;
            }
            // Twice the rim width may equal the film width: rim 250 with width 500 passes, but 251
            // fails. IsRimNoRecycle is not checked.
            if ((RimWidth * 2) > FilmWidth)
            {
                Window_WarningTip.Show("异常", "切边宽度*2 必须小于 吹膜宽度");
                return;
            }
            // The dialog returns true only when all three checks pass.
            DialogResult = true;
            this.Close();
        }

        protected void NotifyPropertyChanged(string propertyname)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyname));
            }

        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
