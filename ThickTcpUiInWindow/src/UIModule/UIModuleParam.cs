/*
 * Holds per-component settings and saves them to XML through SaveToXmlHepler, which writes and
 * reads only the members GetSavePropertyNames lists. UIModuleParams<T> keeps one UIModuleParam per
 * layout component in Items. Load fills that list from FilePath, and MatchParam trims it to the
 * layout's IDs and writes it back. LayoutPropertyChangedEventArgs holds ready-made change-event
 * args named after layout properties.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Misc;

namespace ThickTcpUiInWindow.UIModule
{
    /// <summary>
    /// Saved settings of one graph component, matched to the layout's component by ID.
    /// </summary>
    public abstract class UIModuleParam : ISaveToXml, INotifyPropertyChanged
    {
        public int ID { get; set; }

        /// <summary>
        /// A member left out of this list is neither saved nor loaded, so an override that adds
        /// settings must keep ID, the key MatchParam matches on.
        /// </summary>
        public virtual string[] GetSavePropertyNames()
        {
            return new string[] { "ID" };
        }

        protected void NotifyPropertyChanged(string propertyname)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyname));
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// The settings of all components of one graph module, kept in the file FilePath.
    /// </summary>
    public class UIModuleParams<T> : ISaveToXml, INotifyPropertyChanged where T : UIModuleParam
    {
        /// <summary>
        /// Get-only, so Load cannot replace the list. The helper clears it and adds each saved
        /// item, rebuilt as its registered type when that type is a T, otherwise as T.
        /// </summary>
        public List<T> Items { get; } = new List<T>();
        public string FilePath;

        /// <summary>
        /// A missing file leaves Items as it was; the helper's false result is not checked here.
        /// </summary>
        public void Load()
        {
            SaveToXmlHepler.Load(FilePath, this);
        }
        public void Save()
        {
            SaveToXmlHepler.Save(FilePath, this);
        }

        /// <summary>
        /// Keeps only the settings of the components the layout still holds.
        /// </summary>
        public void MatchParam(int[] IDs)
        {
            // Example: Items with IDs 1, 2 and 5, matched against the IDs {1, 5}, keep 1 and 5.
            // The file is rewritten even when nothing was removed.
            Items.RemoveAll(p => !IDs.Contains(p.ID));
            Save();
        }

        public virtual string[] GetSavePropertyNames()
        {
            return new string[] { "Items" };
        }

        protected void NotifyPropertyChanged(string propertyname)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyname));
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Shared change-event args of the layout classes.
    /// </summary>
    static class LayoutPropertyChangedEventArgs
    {
        public static readonly PropertyChangedEventArgs Module = new PropertyChangedEventArgs("Module");
        public static readonly PropertyChangedEventArgs ID = new PropertyChangedEventArgs("ID");
        public static readonly PropertyChangedEventArgs Column = new PropertyChangedEventArgs("Column");
        public static readonly PropertyChangedEventArgs Row = new PropertyChangedEventArgs("Row");
        public static readonly PropertyChangedEventArgs ColumnSpan = new PropertyChangedEventArgs("ColumnSpan");
        public static readonly PropertyChangedEventArgs RowSpan = new PropertyChangedEventArgs("RowSpan");
        public static readonly PropertyChangedEventArgs ColumnCount = new PropertyChangedEventArgs("ColumnCount");
        public static readonly PropertyChangedEventArgs RowCount = new PropertyChangedEventArgs("RowCount");
        public static readonly PropertyChangedEventArgs Header = new PropertyChangedEventArgs("Header");
    }
}
