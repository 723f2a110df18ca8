/*
 * Registers the IBC status area as a UI module: GetComponent builds a Page_DynArea and runs its
 * Init with the given id, GetThumbnail returns an empty Grid, and MatchParam ignores its IDs.
 */
using System.Windows;

namespace LANROTEC.IBC.UI.Client.UIModule
{
    using LANROTEC.UI.Module;

    /// <summary>
    /// UIModule_DynArea
    /// </summary>
    public class UIModule_DynArea : IUIModule
    {
        public string Title
        {
            get { return "IBC状态"; }
        }

        public FrameworkElement GetComponent(int id)
        {
            Page_DynArea  page = new Page_DynArea();
            page.Init(id);
            return page;
        }

        public FrameworkElement GetThumbnail(int id)
        {
            return new System.Windows.Controls.Grid();
        }
        
        public void MatchParam(int[] IDs)
        {
            
        }
            
    }
}
