/*
 * Holds the editor-side model of the layout grid and converts it to and from the UIModule layout
 * records. GraphTabItem is one tab: a grid of RowCnt by ColCnt cells with boolean row and column
 * rulers, and a list of GraphComponent rectangles measured in cells that it can validate, clip and
 * search for free space. GraphComponentType is a toolbox entry whose enabled state follows its use
 * count. GraphConverter builds these models from the layout manager's module table and from the
 * stored tab and dynamic-area lists, and writes edits back, matching items by the ID values
 * recorded at load time and reordering the destination lists to follow the editor. Property
 * setters raise PropertyChanged only when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using Rectangle = System.Drawing.Rectangle;

namespace ThickTcpUiInWindow.MainEdit
{
    /// <summary>
    /// One editable tab; each component Rect uses X as column, Y as row, Width as column span and
    /// Height as row span, all in cells.
    /// </summary>
    public class GraphTabItem : INotifyPropertyChanged
    {
        public TabItem mTabItem;
 
        string title = "??";
        public string Title
        {
            get { return title; }
            set {
                if (title != value)
                {
                    title = value;
                    NotifyPropertyChanged("Title");
                }
            }
        }


        /// <summary>
        /// Set by GraphConverter.GetTabItems to the hash code of the source tab; ToTabItems treats
        /// 0, or an ID it cannot find, as a tab that needs a new record.
        /// </summary>
        public int ID = 0;

        protected void NotifyPropertyChanged(string propertyname)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyname));           
        }

        public event PropertyChangedEventHandler PropertyChanged;

        int colcnt = 1;
        public int ColCnt
        {
            get { return colcnt; }
            // The setter is protected, so outside code changes the counts through
            // RefreshRC(int,int), which also resizes the rulers and clips components.
            protected set {
                if (colcnt == value) return;
                colcnt = value;
                NotifyPropertyChanged("ColCnt");
            }
        }

        int rowcnt = 1;
        public int RowCnt
        {
            get { return rowcnt; }
            protected set {
                if (rowcnt == value) return;
                rowcnt = value;
                NotifyPropertyChanged("RowCnt"); }
        }
        List<bool> rowDefinitions = new List<bool>();
        /// <summary>
        /// After each RefreshRC its length equals RowCnt; GetTabItems and ToTabItems write entries
        /// by index rather than adding.
        /// </summary>
        public List<bool> RowDefinitions    //作为布尔表达式形式的标尺行数
        {
            get { return rowDefinitions; }
        }

        List<bool> columnDefinitions = new List<bool>();
        public List<bool> ColumnDefinitions //作为布尔表达式形式的标尺列数
        {
            get { return columnDefinitions; }
        }

        /// <summary>
        /// Raised only after a RefreshRC that changed at least one ruler length, and only once
        /// components have been clipped to the new grid.
        /// </summary>
        public event Action<GraphTabItem> RCChanged;


        /// <summary>
        /// Placed components, expected to lie inside the grid and not to overlap;
        /// IsComponentRectVaild checks a new position against these rules and
        /// MakeComponentRectVaild restores the first after shrinking.
        /// </summary>
        public List<GraphComponent> Components = new List<GraphComponent>();   

        public GraphTabItem()
        {
            // Counts start at 1 by 1, so both rulers grow from empty to one false entry; RCChanged
            // can have no subscribers yet.
            RefreshRC();
        }

        /// <summary>
        /// 将标尺长度调整至cnt，新增的项为false
        /// </summary>
        /// <param name="list"></param>
        /// <param name="cnt"></param>
        /// <returns></returns>
        bool refresh(List<bool> list,int cnt)
        {
            // Example: a list of 3 with cnt 5 gives deta 2 and appends two false entries; cnt 1
            // gives deta -2 and removes the entries at indexes 1 and 2.
            int deta = cnt - list.Count();
            // Returning false lets RefreshRC skip clipping and the event when the length already
            // matches.
            if (deta == 0)  return false;

            if(deta>0) {
                for(int i=0;i< deta; i++)
                {
                    list.Add(false);
                }
            }
            else
            {
                list.RemoveRange(cnt, -deta);
            }

            return true;
        }

        /// <summary>
        /// 刷新标尺
        /// </summary>
        void RefreshRC()
        {
            // Both calls run before the test, so the column ruler is resized even when the row
            // ruler already changed.
            bool rowChanged = this.refresh(RowDefinitions, RowCnt);
            bool colChanged = this.refresh(ColumnDefinitions, ColCnt);
            if (rowChanged || colChanged)
            {
                // Clipping comes before RCChanged so handlers see components that already fit the
                // new grid.
                this.MakeComponentRectVaild();
                RCChanged?.Invoke(this);
            }
        }

        /// <summary>
        /// Setting RowCnt and ColCnt raises their PropertyChanged before the rulers and components
        /// are updated by the call that follows.
        /// </summary>
        public void RefreshRC(int rowcnt,int colcnt)
        {
            RowCnt = rowcnt;
            ColCnt = colcnt;
            RefreshRC();
        }




        public bool IsComponentRectVaild(Rectangle rect)
        {
            // Passing null means no component is skipped, so the rectangle is checked against
            // every component.
            return this.IsComponentRectVaild(rect, null);
        }

        /// <summary>
        /// 申请components的位置的validation
        /// </summary>
        /// <param name="rect">申请的位置</param>
        /// <param name="component">除去的component（在判断时除去该component，一般是原来的位置）</param>
        /// <returns></returns>
        public bool IsComponentRectVaild(Rectangle rect,GraphComponent component)
        {
            //当其上下左右未越界
            if (!new Rectangle(0, 0, ColCnt, RowCnt).Contains(rect))
            {
                // Example: in a grid with ColCnt 3, a rect at X 2 with Width 2 ends at column 4,
                // lies outside the 3 by RowCnt rectangle, and is rejected.
                return false;
            }

            //当不是原来的component，且其与已有component矩形不相交
            for (int i = 0; i < Components.Count(); i++)
            {
                // Skipping by reference lets a component being moved or resized be checked without
                // colliding with its own old position.
                if (Components[i] == component)
                {
                    continue;
                }
                // IntersectsWith uses strict comparisons, so cells that only share an edge pass;
                // (0,0,1,1) and (1,0,1,1) do not intersect.
                if (rect.IntersectsWith(Components[i].Rect))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// 使component矩形内的部分vaild（按RC可能发生变化）
        /// 容器范围扩大时没变化
        /// 缩小时可能包含的component就被砍了
        /// </summary>
        void MakeComponentRectVaild()
        {
            //重新校准components坐标
            Rectangle rect = new Rectangle(0, 0, ColCnt, RowCnt);
            for (int i = 0; i < Components.Count(); i++)
            {
                Rectangle componentRect = Components[i].Rect;
                // Example: the grid shrinks to 2 columns; a component at (1,0,3,1) is clipped to
                // (1,0,1,1), while one at (2,0,1,1) no longer overlaps the grid and is removed.
                if (componentRect.IntersectsWith(rect))
                {
                    componentRect.Intersect(rect);
                    // Rect returns a copy of the struct, so the clipped value must be assigned
                    // back; the setter notifies only if the rectangle actually shrank.
                    Components[i].Rect = componentRect;
                }
                else
                {
                    Components.RemoveAt(i);
                    // Stepping i back after RemoveAt makes the loop revisit the element that slid
                    // into slot i, so it is not skipped.
                    i--;
                }
            }
        }


        /// <summary>
        /// 在tabitem也就是容器里寻找一个空位
        /// </summary>
        /// <returns></returns>
        public System.Drawing.Point GetFreeLocal()
        {
            //按行寻找
            for (int row = 0; row < RowCnt; row++)
            {
                // Scans row by row, left to right, and returns the first cell not covered by any
                // component; the Point holds the column in X and the row in Y, ready for a Rect
                // location.
                for (int col = 0; col < ColCnt; col++)
                {
                    System.Drawing.Point loc = new System.Drawing.Point(col, row);
                    //检查是否包含loc，不包含返回

                    bool bIn = false;
                    foreach (GraphComponent component in Components)
                    {
                        if (component.Rect.Contains(loc))
                        {
                            bIn = true;
                            break;
                        }
                    }

                    // Work grows with the number of cells times the number of components, since
                    // every cell is tested against every component until a free one is found.
                    if (!bIn) return loc;
                }
            }
            //没有空位时返回(-1,-1)
            return new System.Drawing.Point(-1, -1);
        }




    }


    /// <summary>
    /// One placed use of a toolbox type on a tab: its cell rectangle, its type, and the owning tab
    /// in mItem.
    /// </summary>
    public class GraphComponent : INotifyPropertyChanged
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string typeID;
        private Rectangle rect;
        /// <summary>
        /// Copied from the source component by GetTabItems; ToTabItems looks it up in the tab's
        /// Graphs, and 0 or a missing ID makes it create a new record.
        /// </summary>
        public int ID = 0;
        public Button mButton;

        public string TypeID
        {
            get => this.typeID;
            set
            {
                // Ordinal comparison, where two nulls also count as equal, so assigning the same
                // ID again raises no notification.
                if (string.Equals(this.typeID, value, StringComparison.Ordinal))
                    return;
                this.typeID = value;
                NotifyPropertyChanged("TypeID");
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private GraphComponentType type;
        public Rectangle Rect
        {
            get
            {
                return rect;
            }
            set {
                // Rectangle equality compares X, Y, Width and Height, so assigning an equal
                // rectangle is silent.
                if (rect!=value)
                {
                    rect = value;
                    NotifyPropertyChanged("Rect");
                }
            }
        }

        public GraphComponentType Type
        {
            get => this.type;
            set
            {
                // GraphComponentType does not override Equals, so this compares references and a
                // different object with the same values still notifies.
                if (object.Equals(this.type, value))
                    return;
                this.type = value;
                NotifyPropertyChanged("Type");
            }
        }

        protected void NotifyPropertyChanged(string propertyname)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyname));
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Owning tab, set by GetTabItems when the component is loaded.
        /// </summary>
        public GraphTabItem mItem;

    }

    /// <summary>
    /// Toolbox entry describing a module type; Count is how many placed uses exist, and when
    /// IsUnique any positive count disables the entry through IsEnable.
    /// </summary>
    public class GraphComponentType : INotifyPropertyChanged
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string id;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Brush background;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string header;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool isUnique;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool isCustom;

        public string ID
        {
            get => this.id;
            set
            {
                if (string.Equals(this.id, value, StringComparison.Ordinal))
                    return;
                this.id = value;
                NotifyPropertyChanged("ID");
            }
        }


        public Brush Background
        {
            get => this.background;
            set
            {
                if (object.Equals(this.background, value))
                    return;
                this.background = value;
                NotifyPropertyChanged("Background");
            }
        }

        public string Header
        {
            get => this.header;
            set
            {
                if (string.Equals(this.header, value, StringComparison.Ordinal))
                    return;
                this.header = value;
                NotifyPropertyChanged("Header");
            }
        }

        public bool IsUnique
        {
            get => this.isUnique;
            set
            {
                if (this.isUnique == value)
                    return;
                this.isUnique = value;
                NotifyPropertyChanged("IsUnique");
            }
        }

        bool isenable = true;
        public bool IsEnable
        {
            get { return isenable; }
            // Protected, because IsEnable is derived from Count and IsUnique inside the Count
            // setter.
            protected set {
                if (isenable!=value)
                {
                    isenable = value;
                    NotifyPropertyChanged("IsEnable");
                }
            }
        }

        int count = 0;
        public int Count
        {
            get { return count; }
            set {
                if (count!=value)
                {
                    count = value;
                    NotifyPropertyChanged("Count");

                    // Example: with IsUnique true, Count going from 0 to 1 sets IsEnable false and
                    // going back to 0 sets it true. Changing IsUnique alone does not re-evaluate
                    // IsEnable until Count next changes.
                    if(IsUnique&&count>0)
                    {
                        IsEnable = false;
                    }
                    else
                    {
                        IsEnable = true;
                    }
                }
            }
        }


        public bool IsCustom
        {
            get => this.isCustom;
            set
            {
                if (this.isCustom == value)
                    return;
                this.isCustom = value;
                NotifyPropertyChanged("IsCustom");
            }
        }

        protected void NotifyPropertyChanged(string propertyname)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyname));
        }


        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Editor-side entry for the dynamic area: the module type it shows and the ID that links it to
    /// its stored record.
    /// </summary>
    public class DynAreaComponent
    {
        public string TypeID { get; set; }
        public GraphComponentType Type { get; set; }
        public Button mButton;
        /// <summary>
        /// Compared by ToDynArea with the hash code of each stored record; 0 makes it create a new
        /// record.
        /// </summary>
        public int ID = 0;
    }

    /// <summary>
    /// Static conversions between the editor models and the UIModule layout records, in both
    /// directions.
    /// </summary>
    public class GraphConverter
    {
        /// <summary>
        /// 获取左侧载入的工具栏项目
        /// </summary>
        /// <param name="mManager"></param>
        /// <param name="isGraphComponent"></param>
        /// <returns></returns>
        public static ObservableCollection<GraphComponentType> GetToolboxItems(LANROTEC.UI.Module.LANROTECLayoutManager mManager, bool isGraphComponent)
        {
            ObservableCollection<GraphComponentType> gcTypes = new ObservableCollection<GraphComponentType>();
            //遍历当前的模块，将id、头部、背景色等属性添加到toolbox
            foreach (string key in mManager.lmodule.UIModules.Keys)
            {
                LANROTEC.UI.Module.UIModuleInfo info = mManager.lmodule.UIModules[key];
                // True keeps only graph-component modules and false keeps only dynamic-area
                // modules; a module with neither flag is skipped in both modes.
                if(isGraphComponent&&(!info.Param.IsGraphCompnonent))
                    continue;
                if (!isGraphComponent && (!info.Param.IsDynAreaComponent))
                    continue;
                GraphComponentType item = new GraphComponentType();
                // Every entry built here is marked custom and gets the same gray background; only
                // ID, uniqueness and header come from the module.
                item.IsCustom = true;
                item.ID = key;
                item.IsUnique = info.Param.IsUnique;
                item.Header = info.UIModule.Title;
                // Falls back to the module key when the module has no title.
                if (item.Header == null) item.Header = key;
                item.Background = new SolidColorBrush(Colors.Gray);

                gcTypes.Add(item);
            }

            return gcTypes;
        }

        /// <summary>
        /// 获取右侧标尺区域(TabControl)的项目
        /// </summary>
        /// <param name="bulkTabItems"></param>
        /// <returns></returns>
        public static ObservableCollection<GraphTabItem> GetTabItems(List<ThickTcpUiInWindow.UIModule.GraphTabItem> bulkTabItems)
        {
            ObservableCollection<GraphTabItem> graphTabItems = new ObservableCollection<GraphTabItem>();

            foreach (ThickTcpUiInWindow.UIModule.GraphTabItem bulkTabItem in bulkTabItems)
            {
                GraphTabItem graphTabItem = new GraphTabItem();

                graphTabItem.Title = bulkTabItem.Header;
                // RefreshRC sizes both rulers to the source counts, filled with false, before the
                // stored values are copied into them.
                graphTabItem.RefreshRC(bulkTabItem.RowCount, bulkTabItem.ColumnCount);
                // The source object's hash code becomes the ID that ToTabItems later looks for in
                // the destination list.
                graphTabItem.ID = bulkTabItem.GetHashCode();

                for (int col = 0; col < graphTabItem.ColCnt; col++)
                {
                    // Copies only as many entries as both lists hold; columns missing from the
                    // source stay false.
                    if (!(bulkTabItem.ColumnDefinitions.Count() > col)) break;
                    graphTabItem.ColumnDefinitions[col] = bulkTabItem.ColumnDefinitions[col];
                }
                for (int row = 0; row < graphTabItem.RowCnt; row++)
                {
                    if (!(bulkTabItem.RowDefinitions.Count() > row)) break;
                    graphTabItem.RowDefinitions[row] = bulkTabItem.RowDefinitions[row];
                }




                foreach (ThickTcpUiInWindow.UIModule.GraphComponent bulkComponent in bulkTabItem.Graphs)
                {
                    GraphComponent graphComponent = new GraphComponent();
                    graphComponent.ID = bulkComponent.ID;
                    graphComponent.mItem = graphTabItem;
                    // Rectangle takes (x, y, width, height), so Column maps to X, Row to Y and the
                    // spans to Width and Height; positions are added without IsComponentRectVaild
                    // and kept as stored.
                    graphComponent.Rect = new Rectangle(bulkComponent.Column, bulkComponent.Row, bulkComponent.ColumnSpan, bulkComponent.RowSpan);
                    graphComponent.TypeID = bulkComponent.Module;
                    graphTabItem.Components.Add(graphComponent);
                }
                graphTabItems.Add(graphTabItem);
            }
            return graphTabItems;
        }

        /// <summary>
        /// 将编辑后的项目写回，参考GetTabItems
        /// </summary>
        /// <param name="src_graphTabItems"></param>
        /// <param name="dest_bulkTabItems"></param>
        public static void ToTabItems(ObservableCollection<GraphTabItem> src_graphTabItems, List<ThickTcpUiInWindow.UIModule.GraphTabItem> dest_bulkTabItems)
        {
            // For each editor tab at position i, finds or creates its record and moves it to index
            // i, so after the loop the first entries of the destination follow the editor order
            // and the rest are trimmed.
            for (int i = 0; i < src_graphTabItems.Count(); i++)
            {
                GraphTabItem graphTabItem = src_graphTabItems[i];

                ThickTcpUiInWindow.UIModule.GraphTabItem bulkTabItem;
                if (graphTabItem.ID != 0)
                {
                    // Example: editor order A,B over destination B,A; for A at i 0 the index is 1,
                    // so A is removed and reinserted at 0, giving A,B, and B is then found at
                    // index 1 already in place.
                    int index = dest_bulkTabItems.FindIndex(bitem => bitem.GetHashCode() == graphTabItem.ID);
                    if (index == -1)
                    {
                        bulkTabItem = new ThickTcpUiInWindow.UIModule.GraphTabItem();
                        // Inserting at i shifts later records right; they are still found by
                        // FindIndex in later steps or removed by the final trim.
                        dest_bulkTabItems.Insert(i, bulkTabItem);
                    }
                    else
                    {
                        bulkTabItem = dest_bulkTabItems[index];
                        if (index != i)
                        {
                            dest_bulkTabItems.RemoveAt(index);
                            dest_bulkTabItems.Insert(i, bulkTabItem);
                        }
                    }
                }
                else
                {
                    bulkTabItem = new ThickTcpUiInWindow.UIModule.GraphTabItem();
                    dest_bulkTabItems.Insert(i, bulkTabItem);
                }

                bulkTabItem.Header = graphTabItem.Title;
                bulkTabItem.RowCount = graphTabItem.RowCnt;
                bulkTabItem.ColumnCount = graphTabItem.ColCnt;

                // Overwrites existing ruler entries and appends when the stored ruler is shorter
                // than ColCnt; entries past ColCnt are not removed here.
                for (int col = 0; col < graphTabItem.ColCnt; col++)
                {
                    if (!(bulkTabItem.ColumnDefinitions.Count() > col))
                    {
                        bulkTabItem.ColumnDefinitions.Add(graphTabItem.ColumnDefinitions[col]);
                    }
                    else
                    {
                        bulkTabItem.ColumnDefinitions[col] = graphTabItem.ColumnDefinitions[col];
                    }
                }
                for (int row = 0; row < graphTabItem.RowCnt; row++)
                {
                    if (!(bulkTabItem.RowDefinitions.Count() > row))
                    {
                        bulkTabItem.RowDefinitions.Add(graphTabItem.RowDefinitions[row]);
                    }
                    else
                    {
                        bulkTabItem.RowDefinitions[row] = graphTabItem.RowDefinitions[row];
                    }
                }


                for (int j = 0; j < graphTabItem.Components.Count(); j++)
                {
                    GraphComponent graphComponent = graphTabItem.Components[j];
                    ThickTcpUiInWindow.UIModule.GraphComponent bulkComponent = null;
                    if (graphComponent.ID != 0)
                    {
                        // Components are matched by their stored ID field, while tabs above are
                        // matched by the record's hash code.
                        int index = bulkTabItem.Graphs.FindIndex(g => g.ID == graphComponent.ID);
                        if (index != -1)
                        {
                            bulkComponent = bulkTabItem.Graphs[index];
                            if (index != j)
                            {
                                bulkTabItem.Graphs.RemoveAt(index);
                                bulkTabItem.Graphs.Insert(j, bulkComponent);
                            }
                        }
                    }
                    if(bulkComponent == null)
                    {
                        bulkComponent = new ThickTcpUiInWindow.UIModule.GraphComponent();
                        // A new record takes its own hash code as ID, and Module is written only
                        // at creation; matched records keep their stored Module.
                        bulkComponent.ID = bulkComponent.GetHashCode();
                        bulkComponent.Module = graphComponent.TypeID;
                        bulkTabItem.Graphs.Insert(j, bulkComponent);
                    }

                    // Inverse of the mapping in GetTabItems: X to Column, Y to Row, Width to
                    // ColumnSpan, Height to RowSpan.
                    bulkComponent.Row = graphComponent.Rect.Y;
                    bulkComponent.Column = graphComponent.Rect.X;
                    bulkComponent.RowSpan = graphComponent.Rect.Height;
                    bulkComponent.ColumnSpan = graphComponent.Rect.Width;
                }
                // Example: 5 stored graphs and 3 editor components leave the 3 synced ones at the
                // front, so deta is 2 and the last two are removed.
                int deta = bulkTabItem.Graphs.Count() - graphTabItem.Components.Count();
                if (deta > 0)
                    bulkTabItem.Graphs.RemoveRange(graphTabItem.Components.Count(), deta);
            }
            // Never negative, because each loop step inserts or keeps a record at index i, so the
            // destination holds at least as many tabs as the editor.
            int delta = dest_bulkTabItems.Count() - src_graphTabItems.Count();
            if (delta > 0)
                dest_bulkTabItems.RemoveRange(src_graphTabItems.Count(), delta);
        }

        #region DynArea

        public static ObservableCollection<DynAreaComponent> GetDynAreaComponents(
            List<ThickTcpUiInWindow.UIModule.DynAreaComponent> dynAreaItems)
        {
            ObservableCollection<DynAreaComponent> dynAreaCompoents = new ObservableCollection<DynAreaComponent>();

            // Copies only ID and Module; Type stays unset and is left for the caller to resolve
            // from TypeID.
            for (int i = 0; i < dynAreaItems.Count(); i++)
            {
                DynAreaComponent dynCompoent = new DynAreaComponent();
                dynCompoent.ID = dynAreaItems[i].ID;
                dynCompoent.TypeID = dynAreaItems[i].Module;
                dynAreaCompoents.Add(dynCompoent);
            }
            return dynAreaCompoents;
        }

        public static void ToDynArea(ObservableCollection<DynAreaComponent> src_dynAreaComponent, 
            List<UIModule.DynAreaComponent> dest_dynAreaItems)
        {
            // Same find-or-create and move-to-index-i scheme as ToTabItems, but matched records
            // are only reordered and their Module is not rewritten.
            for (int i = 0; i < src_dynAreaComponent.Count(); i++)
            {
                DynAreaComponent dynAreaComponent = src_dynAreaComponent[i];

                ThickTcpUiInWindow.UIModule.DynAreaComponent bulkDynAreaComponent;
                if (dynAreaComponent.ID != 0)
                {
                    // Matches by the hash code of each stored record, which is the value assigned
                    // as ID when a record is created below.
                    int index = dest_dynAreaItems.FindIndex(daitem => daitem.GetHashCode() == dynAreaComponent.ID);
                    if (index == -1)
                    {
                        bulkDynAreaComponent = new ThickTcpUiInWindow.UIModule.DynAreaComponent();
                        bulkDynAreaComponent.ID = bulkDynAreaComponent.GetHashCode();
                        bulkDynAreaComponent.Module = dynAreaComponent.TypeID;
                        dest_dynAreaItems.Insert(i, bulkDynAreaComponent);
                    }
                    else
                    {
                        bulkDynAreaComponent = dest_dynAreaItems[index];
                        if (index != i)
                        {
                            dest_dynAreaItems.RemoveAt(index);
                            dest_dynAreaItems.Insert(i, bulkDynAreaComponent);
                        }
                    }
                }
                else
                {
                    bulkDynAreaComponent = new ThickTcpUiInWindow.UIModule.DynAreaComponent();
                    bulkDynAreaComponent.ID = bulkDynAreaComponent.GetHashCode();
                    bulkDynAreaComponent.Module = dynAreaComponent.TypeID;
                    dest_dynAreaItems.Insert(i, bulkDynAreaComponent);
                }


            }
            // The count is never negative, because after step i the destination holds at least i +
            // 1 records; everything past the editor count is removed.
            dest_dynAreaItems.RemoveRange(src_dynAreaComponent.Count,
                dest_dynAreaItems.Count - src_dynAreaComponent.Count);
        }
        #endregion

    }



}
