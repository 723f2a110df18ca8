/*
 * Dialog opened from the main page. Its constructor binds grid_ibc to the shared IBC client's Item
 * and creates a SetPLCUpdatePlan with the client's PLCos, that Item and the names of eight Item
 * properties. The plan is kept in a field for the window's lifetime.
 */
using LANROTEC.ControlLibrary;
using LANROTEC.IBC.Client;
using LANROTEC.IBC.Common;
using LANROTEC.OBJComponents.Client;
using System.Windows;

namespace LANROTEC.IBC.UI.Client.UIModule
{
	/// <summary>
	/// Window_K123.xaml 的交互逻辑
	/// </summary>
    public partial class Window_K123 : WindowBigClose
    {
        SetPLCUpdatePlan setPlan;

        public Window_K123()
        {
            InitializeComponent();
            grid_ibc.DataContext = TDGage.Current.mIBCSystemService.Item;

            var clientService = TDGage.Current.mIBCSystemService;
            setPlan = new SetPLCUpdatePlan(clientService.PLCos,
               clientService.Item,
               new[] { "BubbleCorrR", "BubbleCorrA", "BubbleCorrB", 
                   "BubbleCorrC","L", "K1", "K2", "K3"});
        }
    }
}
