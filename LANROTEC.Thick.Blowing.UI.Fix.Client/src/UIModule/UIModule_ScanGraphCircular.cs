/*
 * Plugs the circular scan chart into the UI module system: GetComponent builds and initialises a
 * ScanGraphCircular per id, and the thumbnail is an empty Grid.
 */
using System.Windows;
using System.Windows.Controls;

using LANROTEC.UI.Module;
using ThickTcpUiInWindow.UIModule;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UIModule
{
    public class UIModule_ScanGraphCircular : IUIModule
    {
        #region IUIModule
        /// <summary>
        /// FindResource throws if the key is not found, and a resource that is not a string gives
        /// null.
        /// </summary>
        public string Title { get { return Application.Current.FindResource("strScanGraphCircular") as string; } }
        public FrameworkElement GetComponent(int id)
        {
            ScanGraphCircular log = new ScanGraphCircular();
            log.Init(id);
            return log;
        }
        public FrameworkElement GetThumbnail(int id)
        {
            return new Grid();


        }

        public void MatchParam(int[] IDs)
        {
            // Matching is handled by the same shared collection that ScanGraphCircular.Init reads
            // and fills.
            ScanGraphCircularParams.Current.MatchParam(IDs);
        }

        #endregion 
    }
}
