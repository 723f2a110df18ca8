/*
 * Registers the IBC menu as a UI module: GetComponent builds a MenuSelect and calls its Init,
 * which ignores the id, GetThumbnail returns an empty Grid, and MatchParam does nothing.
 */
using System.Windows;

namespace LANROTEC.IBC.UI.Client.UIModule
{
    using LANROTEC.UI.Module;

    /// <summary>
    /// UIModule_Menu 的摘要说明
    /// </summary>
    public class UIModule_Menu : IUIModule
    {
        public string Title
        {
            get { return "IBC菜单"; }
        }

        public System.Windows.FrameworkElement GetComponent(int id)
        {
            MenuSelect  page = new MenuSelect();
            page.Init(id);
            return page;
        }

        public System.Windows.FrameworkElement GetThumbnail(int id)
        {
            return new System.Windows.Controls.Grid();
        }
        
        public void MatchParam(int[] IDs)
        {
            
        }
            
    }
}
