/*
 * Edits named profiles held by a ProfileService, which Init connects to a remote object system at
 * the given endpoint. The service stores Target and Alarm as integers in hundredths. The page
 * keeps Target, Alarm and their ratio AlarmPercent as doubles in units for binding.
 * Page_Profile_PropertyChanged keeps those three consistent with each other, and
 * mProfile_PropertyChanged copies changes from the service back into them. The buttons read a
 * stored profile into the service, write the page values back and apply them, delete a profile, or
 * adjust Comp and Shift through a dialog; every one of them uses mProfile, so Init must run first.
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
    public partial class Page_Profile : Page , INotifyPropertyChanged
    {
        /// <summary>
        /// AlarmPercent is a plain ratio rather than a percentage: an Alarm of 3.0 over a Target of
        /// 30.0 gives 0.1. These three setters raise PropertyChanged only when the value really
        /// changes, and that is what ends the chain of recomputation between them.
        /// </summary>
        public double AlarmPercent { get {  return this.alarmpercent; } set { if (this.alarmpercent != value) { this.alarmpercent = value; NotifyPropertyChanged("AlarmPercent"); } } }
        private double alarmpercent = 3.0;

        public double Alarm { get { return this.alarm; } set { if (this.alarm != value) { this.alarm = value; NotifyPropertyChanged("Alarm"); } } }
        private double alarm = 3.0;

        public double Target { get { return this.target; } set { if (this.target != value) { this.target = value; NotifyPropertyChanged("Target"); } } }
        private double target = 30.0;

        /// <summary>
        /// Chooses which value is the input. When true, Alarm is derived from Target and
        /// AlarmPercent; when false, AlarmPercent is derived from Alarm and Target.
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
        private bool setbypercent = false;

        /// <summary>
        /// When true, button_apply_Click requires level-1 authorization before it writes anything.
        /// </summary>
        public bool ProfileNeedPw
        {
            get { return this.profileneedpw; }
            set
            {
                if( value!=this.profileneedpw)
                {
                    this.profileneedpw = value;
                    NotifyPropertyChanged("ProfileNeedPw");
                }
            }
        }
        private bool profileneedpw = false;

        /// <summary>
        /// Profile names shown in listview_profile. GetList fills it in Init, and the apply and
        /// delete buttons keep it in step afterwards.
        /// </summary>
        public ObservableCollection<string> mList = new ObservableCollection<string>();
        public ProfileService mProfile = null;
        public Page_Profile()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Order matters here: the service is connected, the page is bound, the unit values are
        /// seeded, and only then are handlers attached and the name list requested.
        /// </summary>
        public void Init(IPEndPoint serverep)
        {
            this.mProfile = new ProfileService();
            FObjSys.Current.Connect_to_Another_OBJSys(serverep, new uint[] { this.mProfile.ID });

            this.DataContext = this.mProfile;
            this.listview_profile.ItemsSource = this.mList;
            this.toggleButton_setByPercent.DataContext = this;
            this.stackpanel_technological.DataContext = this;

            // These values are seeded before handler_page_profile is attached, so the three
            // assignments do not recompute one another. Both service values are in hundredths, so
            // their ratio needs no scaling: an Alarm of 300 and a Target of 3000 give 0.1, then
            // 3.0 and 30.0.
            this.AlarmPercent = (double)this.mProfile.Alarm / (double)this.mProfile.Target;
            this.Alarm = this.mProfile.Alarm / 100.0;
            this.Target = this.mProfile.Target / 100.0;

            this.handler_profile = new PropertyChangedEventHandler(this.mProfile_PropertyChanged);
            this.handler_page_profile = new PropertyChangedEventHandler(this.Page_Profile_PropertyChanged);

            this.PropertyChanged += this.handler_page_profile;
            // Subscribed by method group. Delegates compare equal by target and method, so
            // removing handler_profile in button_apply_Click removes this subscription.
            this.mProfile.PropertyChanged += this.mProfile_PropertyChanged;

            // The reply arrives in a callback. The list is rebuilt, and the service's current
            // PName is selected if it is among the names.
            this.mProfile.GetList((object AsyncState, object retData) =>
            {
                List<string> list = (List<string>)retData;
                this.mList.Clear();
                for (int i = 0; i < list.Count(); i++) this.mList.Add(list[i]);

                if (this.mList.Contains(this.mProfile.PName))
                {
                    this.listview_profile.SelectedItem = this.mList.First(s => s == this.mProfile.PName);
                }
            },null);
        }

        /// <summary>
        /// In each mode only one of Alarm and AlarmPercent is recomputed, and the event from that
        /// write is ignored in the same mode, so one change causes at most one follow-on change.
        /// For example, with SetByPercent true, Target 30 and AlarmPercent 0.1, setting Target to
        /// 40 sets Alarm to 4.0.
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
        /// Only changes to Target or Alarm matter here. The refresh is handed to
        /// PollModule.Current.Poll_JustOnce instead of running inline.
        /// </summary>
        private void mProfile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Target" || e.PropertyName == "Alarm") 
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    // Detached so the three copied values are taken as given rather than
                    // recomputed from each other partway through; reattached once all three are
                    // set.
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
        /// Clearing the flag lets the next unload dispose the service again.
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
        /// Does nothing when no profile is selected. The reply's fields are written into the
        /// service one by one; if the service raises PropertyChanged for Target and Alarm,
        /// mProfile_PropertyChanged refreshes the page values.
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
        /// A refused authorization returns before anything is written. After that, the page values
        /// go into the service in hundredths and Apply is called.
        /// </summary>
        private void button_apply_Click(object sender, RoutedEventArgs e)
        {
            if (this.ProfileNeedPw )
            {
                if (Window_Password.Authorize(WINDOW_PASSWORD_USERLEVEL.level1) == false) return;
            }

            // Detached while writing, so the service does not echo these two assignments back into
            // the page. The value is rounded to the nearest hundredth: 30.009 becomes 3001.
            this.mProfile.PropertyChanged -= this.handler_profile;
            this.mProfile.Target = (int)Math.Round(this.Target * 100);
            this.mProfile.Alarm = (int)Math.Round(this.Alarm * 100);
            this.mProfile.PropertyChanged += this.handler_profile;

            this.mProfile.Apply();

            // A PName that is not yet listed is appended, so it can be selected without reloading
            // the list.
            if (!this.mList.Contains(this.mProfile.PName))
            {
                this.mList.Add(this.mProfile.PName);
            }

            LANROTEC.ControlLibrary.Window_Tip.Show("应用 & 保存成功", this.mProfile.PName, TimeSpan.FromSeconds(2));
        }

        /// <summary>
        /// Removes the selected name from the service and then from the local list. With no
        /// selection, nothing happens.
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
        /// Shift is stored in hundredths, like Target and Alarm. The dialog works in units: 250 is
        /// shown as 2.5 and written back rounded as (int)Math.Round(B*100).
        /// </summary>
        private void button_abhelper_Click(object sender, RoutedEventArgs e)
        {
            Window_ABHelper win = new Window_ABHelper();

            double A = this.mProfile.Comp;
            double B = this.mProfile.Shift/100.0;
          
            win.Init( A, B);

            win.Owner = LANROTEC.ControlLibrary.COMMON.GetWindow(this);
            // Only an explicit true result writes back; closing or cancelling the dialog leaves
            // Comp and Shift unchanged. Comp is passed in and taken back without scaling.
            if (win.ShowDialog() == true)
            {
                this.mProfile.Comp = win.A;
                this.mProfile.Shift = (int)Math.Round(win.B*100);
                
            }
        }

        /// <summary>
        /// Disposes the service on unload unless NeedKeepContext is set.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.NeedKeepContext) return;

            this.mProfile.Dispose();
        }


        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The event is raised only when there are subscribers.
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
        /// Kept so the same delegate instance can be detached and reattached around bulk updates.
        /// </summary>
        private PropertyChangedEventHandler handler_page_profile;
        private PropertyChangedEventHandler handler_profile;
    }
}
