/*
 * Saved settings for one trend graph. Each property raises a change notification only when its
 * value actually differs, and GetSavePropertyNames adds all twelve property names to the base
 * class's list of saved names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Misc;
using LANROTEC.ControlLibrary;

namespace ThickTcpUiInWindow.UIModule
{
    public class TrendGraphItemParam : UIModuleParam
    {
        /// <summary>
        /// Because every setter compares first, assigning the same value raises nothing.
        /// TrendGraph's bindings rely on these notifications to push values to its bulk-data
        /// client.
        /// </summary>
        public int Len { get { return len; } set { if (len != value) { len = value; NotifyPropertyChanged("Len"); } } }
        public int BeginNo { get { return beginno; } set { if (beginno != value) { beginno = value; NotifyPropertyChanged("BeginNo"); } } }
        public int EndNo { get { return endno; } set { if (endno != value) { endno = value; NotifyPropertyChanged("EndNo"); } } }
        public bool IsAll { get { return isall; } set { if (isall != value) { isall = value; NotifyPropertyChanged("IsAll"); } } }
        public GraphRangeType Type { get { return type; } set { if (type != value) { type = value; NotifyPropertyChanged("Type"); } } }
        public GraphRangeXAxisType XType { get { return xtype; } set { if (xtype != value) { xtype = value; NotifyPropertyChanged("XType"); } } }
        public int BM { get { return bm; } set { if (bm != value) { bm = value; NotifyPropertyChanged("BM"); } } }
        /// <summary>
        /// Uses exact double equality, so any tiny difference counts as a change.
        /// </summary>
        public double YRangePercent { get { return _yrangepercent; } set { if(_yrangepercent==value)return;_yrangepercent = value; NotifyPropertyChanged("YRangePercent"); } }
        public string Title { get { return title; } set { if (title != value) { title = value; NotifyPropertyChanged("Title"); } } }
        public int Mix { get { return mix; } set { if (mix != value) { mix = value; NotifyPropertyChanged("Mix"); } } }
        public bool IsAutoTarget { get { return isautotarget; } set { if (isautotarget != value) { isautotarget = value; NotifyPropertyChanged("IsAutoTarget"); } } }
        public bool IsPercent { get { return ispercent; } set { if (ispercent != value) { ispercent = value; NotifyPropertyChanged("IsPercent"); } } }

        public override string[] GetSavePropertyNames()
        {
            List<string> l = new List<string>(base.GetSavePropertyNames());
            // The names are plain strings and must match the property names exactly.
            l.AddRange(new string[] { "Len", "BeginNo", "EndNo","IsAll","Type","XType","Title" ,"BM" ,"Mix","YRangePercent" ,"IsAutoTarget","IsPercent"});
            return l.ToArray();
        }

        /// <summary>
        /// Defaults for a new graph: 120 points and a bolt range of 0 to 20, but IsAll is on, so
        /// TrendGraph sends no BeginNo start.
        /// </summary>
        private int len = 120;
        private int beginno = 0;
        private int endno = 20;
        private bool isall = true;
        private GraphRangeType type = GraphRangeType.CTRLLMT;
        private GraphRangeXAxisType xtype = GraphRangeXAxisType.INDEX;
        private int bm = 0;
        private double _yrangepercent = 3;
        private string title = "趋势图";
        private int mix = 1;
        private bool isautotarget = false;
        private bool ispercent = false;
    }
}
