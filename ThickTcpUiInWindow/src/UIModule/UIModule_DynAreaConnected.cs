/*
 * A UI module for the connection-status panel. Each GetComponent call builds a new, initialized
 * DynAreaConnected, the thumbnail is an empty Grid, and MatchParam does nothing.
 */
using LANROTEC.UI.Module;
using System.Windows.Controls;
using System.Windows;

namespace ThickTcpUiInWindow.UIModule
{
    public class UIModule_DynAreaConnected : IUIModule
    {
        #region IUIModule 成员

        public string Title
        {
            get { return "连接状态"; }
        }

        public FrameworkElement GetComponent(int id)
        {
            DynAreaConnected tmp = new DynAreaConnected();
            tmp.Init(id);
            return tmp;
        }

        public FrameworkElement GetThumbnail(int id)
        {
            return new Grid();
        }


        public void MatchParam(int[] IDs)
        {
        }

        #endregion
    }
}
