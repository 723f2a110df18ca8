using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using ThickTcpUiInWindow.UIModule;

namespace LANROTEC.UI.Module
{
    /// <summary>
    /// Builds the main page from the layout: one tab per GraphTabItem with its components in a
    /// grid, the dyn-area components and the menu components, each given by its module.
    /// </summary>
    public class LANROTECLayoutManager
    {
        /// <summary>
        /// The plug-in folder, relative to the working directory (the program's folder): each
        /// subfolder holds a module.xml.
        /// </summary>
        public const string ModulePath = "modules";

        /// <summary>
        /// Modules built into the program, added by the host before LoadModule.
        /// </summary>
        public Dictionary<string, UIModuleInfo> myUIModules = new Dictionary<string, UIModuleInfo>();
        public LoadUIModule lmodule = new LoadUIModule();
        public LANROTECLayout mLayout;

        TabControl mTabControl;
        StackPanel mDynArea;
        StackPanel mMenu;

        public void Init(TabControl tabControl, StackPanel dynArea, StackPanel menu, LANROTECLayout layout)
        {
            mTabControl = tabControl;
            mDynArea = dynArea;
            mMenu = menu;
            mLayout = layout;
        }

        public void LoadModule()
        {
            lmodule.Load(ModulePath);
            foreach (var m in myUIModules)
                lmodule.UIModules.Add(m.Key, m.Value);

            foreach (GraphTabItem item in mLayout.Items)
            {
                // A row or column whose flag is set takes its content's size; the others share
                // the rest.
                Grid grid = new Grid();
                for (int i = 0; i < item.RowCount; i++)
                    grid.RowDefinitions.Add(new RowDefinition { Height = IsAuto(item.RowDefinitions, i) ? GridLength.Auto : new GridLength(1, GridUnitType.Star) });
                for (int i = 0; i < item.ColumnCount; i++)
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = IsAuto(item.ColumnDefinitions, i) ? GridLength.Auto : new GridLength(1, GridUnitType.Star) });
                foreach (GraphComponent g in item.Graphs)
                {
                    FrameworkElement e = Build(g);
                    if (e == null)
                        continue;
                    Grid.SetRow(e, g.Row);
                    Grid.SetColumn(e, g.Column);
                    Grid.SetRowSpan(e, g.RowSpan);
                    Grid.SetColumnSpan(e, g.ColumnSpan);
                    grid.Children.Add(e);
                }
                mTabControl.Items.Add(new TabItem { Header = item.Header, Content = grid });
            }
            foreach (DynAreaComponent c in mLayout.DynAreaItems)
            {
                FrameworkElement e = Build(c);
                if (e != null)
                    mDynArea.Children.Add(e);
            }
            foreach (MenuComponent c in mLayout.MenuItems)
            {
                FrameworkElement e = Build(c);
                if (e != null)
                    mMenu.Children.Add(e);
            }
        }

        static bool IsAuto(List<bool> flags, int i)
        {
            return i < flags.Count && flags[i];
        }

        /// <summary>
        /// Null when the component's module is not loaded. A Page stands only in a Window or a
        /// Frame, so a Page component is hosted in a Frame with no navigation bar.
        /// </summary>
        FrameworkElement Build(LANROTECComponent c)
        {
            UIModuleInfo info;
            if (c.Module == null || !lmodule.UIModules.TryGetValue(c.Module, out info))
                return null;
            info.BuildCnt++;
            FrameworkElement e = info.UIModule.GetComponent(c.ID);
            return e is Page ? new Frame { Content = e, NavigationUIVisibility = NavigationUIVisibility.Hidden } : e;
        }

        /// <summary>
        /// Each module keeps the settings of only the components the layout holds. Every module
        /// gets all the layout's IDs, as some modules share one settings file (ScanGraph and
        /// ScanGraph2, FixGraph and DynAreaIO) and IDs are unique across modules.
        /// </summary>
        public void MatchParam()
        {
            int[] ids = mLayout.Items.SelectMany(t => t.Graphs).Cast<LANROTECComponent>()
                .Concat(mLayout.DynAreaItems).Concat(mLayout.MenuItems).Select(c => c.ID).ToArray();
            foreach (UIModuleInfo info in lmodule.UIModules.Values)
                info.UIModule.MatchParam(ids);
        }
    }
}
