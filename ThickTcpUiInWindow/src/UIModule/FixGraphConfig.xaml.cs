/*
 * A settings window for a fixed-interval graph that edits a copy of a FixGraphItemParam and writes
 * the copy back only on save. Init copies the parameters, fills the interval and length choice
 * lists, then binds to the copy and watches it for Interval changes. Each interval change rebuilds
 * the allowed lengths. Both lists snap a value they do not offer to their first entry. Saving
 * copies the edits into the original and persists the fixed-graph settings store.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LANROTEC.ControlLibrary;
using System.ComponentModel;

namespace ThickTcpUiInWindow.UIModule
{
    public partial class FixGraphConfig : WindowBigClose
    {
        public FixGraphConfig()
        {
            InitializeComponent();

            // Bindings inside grid_null resolve against this window, where the option lists live,
            // rather than against the parameter copy set in Init.
            grid_null.DataContext = this;
        }

        private ObservableCollection<FixInterval> intervalopt = new ObservableCollection<FixInterval>();
        private ObservableCollection<int> datelenopt = new ObservableCollection<int>();
        public ObservableCollection<FixInterval> IntervalOpt { get { return intervalopt; } }
        public ObservableCollection<int> DataLenOpt { get { return datelenopt; } }

        private FixGraphItemParam mGraphParam=null;
        /// <summary>
        /// Edited copy: the caller's parameters change only in button_save_Click, so closing
        /// without saving discards edits.
        /// </summary>
        private FixGraphItemParam graphparam_clone = new FixGraphItemParam();

        public void Init(FixGraphItemParam graphparam)
        {
            this.mGraphParam = graphparam;
            this.mGraphParam.CopyTo(graphparam_clone);

            // The interval list runs first because it may correct Interval, and the allowed
            // lengths depend on that Interval. The change handler is attached only afterwards, so
            // these corrections do not re-enter it.
            updateIntervalOpt();
            updateDataLenOpt();

            this.DataContext = graphparam_clone;

            graphparam_clone.PropertyChanged += new PropertyChangedEventHandler(graphparam_clone_PropertyChanged);
        }

        void graphparam_clone_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName=="Interval")
            {
                updateDataLenOpt();
                //Property Changed event if same value
                int t_len = graphparam_clone.Len;
                // Setting Len to another value and back forces a Len change notification even
                // though the length is unchanged, so bindings re-read it after the option list was
                // rebuilt.
                graphparam_clone.Len = 10;
                graphparam_clone.Len = t_len;
            }
        }

        private void updateIntervalOpt()
        {
            IntervalOpt.Clear();
            // Interval 1 is labelled 1.28ms, matching IntMsConverter, which scales values below 10
            // by 1.28.
            IntervalOpt.Add(new FixInterval() { Interval = 1, Title = "1.28ms" });
            IntervalOpt.Add(new FixInterval() { Interval = 10, Title = "10ms" });
            IntervalOpt.Add(new FixInterval() { Interval = 50, Title = "50ms" });
            IntervalOpt.Add(new FixInterval() { Interval = 100, Title = "0.1s" });
            IntervalOpt.Add(new FixInterval() { Interval = 1000, Title = "1s" });

            // A stored interval that is not one of these five choices falls back to the first, 1.
            if (IntervalOpt.Where(i => i.Interval == graphparam_clone.Interval).Count() == 0)
            {
                graphparam_clone.Interval = IntervalOpt.First().Interval;
            }
            
         }

        private void updateDataLenOpt()
        {
            DataLenOpt.Clear();

            DataLenOpt.Add(500);
            DataLenOpt.Add(1000);
            DataLenOpt.Add(2000);
            DataLenOpt.Add(4000);
            DataLenOpt.Add(10000);
            DataLenOpt.Add(20000);
            DataLenOpt.Add(50000);
            // Allowed lengths by interval: 1 keeps 4000 to 100000; 10 and any unlisted interval
            // keep all seven defaults; 50 drops 50000; 100 keeps 500 to 10000; 1000 keeps 500,
            // 1000 and 2000.
            switch (graphparam_clone.Interval)
            {
                case 1:
                    DataLenOpt.Remove(500);
                    DataLenOpt.Remove(1000);
                    DataLenOpt.Remove(2000);
                    DataLenOpt.Add(100000);
                    break;
                case 50:
                    DataLenOpt.Remove(50000);
                    break;
                case 100:
                    DataLenOpt.Remove(20000);
                    DataLenOpt.Remove(50000);
                    break;
                case 1000:
                    DataLenOpt.Remove(4000);
                    DataLenOpt.Remove(10000);
                    DataLenOpt.Remove(20000);
                    DataLenOpt.Remove(50000);
                    break;
            }

            // Example: Len 50000 with the interval switched to 100 is no longer offered, so Len
            // becomes 500.
            if (!DataLenOpt.Contains(graphparam_clone.Len))
            {
                graphparam_clone.Len = DataLenOpt.First();
            }
        }

        private void button_save_Click(object sender, RoutedEventArgs e)
        {
            // Copying comes before Save so the persisted store holds the edited values. Init must
            // have set mGraphParam first.
            graphparam_clone.CopyTo(mGraphParam);
            FixGraphParams.Current.Save();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
    }

    public class FixInterval
    {
        public int Interval { get; set; }
        public string Title { get; set; }
    }


}
