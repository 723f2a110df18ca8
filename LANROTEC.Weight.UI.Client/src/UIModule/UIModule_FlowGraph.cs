/*
 * Adapts FlowGraph to the IUIModule contract: each GetComponent call builds a new FlowGraph and
 * passes the id to its Init.
 */
using System.Windows;
using System.Windows.Controls;

using LANROTEC.UI.Module;
namespace LANROTEC.Weight.UI.Client.UIModule
{
    public class UIModule_FlowGraph : IUIModule
    {
        #region IUIModule 成员

        public string Title
        {
            get { return "称重流量"; }
        }

        public FrameworkElement GetComponent(int id)
        {
            FlowGraph comp = new FlowGraph();
            comp.Init(id);
            return comp;
        }

        public FrameworkElement GetThumbnail(int id)
        {
            // The thumbnail is a new empty Grid; the id is not used.
            return new Grid();
        }
        public void MatchParam(int[] IDs)
        {
        }
        #endregion
    }
}
