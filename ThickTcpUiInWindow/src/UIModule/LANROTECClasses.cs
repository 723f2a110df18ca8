/*
 * Describes the saved screen layout and the components placed in it. LANROTECLayout holds graph
 * tabs, dyn-area and menu components, controller states and window geometry. It reads
 * layout/graphcustom.xml into itself while it is constructed, and Save writes it back.
 * SaveToXmlHepler handles the file; the names returned by each GetSavePropertyNames pick the
 * properties it uses, and the static constructors register the element types. The notifying
 * setters return early on an unchanged value, so PropertyChanged is raised only on a real change.
 */
using LANROTEC.Thick.Base.Common;
using Misc;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using FObjBase;

namespace ThickTcpUiInWindow.UIModule
{
    /// <summary>
    /// Root of the layout; each instance fills itself from the file in its own constructor.
    /// </summary>
    public class LANROTECLayout:ISaveToXml,INotifyPropertyChanged
    {
        /// <summary>
        /// The list properties are get-only and created with the object, so they are never null and
        /// all additions go into these same instances.
        /// </summary>
        public List<ControllerStateTabItem> ControllerStates { get; } = new List<ControllerStateTabItem>();

        /// <summary>
        /// Runs before the first constructor call, so the element types are registered and the
        /// layout folder exists before Load reads from it.
        /// </summary>
        static LANROTECLayout()
        {
            SaveToXmlHepler.Regist(typeof(GraphTabItem));
            SaveToXmlHepler.Regist(typeof(MenuComponent));
            SaveToXmlHepler.Regist(typeof(DynAreaComponent));
            SaveToXmlHepler.Regist(typeof(ControllerStateTabItem));

            if (!Directory.Exists(BasePath))
            {
                Directory.CreateDirectory(BasePath);
            }
        }


        /// <summary>
        /// MenuItems is not in the name list that GetSavePropertyNames returns, unlike the other
        /// component lists.
        /// </summary>
        public List<MenuComponent> MenuItems { get; } = new List<MenuComponent>();



        public List<DynAreaComponent> DynAreaItems { get; } = new List<DynAreaComponent>();

        private int dynareawidth = 400;

        /// <summary>
        /// Floor of 100. The first check compares the raw value and the second the clamped one: at
        /// 400, setting 50 stores 100 and notifies; at 100, setting 50 clamps to 100 and raises
        /// nothing.
        /// </summary>
        public int DynAreaWidth
        {
            get { return dynareawidth; }
            set
            {
                if (this.dynareawidth == value)
                    return;

                if (value < 100)
                    value = 100;
                
                if (this.dynareawidth != value)
                {
                    this.dynareawidth = value;
                    this.NotifyPropertyChanged("DynAreaWidth");
                }
            }
        }



		bool is_dyn_area_visible = true;
        public bool IsDynAreaVisible 
		{ 
			get { return is_dyn_area_visible; }
			set
			{
                if (this.is_dyn_area_visible == value)
                    return;

                this.is_dyn_area_visible = value;

				this.NotifyPropertyChanged("IsDynAreaVisible");
			}
		}

        public List<GraphTabItem> Items { get; } = new List<GraphTabItem>();

        /// <summary>
        /// The menu column is shown in place of the dyn-area column; not saved.
        /// </summary>
        public bool IsInMenuSelect { get; set; }

        public string Path = null;


        




        /// <summary>
        /// needed by xml schama
        /// </summary>
        public LANROTECLayout()
        {
            // Field initializers run before this body, so values set by Load replace defaults such
            // as the 1024 by 768 size.
            Load(); // 程序加载的时候载入
        }

        int left = 0;

        public int Left
        {
            get { return left; }
            set
            {
                if (this.left == value)
                    return;

                this.left = value;

                this.NotifyPropertyChanged("Left");
            }
        }

        int top = 0;

        public int Top
        {
            get { return top; }
            set
            {
                if (this.top == value)
                    return;

                this.top = value;

                this.NotifyPropertyChanged("Top");
            }
        }

