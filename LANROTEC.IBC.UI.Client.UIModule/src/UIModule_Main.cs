/*
 * Exposes the IBC main page as a UI module. GetComponent creates a Page_Main and runs its Init
 * with the given id before returning it, so callers always get a bound page. GetThumbnail returns
 * an empty Grid.
 */
using LANROTEC.ControlLibrary;
using LANROTEC.UI.Module;
using System.Windows;
using System.Windows.Controls;

namespace LANROTEC.IBC.UI.Client.UIModule
{
	/// <summary>
	/// IBCModule
	/// </summary>
    public class UIModule_Main : IUIModule
    {
        public string Title
        {
            get { return "IBC主界面"; }
        }

        public System.Windows.FrameworkElement GetComponent(int id)
        {
            var ret = new Page_Main();
            ret.Init(id);
            return ret;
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
