/*
 * Shows the IBC control-record graph. Init creates and fills the model view and binds one grid to
 * it and another to its buffer window. The buttons page through the records or open the graph
 * settings.
 */
using System.Windows;

namespace LANROTEC.IBC.UI.Client.UIModule
{
    /// <summary>
    /// IBCCtrlGraph.xaml 的交互逻辑: the film width and D trend of the IBC control records, paged
    /// through IBCCtrlGraphModelView.
    /// </summary>
    public partial class IBCCtrlGraph
    {
        private IBCCtrlGraphModelView modelView;

        public IBCCtrlGraph()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Init must run before any paging button is clicked, because modelView stays null until
        /// then. Calling it again replaces the model view and rebinds both grids.
        /// </summary>
        public void Init()
        {
            modelView = new IBCCtrlGraphModelView();
            modelView.InitData();

            grid_modelview.DataContext = modelView;
            grid_bufferwindow.DataContext = modelView.bufferWindow;
        }

        private void button_info_Click(object sender, RoutedEventArgs e)
        {
            var window = new Window_GraphSet();
            window.Owner = LANROTEC.ControlLibrary.COMMON.GetWindow(this);
            window.ShowDialog();
        }

        private void button_pre_Click(object sender, RoutedEventArgs e)
        {
            modelView.Pre();
        }

        private void button_next_Click(object sender, RoutedEventArgs e)
        {
            modelView.Next();
        }

        private void button_newest_Click(object sender, RoutedEventArgs e)
        {
            modelView.Newest();
        }
    }
}
