/*
 * Registers the fixed-point graph with the module host. Title reads a localized caption from
 * application resources, GetComponent builds a FixGraph page initialized with the given id, and
 * the thumbnail is an empty Grid. MatchParam forwards the ids to the shared FixGraphParams, which
 * loads it on first use.
 */
using LANROTEC.UI.Module;
using System.Windows;
using System.Windows.Controls;

namespace ThickTcpUiInWindow.UIModule
{   
    public class UIModule_FixGraph : IUIModule
    {
        #region IUIModule 成员

        public string Title
        {
            get
            {
                // FindResource throws when the key is missing, and "as string" yields null when
                // the resource is not a string.
                return Application.Current.FindResource("strFixGraph") as string;
            }
        }

        public FrameworkElement GetComponent(int id)
        {
            FixGraph page = new FixGraph();
            page.Init(id);
            return page;
        }

        public FrameworkElement GetThumbnail(int id)
        {
            return new Grid();
        }

        #endregion

        public void MatchParam(int[] IDs) 
        {
            FixGraphParams.Current.MatchParam(IDs);
        }
    }
}
