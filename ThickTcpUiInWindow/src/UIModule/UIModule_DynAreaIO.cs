/*
 * A UI module for the I/O panel. Its title comes from the strDynAreaIO application resource, each
 * GetComponent builds a new DynAreaIO, and MatchParam forwards the ids to the fixed-graph settings
 * store.
 */
using LANROTEC.UI.Module;
using System.Windows.Controls;
using System.Windows;

namespace ThickTcpUiInWindow.UIModule
{
    public class UIModule_DynAreaIO : IUIModule
    {
        #region IUIModule 成员

        public string Title
        {
            get { return Application.Current.FindResource("strDynAreaIO") as string; }
        }

        public FrameworkElement GetComponent(int id)
        {
            DynAreaIO tmp = new DynAreaIO();
            tmp.Init(id);
            return tmp;
        }

        public FrameworkElement GetThumbnail(int id)
        {
            return new Grid();
        }


        public void MatchParam(int[] IDs)
        {
            FixGraphParams.Current.MatchParam(IDs);
        }

        #endregion
    }
}
