/*
 * Binds straight to the manager's layout, so edits change it as they are made; OK calls Save and
 * closes, and closing any other way leaves the edits unsaved.
 */
using System.Windows;
using LANROTEC.UI.Module;

namespace ThickTcpUiInWindow.MainEdit
{
    /// <summary>
    /// The layout's dyn-area width and visibility; OK saves the layout.
    /// </summary>
    public partial class Window_MainSet : Window
    {
        LANROTECLayoutManager mManager;

        public Window_MainSet()
        {
            InitializeComponent();
        }

        public void Init(LANROTECLayoutManager manager)
        {
            mManager = manager;
            DataContext = manager.mLayout;
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            mManager.mLayout.Save();
            Close();
        }
    }
}
