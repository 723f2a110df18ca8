/*
 * A UI module for trend graphs. Each GetComponent builds a TrendGraph page for the id, which loads
 * or creates that id's settings, and MatchParam hands the id list to TrendGraphParams.Current.
 */
using LANROTEC.UI.Module;
using LANROTEC.ControlLibrary;
using System.Windows;
using System.Windows.Controls;

namespace ThickTcpUiInWindow.UIModule
{
    public class UIModule_TrendGraph : IUIModule
    {
        #region IUIModule 成员

        public string Title
        {
            get { return Application.Current.FindResource("strTrendGraph") as string; }
        }

        public FrameworkElement GetComponent(int id)
        {
            TrendGraph tmp = new TrendGraph();
            tmp.Init(id);
            return tmp;
        }

        public FrameworkElement GetThumbnail(int id)
        {
            return new Grid();
        }

        public void MatchParam(int[] IDs)
        {
            TrendGraphParams.Current.MatchParam(IDs);
        }


        #endregion
    }
}
