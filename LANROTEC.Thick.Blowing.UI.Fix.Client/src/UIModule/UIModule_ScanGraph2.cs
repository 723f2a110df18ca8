/*
 * Plugs ScanGraph2 into the UI module system: each id gets a new, initialised ScanGraph2, the
 * thumbnail is an empty Grid, and parameter matching goes to ScanGraphParams.Current.
 */
using System.Windows;
using System.Windows.Controls;

using LANROTEC.UI.Module;
using ThickTcpUiInWindow.UIModule;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UIModule
{
    public class UIModule_ScanGraph2 : IUIModule
    {
        #region IUIModule
        public string Title { get { return Application.Current.FindResource("strScanGraph2") as string; } }
        public FrameworkElement GetComponent(int id)
        {
            ScanGraph2 log = new ScanGraph2();
            log.Init(id);
            return log;
        }
        public FrameworkElement GetThumbnail(int id)
        {
            return new Grid();


        }

        public void MatchParam(int[] IDs)
        {
            ScanGraphParams.Current.MatchParam(IDs);
        }

        #endregion 
    }
}
