/*
 * UI module for automatic air ring adjustment. Each GetComponent call builds a fresh Page_Graph
 * and initializes it with the requested id. The thumbnail is an empty Grid, and MatchParam does
 * nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using LANROTEC.ControlLibrary;
using LANROTEC.UI.Module;
using LANROTEC.Thick.Blowing;

namespace LANROTEC.FeedbackRenZiJia.UI.Client.UIModule
{
    public class UIModule_GraphFB : IUIModule
    {
        public string Title
        {
            get
            {
                return "自动风环调节";
            }
        }

        public FrameworkElement GetComponent(int id)
        {
            // A new page is made on every call, so pages for different ids never share an
            // instance.
            var page = new Page_Graph();
            page.Init(id);
            return page;
        }

        public FrameworkElement GetThumbnail(int id)
        {
            return new Grid();
        }

        public void MatchParam(int[] IDs)
        {
            
        }
    }
}