        /// <summary>
        /// Window size defaults before Load runs: 1024 by 768 at position 0,0, in the Normal state.
        /// </summary>
        private int width = 1024;

        public int Width
        {
            get { return width; }
            set
            {
                if (this.width == value)
                    return;

                this.width = value;

                this.NotifyPropertyChanged("Width");
            }
        }

        private int height = 768;

        public int Height
        {
            get { return height; }
            set
            {
                if (this.height == value)
                    return;

                this.height = value;

                this.NotifyPropertyChanged("Height");
            }
        }

        private WindowState windowstate = WindowState.Normal;

        public WindowState WindowState
        {
            get { return windowstate; }
            set
            {
                if (this.windowstate == value)
                    return;

                this.windowstate = value;

                this.NotifyPropertyChanged("WindowState");
            }
        }

        /// <summary>
        /// Relative folder, so it resolves against the process working directory.
        /// </summary>
        public const string BasePath = "layout";

        public void Load()
        {
            // Load and Save use the same fixed file inside BasePath.
            SaveToXmlHepler.Load(System.IO.Path.Combine(BasePath, "graphcustom.xml"), this);
            
        }

        public void Save()
        {
            SaveToXmlHepler.Save(System.IO.Path.Combine(BasePath, "graphcustom.xml"), this);
        }




		#region ISaveToXml 成员

		/// <summary>
		/// The names SaveToXmlHepler uses for the layout; MenuItems, IsInMenuSelect and Path are
		/// left out. It is virtual so a subclass can extend the list.
		/// </summary>
		public virtual string[] GetSavePropertyNames()
		{
			return new string[] { "Items", "ControllerStates", "DynAreaItems", "DynAreaWidth", "IsDynAreaVisible", "Left",
			 "Top",
			 "Width",
			 "Height",
 "WindowState"

			};
		}

		#endregion

		#region INotifyPropertyChanged 成员

		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

		#endregion
	}


    /// <summary>
    /// A plain pair of public fields with no change notification and no save-name list of its own.
    /// </summary>
    public class ControllerStateTabItem 
	{
		public string ControllerState;
		public int No;


    }
    /// <summary>
    /// Shared base for placed components: ID and Module with their change events and save names;
    /// subclasses append further names.
    /// </summary>
    public abstract class LANROTECComponent : ISaveToXml, INotifyPropertyChanged
    {
        string module = null;

        public string Module
        {
            get { return module; }
            set 
            {
                // The static string.Equals accepts null on both sides, so setting null on an unset
                // Module raises nothing.
                if (string.Equals(this.module, value))
                    return;

                this.module = value;

                // Event args come from LayoutPropertyChangedEventArgs rather than being built on each change.
                this.OnPropertyChanged(LayoutPropertyChangedEventArgs.Module);
            }
        }

        int id = 0;

        public int ID
        {
            get { return id; }
            set
            {
                if (this.id == value)
                    return;

                this.id = value;

                this.OnPropertyChanged(LayoutPropertyChangedEventArgs.ID);
            }
        }


        #region ISaveToXml 成员

        public virtual  string[] GetSavePropertyNames()
        {
            return new string[] { "ID", "Module" };
        }

        #endregion

        #region INotifyPropertyChanged 成员

        public event PropertyChangedEventHandler PropertyChanged;

        protected  void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
                handler(this, eventArgs);
        }

