/*
 * A dialog that picks a CSV save path and starts an asynchronous save through an ISaveManager,
 * which Init sets as the window's data context. Init must run before the buttons are used. Saving
 * closes the window at once. The result callback is moved to the window's dispatcher and shown as
 * a two-second tip.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.IO;

namespace ThickTcpUiInWindow
{
    /// <summary>
    /// Interaction logic for Window_SaveDatas.xaml
    /// </summary> 
    public partial class Window_SaveDatas : LANROTEC.ControlLibrary.WindowBigClose
    {
        ISaveManager mManager;

        public Window_SaveDatas()
        {
            InitializeComponent();
         }

        public void Init(ISaveManager manager)
        {
            mManager = manager;
            this.DataContext = mManager;
        }

        private void button_open_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
            dlg.Filter = "csv文件|*.csv";
            dlg.Title = "保存数据";
            // The dialog starts with the current file name, and SavePath changes only when the
            // user confirms.
            dlg.FileName = System.IO.Path.GetFileName(mManager.SavePath);
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                mManager.SavePath = dlg.FileName;                
            }
        }

        private void button_save_Click(object sender, RoutedEventArgs e)
        {
            LANROTEC.ControlLibrary.Window_Tip.Show("数据保存", "等待。。。。", TimeSpan.FromSeconds(2));
            // The window closes without waiting; SaveReturn receives the result later.
            mManager.Save(SaveReturn,null);

            this.Close();
        }

        private void SaveReturn(object AsyncState,object retData)
        {
            // BeginInvoke queues the result on the window's dispatcher, so the tip is shown on the
            // UI thread whatever thread the callback runs on.
            Dispatcher.BeginInvoke(new FObjBase.AsyncCBHandler(_SaveReturn),AsyncState,retData);
        }

        private void _SaveReturn(object AsyncState,object retData)
        {
            // retData must be a boxed bool, or this cast throws.
            bool bSucc = (bool)retData;
            if (bSucc)
            {
                LANROTEC.ControlLibrary.Window_Tip.Show("数据保存", "成功输出到" + mManager.SavePath, TimeSpan.FromSeconds(2));
            }
            else
            {
                LANROTEC.ControlLibrary.Window_Tip.Show("数据保存", "保存失败", TimeSpan.FromSeconds(2));
            }
        }
    }
}
