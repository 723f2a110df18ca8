/*
 * Lets the user edit two screen layouts: a single list of dynamic-area components, and tabs
 * holding grid-placed graph components. Each page's Init turns the manager's layout into an
 * observable working copy and a toolbox of component types. It then builds the visual tree from
 * that copy. Collection-change and property-change handlers keep buttons, tabs and per-type counts
 * in step with later edits. The OK button writes the working copy back into the layout, saves it,
 * calls MatchParam and offers a restart so the new layout takes effect.
 */
using LANROTEC.UI.Module;
using LANROTEC.ControlLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace ThickTcpUiInWindow.MainEdit
{
    /// <summary>
    /// Page_MainEditDynArea.xaml 的交互逻辑
    /// </summary>
    public partial class Page_MainEditDynArea : Page
    {
        /// <summary>
        /// Layout owned by the manager; it is read on Init and written back and saved only in
        /// button_ok_Click.
        /// </summary>
        UIModule.LANROTECLayout mLayout;
        LANROTECLayoutManager mManager;
        /// <summary>
        /// Component types shown in the toolbox. Components are matched to these by ID, and each
        /// type's Count is kept equal to the number of components using it.
        /// </summary>
        ObservableCollection<GraphComponentType> ToolboxItems;
        /// <summary>
        /// Working copy of the layout's dynamic-area components. The order of the buttons in
        /// stackpanel_dynArea follows this order.
        /// </summary>
        ObservableCollection<DynAreaComponent> Items;
        public Page_MainEditDynArea()
        {
            InitializeComponent();
        }
        public void Init(LANROTECLayoutManager manager)
        {
            // ToolboxItems must be filled before UpdateDynArea runs, because UpdateStackpanel
            // looks up every component's type in it.
            mManager = manager; mLayout = manager.mLayout;
            ToolboxItems = GraphConverter.GetToolboxItems(mManager, false);
            Items = GraphConverter.GetDynAreaComponents(mLayout.DynAreaItems);

            itemsControl_toolbox.ItemsSource = ToolboxItems;

            UpdateDynArea();
        }
        private void UpdateDynArea()
        {
            UpdateStackpanel(stackpanel_dynArea,Items);

            // After the first build, the panel is changed only through this handler, never by
            // rebuilding it.
            Items.CollectionChanged += Items_CollectionChanged;

            UpdateComponentTypeCount();
        }
        void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Each added component raises its type's count and gets a button appended to
                    // the end of the panel.
                    foreach (DynAreaComponent c in e.NewItems)
                    {
                        c.Type.Count++;
                        ButtonComponentAdd(stackpanel_dynArea, c);
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    // Skipped components have no button, so the panel position is counted from the
                    // buttons of the items that now precede the moved one.
                    System.Windows.Controls.Button t = (e.NewItems[0] as DynAreaComponent).mButton;
                    // A component with no button on the panel, such as one whose type was not
                    // found, has nothing to move.
                    if (t == null || !stackpanel_dynArea.Children.Contains(t)) break;
                    stackpanel_dynArea.Children.Remove(t);
                    // Items already has its new order when the event fires. For example, with A, B
                    // and C where only B has no button, moving C to index 2 counts one button
                    // before it, so it goes in at panel index 1.
                    int panelIndex = Items.Take(e.NewStartingIndex).Count(x => x.mButton != null && stackpanel_dynArea.Children.Contains(x.mButton));
                    stackpanel_dynArea.Children.Insert(panelIndex, t);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // The counts and the panel change only here, so deleting only has to remove
                    // the item from Items.
                    foreach (DynAreaComponent c in e.OldItems)
                    {
                        c.Type.Count--;
                        stackpanel_dynArea.Children.Remove(c.mButton);
                    }
                    break;
            }
        }
        private void UpdateComponentTypeCount()
        {
            // Recounts from scratch. With two components of type X and none of type Y, X.Count
            // becomes 2 and Y.Count becomes 0.
            foreach (var type in ToolboxItems)
            {
                type.Count = Items.Count(c => c.Type == type);
            }
        }


        private void UpdateStackpanel(StackPanel stackpanel, ObservableCollection<DynAreaComponent> components)
        {
            // Rebuilds the whole panel from the collection, in collection order.
            stackpanel.Children.Clear();
            for (int i = 0; i < components.Count(); i++)
            {
                DynAreaComponent c = components[i];
                try
                {
                    // First throws when no toolbox type has the component's TypeID. The catch then
                    // skips that component: it stays in the collection but gets no button.
                    GraphComponentType t = ToolboxItems.First(_ct => { if (_ct.ID == c.TypeID)return true; return false; });
                    c.Type = t;
                }
                catch
                {
                    continue;
                }
                ButtonComponentAdd(stackpanel, c);
            }
        }

        /// <summary>
        /// Creates the button that stands for one component and appends it to the panel. Tag and
        /// DataContext both point back to the component, and the component keeps the button in
        /// mButton so later moves and removals can find it.
        /// </summary>
        private void ButtonComponentAdd(StackPanel stackpanel, DynAreaComponent c)
        {
            System.Windows.Controls.Button b = new System.Windows.Controls.Button();
            c.mButton = b;
            // The name is what the delete handlers search for when they walk up from their sender
            // to the component button.
            b.Name = "button_component";
            b.Style = Resources["ButtonStyle_component"] as Style;
            b.Background = c.Type.Background;
            b.Click += new RoutedEventHandler(button_componentEdit_Click);
            b.DataContext = c;
            b.Tag = c;
            stackpanel.Children.Add(b);
        }
        private void button_componentDel_Click(object sender, RoutedEventArgs e)
        {
            // Marked handled so the click does not bubble up to the enclosing component button and
            // open the edit dialog as well.
            e.Handled = true;
            System.Windows.Controls.Button button = COMMON.GetParent<System.Windows.Controls.Button>(sender as DependencyObject, "button_component");
            if (button == null) return;
            string strTip = Application.Current.FindResource("strTipComponentDel") as string;
            bool? result = MyMessageBox.Show(strTip);
            if (result == true)
            {
                DynAreaComponent c = button.Tag as DynAreaComponent;
                // Removing from Items raises the Remove notification, which lowers the type count
                // and takes the button off the panel.
                Items.Remove(c);
            }
        }
        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            // Writes the working copy back into the layout before saving it. Nothing is persisted
            // until this point.
            GraphConverter.ToDynArea(Items, mLayout.DynAreaItems);
            mLayout.Save();

            mManager.MatchParam();

            string strTip = Application.Current.FindResource("strTipRebootForExecute") as string;
            bool? result = MyMessageBox.Show(strTip);
            if (result == true)
            {
                // Starts a new instance of the process and then shuts down the WPF application, so
                // the saved layout is loaded fresh.
                System.Windows.Forms.Application.Restart(); Application.Current.Shutdown();
            }
        }

        private void button_componentNew_Click(object sender, RoutedEventArgs e)
        {
            Button sourceButton = sender as Button;
            GraphComponentType t = sourceButton.Tag as GraphComponentType;
            // A disabled type is refused with a message, and no component is added.
            if (!t.IsEnable)
            {
                string strFound = Application.Current.FindResource("strTipCantAddAgain") as string;
                MyMessageBox.Show(strFound);
                return;
            }
            DynAreaComponent c = new DynAreaComponent() { TypeID = t.ID, Type = t };
            // The Add notification handles the count increment and the button creation.
            Items.Add(c);
        }

        private void button_componentEdit_Click(object sender, RoutedEventArgs e)
        {
            Button sourceButton = sender as Button;
            DynAreaComponent c = sourceButton.Tag as DynAreaComponent;
            int index = Items.IndexOf(c);
            // Returns when the clicked component is no longer in Items.
            if (index == -1) return;
            Window_MainEditDynAreaComponent w = new Window_MainEditDynAreaComponent();
            // The dialog gets the whole collection and an index. Any changes it makes to the
            // collection reach the panel through Items_CollectionChanged.
            w.Init(Items, index);
            w.Owner = COMMON.GetWindow(this);
            w.ShowDialog();
        }
    }
    /// <summary>
    /// Page_MainEditGraph.xaml 的交互逻辑
    /// </summary>
    public partial class Page_MainEditGraph : Page
    {
        LANROTECLayoutManager mManager;
        ThickTcpUiInWindow.UIModule.LANROTECLayout mLayout;
        /// <summary>
        /// Working copy of the layout's tabs. The order of tabcontrol.Items is kept identical to
        /// this order, and index-based removal depends on that.
        /// </summary>
        ObservableCollection<GraphTabItem> Items;
        ObservableCollection<GraphComponentType> ToolboxItems;
        public Page_MainEditGraph()
        {
            InitializeComponent();
        }
        public void Init(LANROTECLayoutManager manager)
        {
            mManager = manager; mLayout = mManager.mLayout;
            // The true argument asks GraphConverter for the graph toolbox rather than the
            // dynamic-area one. The toolbox must exist before UpdateTabControl resolves component
            // types.
            ToolboxItems = GraphConverter.GetToolboxItems(mManager, true);
            Items = GraphConverter.GetTabItems( mLayout.Items);

            itemsControl_toolbox.ItemsSource = ToolboxItems;

            UpdateTabControl();
        }

        private void DefaultData()
        {
            Items = new ObservableCollection<GraphTabItem>();
            GraphTabItem item = new GraphTabItem() { Title = "扫描" };
            item.RefreshRC(3, 1);
            item.Components.Add(new GraphComponent() { TypeID = "GraphScan", Rect = new System.Drawing.Rectangle(0, 0, 1, 1), mItem = item });
            item.Components.Add(new GraphComponent() { TypeID = "GraphScan", Rect = new System.Drawing.Rectangle(0, 1, 1, 1), mItem = item });
            item.Components.Add(new GraphComponent() { TypeID = "GraphTrend", Rect = new System.Drawing.Rectangle(0, 2, 1, 1), mItem = item });
            Items.Add(item);
            item = new GraphTabItem() { Title = "定点" };
            item.RefreshRC(2, 1);
            item.Components.Add(new GraphComponent() { TypeID = "GraphFix", Rect = new System.Drawing.Rectangle(0, 0, 1, 1), mItem = item });
            Items.Add(item);
        }
        private void DefaultToolbox()
        {
            ToolboxItems = new ObservableCollection<GraphComponentType>();
            ToolboxItems.Add(new GraphComponentType() { ID = "GraphScan", Background = new SolidColorBrush(Colors.Gray), Header = "扫描图" });
            ToolboxItems.Add(new GraphComponentType() { ID = "GraphTrend", Background = new SolidColorBrush(Colors.Gray), Header = "趋势图" });
            ToolboxItems.Add(new GraphComponentType() { ID = "GraphFix", Background = new SolidColorBrush(Colors.Gray), Header = "定点图", IsUnique=true });
        }
        /// <summary>
        /// Raised by a tab item when its row or column layout changes. The whole grid is rebuilt,
        /// and counts are redone because components may be skipped or placed again.
        /// </summary>
        private void Page_MainEditGraph_RCChanged(GraphTabItem obj)
        {
            Grid u = obj.mTabItem.Content as Grid;
            // A tab whose content is not a Grid is left as it is.
            if (u == null) return;
            UpdateGrid(u, obj);
            UpdateComponentTypeCount();
        }
        private void UpdateTabControl()
        {
            // Clears the tab control and builds one tab per item in collection order. It then
            // subscribes to later changes and computes the initial counts.
            tabcontrol.Items.Clear();
            for (int i = 0; i < Items.Count(); i++)
            {
                TabControlAdd(Items[i]);
            }
            Items.CollectionChanged += Items_CollectionChanged;
            UpdateComponentTypeCount();
        }
        void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (GraphTabItem i in e.NewItems)
                    {
                        TabControlAdd(i);
                    }
                    // Selects the last tab, which holds the newest appended item.
                    tabcontrol.SelectedIndex = tabcontrol.Items.Count - 1;
                    break;
                case NotifyCollectionChangedAction.Move:
                    TabItem t = tabcontrol.Items[e.OldStartingIndex] as TabItem;
                    // Removing the selected tab changes the selection, so the moved tab is
                    // selected again after it is reinserted.
                    if (tabcontrol.SelectedItem == t)
                    {
                        tabcontrol.Items.RemoveAt(e.OldStartingIndex);
                        tabcontrol.Items.Insert(e.NewStartingIndex, t);
                        tabcontrol.SelectedItem = t;
                    }
                    else
                    {
                        tabcontrol.Items.RemoveAt(e.OldStartingIndex);
                        tabcontrol.Items.Insert(e.NewStartingIndex, t);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Uses the old index directly, which relies on tabs and Items having the same
                    // order. Counts are recomputed because the removed tab's components no longer
                    // add to the sum.
                    tabcontrol.Items.RemoveAt(e.OldStartingIndex);
                    UpdateComponentTypeCount();
                    break;
            }
        }

        /// <summary>
        /// Wraps a tab item in a TabItem whose header follows the item's Title through a binding.
        /// mTabItem links the item back to the TabItem so handlers can reach its grid. The
        /// RCChanged subscription rebuilds that grid when the item's rows or columns change.
        /// </summary>
        private void TabControlAdd(GraphTabItem item)
        {
            TabItem i = new TabItem() { Tag = item };
            i.SetBinding(TabItem.HeaderProperty, new Binding("Title") { Source = item });
            item.mTabItem = i;
            Grid grid = new Grid();
            grid.Style = Resources["GridStyle_grid"] as Style;
            UpdateGrid(grid, item);
            i.Content = grid;
            tabcontrol.Items.Add(i);
            item.RCChanged+=Page_MainEditGraph_RCChanged;
        }

        /// <summary>
        /// Builds the edit grid. Row 0 and column 0 are 20-pixel header strips, and every other row
        /// and column is of default size. For an item with 3 rows and 1 column, this gives 4 grid
        /// rows and 2 grid columns, 1 column toggle, 3 row toggles, no vertical lines and 2
        /// horizontal lines.
        /// </summary>
        private void UpdateGrid(Grid grid, GraphTabItem item)
        {
            grid.RowDefinitions.Clear();
            RowDefinition r = new RowDefinition();
            r.Height = new GridLength(20);
            grid.RowDefinitions.Add(r);
            for (int i = 0; i < item.RowDefinitions.Count();i++ )
            {
                r=new RowDefinition();
                grid.RowDefinitions.Add(r);
            }
            grid.ColumnDefinitions.Clear();
            ColumnDefinition c = new ColumnDefinition();
            c.Width = new GridLength(20);
            grid.ColumnDefinitions.Add(c);
            for (int i = 0; i < item.ColumnDefinitions.Count(); i++)
            {
                c = new ColumnDefinition();
                grid.ColumnDefinitions.Add(c);
            }
            grid.Children.Clear();
            ToggleButton b;
            // Column toggles sit in header row 0, one per item column, shifted by one past the
            // header column. Each is bound to the matching entry of the item's ColumnDefinitions.
            for (int i = 0; i < item.ColumnDefinitions.Count(); i++)
            {
                b = new ToggleButton();
                b.SetValue(Grid.ColumnProperty, i+1);
                b.Style = Resources["ToggleButtonStyle_auto"] as Style;
                b.SetBinding(ToggleButton.IsCheckedProperty, new Binding("ColumnDefinitions["+i.ToString()+"]") { Source = item });
                grid.Children.Add(b);
            }
            // Row toggles sit in header column 0 and bind to the item's RowDefinitions in the same
            // way.
            for (int i = 0; i < item.RowDefinitions.Count(); i++)
            {
                b = new ToggleButton();
                b.SetValue(Grid.RowProperty, i + 1);
                b.Style = Resources["ToggleButtonStyle_auto"] as Style;
                b.SetBinding(ToggleButton.IsCheckedProperty, new Binding("RowDefinitions[" + i.ToString() + "]") { Source = item });
                grid.Children.Add(b);
            }
            Border v;
            // n columns give n-1 dividing lines. Each line spans every row, including the header
            // row.
            for (int i = 0; i < item.ColumnDefinitions.Count()-1; i++)
            {
                v = new Border();
                v.SetValue(Grid.ColumnProperty, i + 1);
                v.SetValue(Grid.RowSpanProperty, item.RowDefinitions.Count()+1);
                v.Style = Resources["BorderStyle_vGridLine"] as Style;
                grid.Children.Add(v);
            }
            for (int i = 0; i < item.RowDefinitions.Count()-1; i++)
            {
                v = new Border();
                v.SetValue(Grid.RowProperty, i + 1);
                v.SetValue(Grid.ColumnSpanProperty, item.ColumnDefinitions.Count()+1);
                v.Style = Resources["BorderStyle_hGridLine"] as Style;
                grid.Children.Add(v);
            }
            // Component types are resolved the same way as in the dynamic-area page. A component
            // whose TypeID is not in the toolbox gets no button.
            for (int i = 0; i < item.Components.Count(); i++)
            {
                GraphComponent component = item.Components[i];
                try
                {
                    GraphComponentType t = ToolboxItems.First(_ct => { if (_ct.ID == component.TypeID)return true; return false; });
                    component.Type = t;
                }
                catch
                {
                    continue;
                }
                ButtonComponentAdd(grid, component);
            }
        }

        private void UpdateComponentTypeCount()
        {
            foreach (var type in ToolboxItems)
            {
                // Sums over all tabs. Two GraphScan components on one tab and one on another give
                // a GraphScan count of 3.
                type.Count = Items.Sum(
                        delegate(GraphTabItem item)
                        {
                            return item.Components.Count(c => c.Type == type);
                        });
            }
        }


        /// <summary>
        /// Creates the button for a grid component, positions it from the component's Rect, and
        /// listens for later Rect changes.
        /// </summary>
        private void ButtonComponentAdd(Grid grid, GraphComponent c)
        {
            System.Windows.Controls.Button b = new System.Windows.Controls.Button();
            c.mButton = b;
            b.Name = "button_component";
            b.Style = Resources["ButtonStyle_component"] as Style;
            b.Background = c.Type.Background;
            b.Click += new RoutedEventHandler(button_componentEdit_Click);
            SetButtonComponentRect(c);
            c.PropertyChanged += C_PropertyChanged;
            b.DataContext = c;
            b.Tag = c;
            grid.Children.Add(b);
        }
        void SetButtonComponentRect(GraphComponent c)
        {
            System.Windows.Controls.Button b = c.mButton;
            // Rect is in item cells, so one is added to skip the header row and column.
            // Rect(0,2,1,1) lands in grid column 1, row 3, with a span of one cell each way.
            b.SetValue(Grid.ColumnProperty, c.Rect.X + 1);
            b.SetValue(Grid.RowProperty, c.Rect.Y + 1);
            b.SetValue(Grid.ColumnSpanProperty, c.Rect.Width);
            b.SetValue(Grid.RowSpanProperty, c.Rect.Height);
        }
        void C_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Rect")
            {
                GraphComponent c = sender as GraphComponent;
                // System.Drawing.Rectangle is empty when position and size are all zero. An empty
                // Rect takes the button off its tab's grid instead of positioning it.
                if (c.Rect.IsEmpty)
                {
                    Grid grid = c.mItem.mTabItem.Content as Grid;
                    grid.Children.Remove(c.mButton);
                }
                else
                {
                    SetButtonComponentRect(c);
                }
            }
        }

        private void button_itemDel_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // Walks up from the clicked control to the TabItem that contains it, then finds its
            // item by the TabItem's Tag.
            TabItem item = COMMON.GetParent<TabItem>(sender as DependencyObject);
            if (item == null) return;
            int index = Items.IndexOf(item.Tag as GraphTabItem);
            if (index < 0) { return; }
            string strTip = Application.Current.FindResource("strTipTabItemDel") as string;
            bool? result = MyMessageBox.Show(strTip);
            if (result == true)
            {
                // The Remove notification takes the tab out of the tab control and recomputes the
                // counts.
                Items.RemoveAt(index);
            }
        }
        private void button_itemEdit_Click(object sender, RoutedEventArgs e)
        {
            TabItem item = COMMON.GetParent<TabItem>(sender as DependencyObject);
            if (item == null) return;
            int index = Items.IndexOf(item.Tag as GraphTabItem);
            if (index < 0) { return; }
            Window_MainEditGraphTabItem w = new Window_MainEditGraphTabItem();
            w.Init(Items, index);
            w.Owner = COMMON.GetWindow(this);
            w.ShowDialog();
        }
        private void button_itemAdd_Click(object sender, RoutedEventArgs e)
        {
            // A new item is appended, and the Add notification creates its tab and selects it.
            GraphTabItem item = new GraphTabItem();
            Items.Add(item);
        }

        private void button_componentNew_Click(object sender, RoutedEventArgs e)
        {
            TabItem ti = tabcontrol.SelectedItem as TabItem;
            if (ti == null)
            {
                string strTitle = Application.Current.FindResource("strError") as string;
                string strTip = Application.Current.FindResource("strTipNoTabItem") as string;
                Window_WarningTip.Show(strTitle, strTip);
                return;
            }
            GraphTabItem item = ti.Tag as GraphTabItem;
            // GetFreeLocal returns a point with X of -1 when no free cell is left. Otherwise the
            // new component starts as a one-cell rectangle at that point.
            System.Drawing.Point frp = item.GetFreeLocal();
            if (frp.X == -1)
            {
                string strTitle = Application.Current.FindResource("strError") as string;
                string strTip = Application.Current.FindResource("strTipNoSize") as string;
                Window_WarningTip.Show(strTitle, strTip);
                return;
            }
            Button sourceButton = sender as Button;
            GraphComponentType t = sourceButton.Tag as GraphComponentType;
            if (!t.IsEnable)
            {
                string strFound = Application.Current.FindResource("strCantAddAgain") as string;
                MyMessageBox.Show(strFound);
                return;
            }
            GraphComponent c = new GraphComponent() { TypeID = t.ID, Type = t, Rect = new System.Drawing.Rectangle(frp.X, frp.Y, 1, 1) };
            Window_MainEditGraphComponent w = new Window_MainEditGraphComponent();
            w.Init(c);
            w.Owner = COMMON.GetWindow(this);
            // Only a confirmed dialog whose rectangle passes the item's check adds anything. A
            // rejected rectangle shows an error and nothing is added.
            if (w.ShowDialog() == true)
            {
                if (!item.IsComponentRectVaild(w.Result.Rect))
                {
                    string strTitle = Application.Current.FindResource("strError") as string;
                    string strTip = Application.Current.FindResource("strTipErrorComponentAdd") as string;
                    Window_WarningTip.Show(strTitle, strTip);
                    return;
                }
                // Rect is set before ButtonComponentAdd subscribes to PropertyChanged, so the
                // change does not reach C_PropertyChanged before the button exists.
                c.Rect = w.Result.Rect;
                item.Components.Add(c);
                c.mItem = item;
                // Components is not observed by this page, so the count and the button are updated
                // here by hand.
                t.Count++;
                ButtonComponentAdd(ti.Content as Grid, c);
            }
        }

        private void button_componentDel_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            System.Windows.Controls.Button button = COMMON.GetParent<System.Windows.Controls.Button>(sender as DependencyObject,"button_component");
            if (button == null) return;
            string strTip = Application.Current.FindResource("strTipComponentDel") as string;
            bool? result = MyMessageBox.Show(strTip);
            if (result == true)
            {
                GraphComponent c = button.Tag as GraphComponent;
                // Done by hand for the same reason: the component list raises nothing this page
                // reacts to, so the count and the grid child are updated here.
                c.mItem.Components.Remove(c);
                c.Type.Count--;
                Grid grid = c.mItem.mTabItem.Content as Grid;
                grid.Children.Remove(button);
            }
        }
        private void button_componentEdit_Click(object sender, RoutedEventArgs e)
        {
            Button sourceButton = sender as Button;
            GraphComponent c = sourceButton.Tag as GraphComponent;
            Window_MainEditGraphComponent w = new Window_MainEditGraphComponent();
            w.Init(c);
            w.Owner = COMMON.GetWindow(this);
            if (w.ShowDialog() == true)
            {
                // The edited component is passed along with the new rectangle. On failure an error
                // is shown and the component's Rect is left unchanged.
                if (!c.mItem.IsComponentRectVaild(w.Result.Rect, c))
                {
                    string strTitle = Application.Current.FindResource("strError") as string;
                    string strTip = Application.Current.FindResource("strTipErrorComponentAdd") as string;
                    Window_WarningTip.Show(strTitle, strTip);
                    return;
                }
                // Setting Rect raises PropertyChanged, and C_PropertyChanged moves or removes the
                // button.
                c.Rect = w.Result.Rect;
            }
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            // Writes the edited tabs back into the layout before saving it. The restart prompt
            // then works as on the dynamic-area page.
            GraphConverter.ToTabItems(Items,mLayout.Items);
            mLayout.Save();

            mManager.MatchParam();

            string strTip = Application.Current.FindResource("strTipRebootForExecute") as string;
            bool? result = MyMessageBox.Show(strTip);
            if (result == true)
            {
                System.Windows.Forms.Application.Restart(); Application.Current.Shutdown();
            }
        }
    }
}
