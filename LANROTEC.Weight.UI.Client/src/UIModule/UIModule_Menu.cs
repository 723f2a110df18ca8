/*
 * Adapts MenuSelect to IUIModule: each GetComponent call returns a new MenuSelect, whose Init
 * ignores the id.
 */
using System.Windows;
using System.Windows.Controls;

using LANROTEC.UI.Module;
namespace LANROTEC.Weight.UI.Client.UIModule
{
    public class UIModule_Menu : IUIModule
    {
        #region IUIModule 成员

        public string Title
        {
            get { return "称重菜单"; }
        }

        public FrameworkElement GetComponent(int id)
        {
            MenuSelect comp = new MenuSelect();
            comp.Init(id);
            return comp;
        }

        public FrameworkElement GetThumbnail(int id)
        {
            // The thumbnail is a new empty Grid, and MatchParam below does nothing.
            return new Grid();
        }
        public void MatchParam(int[] IDs)
        {
        }
        #endregion
    }
}
