/*
 * Registers the weighing-status page as a UI module. Each GetComponent call creates a new
 * Page_DynArea and runs Init with the given id. The thumbnail is an empty Grid, and MatchParam
 * does nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace LANROTEC.Weight.UI.Client.UIModule
{
    public class UIModule_DynArea : LANROTEC.UI.Module.IUIModule
    {
        public string Title
        {
            get
            {
                return @"称重状态";
            }
        }

        public System.Windows.FrameworkElement GetComponent(int id)
        {
            var comp = new Page_DynArea();
            comp.Init(id);
            return comp;
        }

        public System.Windows.FrameworkElement GetThumbnail(int id)
        {
            return new Grid();
        }

        public void MatchParam(int[] IDs)
        {

        }
    }
}
