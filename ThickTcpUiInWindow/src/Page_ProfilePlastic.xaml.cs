/*
 * Edits named profiles through a ProfileService, which Init connects to a remote object system at
 * the given endpoint. Target and Alarm are shown in units, while the service stores them in
 * hundredths; Page_Profile_PropertyChanged keeps Target, Alarm and the ratio AlarmPercent
 * consistent, and mProfile_PropertyChanged refreshes them when the service changes. Applying needs
 * no authorization here and always clears Shift, and the helper dialog adjusts only Comp. Every
 * handler uses mProfile, so Init must run first, and unloading the page disposes the service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using System.Net;

using FObjBase;
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.Client;

namespace ThickTcpUiInWindow
{
    /// <summary>
    /// Page_ProfilePlastic.xaml 的交互逻辑
    /// </summary>
    public partial class Page_ProfilePlastic : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// AlarmPercent is a plain ratio: 3.0 over 30.0 is 0.1. Each setter notifies only on a real
        /// change, which stops the recomputation between these properties.
        /// </summary>
        public double AlarmPercent { get { return this.alarmpercent; } set { if (this.alarmpercent != value) { this.alarmpercent = value; NotifyPropertyChanged("AlarmPercent"); } } }
        private double alarmpercent = 3.0;

        public double Alarm { get { return this.alarm; } set { if (this.alarm != value) { this.alarm = value; NotifyPropertyChanged("Alarm"); } } }
        private double alarm = 3.0;

        public double Target { get { return this.target; } set { if (this.target != value) { this.target = value; NotifyPropertyChanged("Target"); } } }
        private double target = 30.0;

        /// <summary>
        /// When true, Alarm follows Target times AlarmPercent; when false, AlarmPercent follows
        /// Alarm divided by Target.
        /// </summary>
        public bool SetByPercent
        {
            get
            {
                return this.setbypercent;
            }
            set
            {
                if (this.setbypercent != value)
                {
                    this.setbypercent = value;
                    NotifyPropertyChanged("SetByPercent");
                }
            }
        }
        private bool setbypercent;

        /// <summary>
        /// Profile names bound to listview_profile. Init fills it, and the apply and delete buttons
        /// update it.
        /// </summary>
        public ObservableCollection<string> mList = new ObservableCollection<string>();
        public ProfileService mProfile = null;
        public Page_ProfilePlastic()
        {
            this.InitializeComponent();
        }
        public void Init(IPEndPoint serverep)
        {
            this.mProfile = new ProfileService();
            FObjSys.Current.Connect_to_Another_OBJSys(serverep, new uint[] { this.mProfile.ID });

            this.DataContext = this.mProfile;
            this.listview_profile.ItemsSource = this.mList;
            this.toggleButton_setByPercent.DataContext = this;
            this.stackpanel_technological.DataContext = this;

            // Seeded before the page handler is attached, so these writes do not trigger
            // recomputation. The ratio of two values in hundredths needs no scaling: 300 and 3000
            // give 0.1.
            this.AlarmPercent = (double)this.mProfile.Alarm / (double)this.mProfile.Target;
            this.Alarm = this.mProfile.Alarm / 100.0;
            this.Target = this.mProfile.Target / 100.0;

            this.handler_profile = new PropertyChangedEventHandler(this.mProfile_PropertyChanged);
            this.handler_page_profile = new PropertyChangedEventHandler(this.Page_Profile_PropertyChanged);

            this.PropertyChanged += this.handler_page_profile;
            // Added by method group. Because delegate equality compares target and method,
            // removing handler_profile later removes this subscription.
            this.mProfile.PropertyChanged += this.mProfile_PropertyChanged;

            // The list is rebuilt in the callback, and the service's current PName is selected if
            // it is present.
            this.mProfile.GetList((object AsyncState, object retData) =>
            {
                List<string> list = (List<string>)retData;
                this.mList.Clear();
                for (int i = 0; i < list.Count(); i++) this.mList.Add(list[i]);

                if (this.mList.Contains(this.mProfile.PName))
                {
                    this.listview_profile.SelectedItem = this.mList.First(s => s == this.mProfile.PName);
                }
            }, null);
        }

        /// <summary>
        /// Each mode recomputes just one of Alarm and AlarmPercent and ignores the resulting event,
        /// so updates cannot loop. By percent, Target 30 with ratio 0.1, setting Target to 50 sets
        /// Alarm to 5.0.
        /// </summary>
        private void Page_Profile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AlarmPercent")
            {
                if (this.SetByPercent)
                {
                    this.Alarm = this.Target * this.AlarmPercent;
                }
            }
            else
            if (e.PropertyName == "Alarm")
            {
                if (!this.SetByPercent)
                {
                    this.AlarmPercent = this.Alarm / this.Target;
                }
            }
            else
            if (e.PropertyName == "Target")
            {
                if (this.SetByPercent)
                {
                    this.Alarm = this.Target * this.AlarmPercent;
                }
                else
                {
                    this.AlarmPercent = this.Alarm / this.Target;
                }

            }
        }

        /// <summary>
        /// Reacts only to Target and Alarm. The copy into the page is scheduled through
        /// PollModule.Current.Poll_JustOnce.
        /// </summary>
        private void mProfile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Target" || e.PropertyName == "Alarm")
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    // The page handler is removed so the three values copied from the service are
                    // not recomputed against each other; it is restored afterwards.
                    this.PropertyChanged -= this.handler_page_profile;
                    this.AlarmPercent = (double)this.mProfile.Alarm / (double)this.mProfile.Target;
                    this.Alarm = this.mProfile.Alarm / 100.0;
                    this.Target = this.mProfile.Target / 100.0;
                    this.PropertyChanged += this.handler_page_profile;
                }, this, 0);
            }
        }

        private bool NeedKeepContext = false;

        /// <summary>
        /// Resetting the flag means the next unload disposes the service.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.NeedKeepContext)
            {
                //发生context转换
                //*.xaml.cs中的代码还是能保持运行状态，但是FObject已经被释放，当然不能再进行读写
                this.NeedKeepContext = false;
            }
        }

        /// <summary>
        /// With no selection, nothing happens. Otherwise each field of the returned ProfileParam is
        /// copied into the service, Target and Alarm still in hundredths.
        /// </summary>
        private void button_read_Click(object sender, RoutedEventArgs e)
        {
            if (this.listview_profile.SelectedItem != null)
            {
                string pname = this.listview_profile.SelectedItem as string;
                this.mProfile.Read(pname, (object AsyncState, object retData) =>
                {
                    LANROTEC.Thick.Base.Common.ProfileParam param = (LANROTEC.Thick.Base.Common.ProfileParam)retData;
                    this.mProfile.PName = param.pname;
                    this.mProfile.Target = param.target;
                    this.mProfile.Alarm = param.alarm;
                    this.mProfile.Comp = param.comp;
                    this.mProfile.Shift = param.shift;
                    this.mProfile.BeginNo = param.beginNo;
                    this.mProfile.EndNo = param.endNo;
                    this.mProfile.DataBeginNo = param.dataBeginNo;
                    this.mProfile.DataEndNo = param.dataEndNo;

                }, null);
                return;
            }
        }

        /// <summary>
        /// Writes the page values into the service, rounded to hundredths, then applies. No
        /// authorization is asked for on this page.
        /// </summary>
        private void button_apply_Click(object sender, RoutedEventArgs e)
        {
            // Detached so the two writes in hundredths are not echoed back into the page. The value
            // is rounded to the nearest hundredth: 30.009 becomes 3001.
            this.mProfile.PropertyChanged -= this.handler_profile;
            this.mProfile.Target = (int)Math.Round(this.Target * 100);
            this.mProfile.Alarm = (int)Math.Round(this.Alarm * 100);
            this.mProfile.PropertyChanged += this.handler_profile;

            this.mProfile.Shift = 0 ;  //如果不是为零清零
            this.mProfile.Apply();

            // A profile name not yet in the list is added after applying.
            if (!this.mList.Contains(this.mProfile.PName))
            {
                this.mList.Add(this.mProfile.PName);
            }

            LANROTEC.ControlLibrary.Window_Tip.Show("应用 & 保存成功", this.mProfile.PName, TimeSpan.FromSeconds(2));
        }

        /// <summary>
        /// Deletes the selected profile in the service and removes its name from the list; without
        /// a selection, nothing is done.
        /// </summary>
        private void button_del_Click(object sender, RoutedEventArgs e)
        {
            if (this.listview_profile.SelectedItem != null)
            {
                string pname = this.listview_profile.SelectedItem as string;

                this.mProfile.Del(pname);
                this.mList.Remove(pname);
                LANROTEC.ControlLibrary.Window_Tip.Show("删除成功", pname, TimeSpan.FromSeconds(2));
            }
        }


        /// <summary>
        /// Only Comp is edited here. An accepted dialog also resets Shift to 0, the same as
        /// applying does.
        /// </summary>
        private void button_abhelper_Click(object sender, RoutedEventArgs e)
        {
            Window_AHelper win = new Window_AHelper();

            double A = this.mProfile.Comp;
            win.Init(A);

            win.Owner = LANROTEC.ControlLibrary.COMMON.GetWindow(this);
            // Only a true result from ShowDialog writes Comp back; any other result changes
            // nothing.
            if (win.ShowDialog() == true)
            {
                this.mProfile.Comp = win.A;
                this.mProfile.Shift = 0;
            }
        }

        /// <summary>
        /// The service is disposed here unless NeedKeepContext is set.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.NeedKeepContext) return;

            this.mProfile.Dispose();
        }


        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
        #endregion


        /// <summary>
        /// Stored delegates, so the same instance can be detached and reattached around bulk
        /// writes.
        /// </summary>
        private PropertyChangedEventHandler handler_page_profile;
        private PropertyChangedEventHandler handler_profile;
    }
}