        #endregion
    }

    public class DynAreaComponent : LANROTECComponent
    {
        /// <summary>
        /// Registering again from the subclass makes sure the type is known even when it is used
        /// before LANROTECLayout.
        /// </summary>
        static DynAreaComponent()
        {
            //需要
            SaveToXmlHepler.Regist(typeof(DynAreaComponent));
        }
    }

    public class MenuComponent : LANROTECComponent
    {
        static MenuComponent()
        {
            //需要
            SaveToXmlHepler.Regist(typeof(MenuComponent));
        }
    }
    /// <summary>
    /// A component placed in a grid cell; Row and Column start at 0 and both spans at 1, i.e. one
    /// cell at the top left.
    /// </summary>
    public class GraphComponent : LANROTECComponent
    {

        int column = 0;
        public int Column
        {
            get { return column; }
            set
            {
                if (this.column == value)
                    return;

                this.column = value;

                this.OnPropertyChanged(LayoutPropertyChangedEventArgs.Column);
            }
        }

        int row = 0;
        public int Row
        {
            get { return row; }
            set
            {
                if (this.row == value)
                    return;

                this.row = value;

                this.OnPropertyChanged(LayoutPropertyChangedEventArgs.Row);
            }
        }

        int columnspan = 1;
        public int ColumnSpan
        {
            get { return columnspan; }
            set
            {
                if (this.columnspan == value)
                    return;

                this.columnspan = value;

                this.OnPropertyChanged(LayoutPropertyChangedEventArgs.ColumnSpan);
            }
        }


        int rowspan = 1;
        public int RowSpan
        {
            get { return rowspan; }
            set
            {
                if (this.rowspan == value)
                    return;

                this.rowspan = value;

                this.OnPropertyChanged(LayoutPropertyChangedEventArgs.RowSpan);
            }
        }


        /// <summary>
        /// Registered here and again by GraphTabItem, whose Graphs list holds these.
        /// </summary>
        static GraphComponent()
        {
            //需要
            SaveToXmlHepler.Regist(typeof(GraphComponent));
        }

        /// <summary>
        /// Base names come first, giving ID, Module, Row, Column, RowSpan, ColumnSpan.
        /// </summary>
        public override string[] GetSavePropertyNames()
        {
            List<string> names = new List<string>();

            
            names.AddRange(base.GetSavePropertyNames());

            names.AddRange(new string[]{
                "Row",
                "Column",
                "RowSpan",
                "ColumnSpan"});
            return names.ToArray();
        }
    }

    
    /// <summary>
    /// One graph tab: a grid of ColumnCount by RowCount, 1 by 3 by default, the graphs placed in
    /// it, and one bool list per axis saved with the tab.
    /// </summary>
    public class GraphTabItem : ISaveToXml, INotifyPropertyChanged
    {
        int columncount = 1;

        public int ColumnCount
        {
            get { return columncount; }
            set
            {
                if (this.columncount == value)
                    return;

                this.columncount = value;

                this.OnPropertyChanged(LayoutPropertyChangedEventArgs.ColumnCount);
            }
        }

        int rowcount = 3;

        public int RowCount
        {
            get { return rowcount; }
            set
            {
                if (this.rowcount == value)
                    return;

                this.rowcount = value;

                this.OnPropertyChanged(LayoutPropertyChangedEventArgs.RowCount);
            }
        }

        string header = "Test";

        public string Header
        {
            get { return header; }
            set
            {
                if (string.Equals(this.header, value))
                    return;

                this.header = value;

                this.OnPropertyChanged(LayoutPropertyChangedEventArgs.Header);
            }
        }

        

        #region ISaveToXml 成员

        /// <summary>
        /// Registers GraphComponent as well as itself before any tab is created, so the Graphs
        /// elements are registered by the time a tab is loaded.
        /// </summary>
        static GraphTabItem()
        {
            SaveToXmlHepler.Regist(typeof (GraphTabItem));
            SaveToXmlHepler.Regist(typeof (GraphComponent));

            
        }
        public List<GraphComponent> Graphs { get; } = new List<GraphComponent>();

        /// <summary>
        /// Not virtual, unlike LANROTECComponent's; the header and counts come before the two bool
        /// lists and Graphs.
        /// </summary>
        public string[] GetSavePropertyNames()
        {
            return new string[] { "Header", "ColumnCount", "RowCount", "ColumnDefinitions", "RowDefinitions" ,"Graphs"};
        }

        public List<bool> RowDefinitions { get; } = new List<bool>();

        public List<bool> ColumnDefinitions { get; } = new List<bool>();

        #endregion


        #region INotifyPropertyChanged 成员

        public event PropertyChangedEventHandler PropertyChanged;

        protected  void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
                handler(this, eventArgs);
        }

        #endregion
    }
}
