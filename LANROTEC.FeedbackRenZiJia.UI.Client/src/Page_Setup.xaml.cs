/*
 * Provides the setup page for the heating parameters, the value converters its bindings use, a
 * settings singleton kept in an XML file, and a shared holder of service clients. Page_Loaded
 * creates three service clients, connects them through FObjSys to the server endpoint taken from
 * SysParam.Current, and makes each one the data context of a grid. Page_Unloaded disposes those
 * clients. The apply buttons ask for a level1 password, check the heating effect curve, and then
 * call Apply on the clients. SysParam loads its values on first access and is read by both the
 * page and TDGage, whose constructor connects its clients to the server and thick endpoints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Windows.Navigation;
using System.Windows.Markup;
using System.Windows.Data;
using System.Net;
using System.IO;
using System.ComponentModel;
using ThickTcpUiInWindow;
using FObjBase;
using Misc;
using LANROTEC.ControlLibrary;
using LANROTEC.FeedbackRenZiJia.Common;
using LANROTEC.FeedbackRenZiJia.Client;
using LANROTEC.FeedbackRenZiJia.IService;
using LANROTEC.FeedbackRenZiJia.UI.Client;

namespace LANROTEC.FeedbackRenZiJia.UI.Client
{
    public partial class Page_Setup : Page
    {
        /// <summary>
        /// Created anew on every Page_Loaded and disposed on Page_Unloaded, so the click handlers
        /// rely on Page_Loaded having already run.
        /// </summary>
        FeedbackHeatServiceClient mFeedback;
        HeatBufServiceClient mHeatBuf;
        HeatCellServiceClient mHeatCell;

        public Page_Setup()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            SysParam s = SysParam.Current;
            var ep = s.ServerEP;

            // The IDs of all three clients go into one connect call against the server endpoint,
            // so each client used by this page is listed in that array.
            mFeedback = new FeedbackHeatServiceClient();
            mHeatBuf = new HeatBufServiceClient();
            mHeatCell = new HeatCellServiceClient();
            FObjSys.Current.Connect_to_Another_OBJSys(ep, new uint[] { mFeedback.ID, mHeatBuf.ID, mHeatCell.ID });

            // Each grid gets its own client, so the bindings inside a grid resolve against that
            // grid's client and not against the page.
            grid_feedback.DataContext = mFeedback;
            grid_heatbuf.DataContext = mHeatBuf;
            grid_heatcell.DataContext = mHeatCell;
        }

        /// <summary>
        /// Disposes the clients made in Page_Loaded; if the page is loaded again, new clients are
        /// created and connected.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            mFeedback.Dispose();
            mHeatBuf.Dispose();
            mHeatCell.Dispose();
        }

        private void button_back_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }

        /// <summary>
        /// Accepts a curve only if it has an odd number of values, is symmetric about its middle
        /// value, and does not decrease from the first value up to the middle. It shows a warning
        /// tip and returns false at the first rule broken. A single value passes, because the loop
        /// then runs zero times.
        /// </summary>
        bool CheckValid_HeatEffectCurve()
        {
            List<int> v = mHeatBuf.HeatEffectCurve;
            // A null list and an empty list are both rejected here, before the parity test could
            // treat zero as an even count.
            if (v == null || v.Count() == 0)
            {
                Window_WarningTip.Show("参数异常", "加热效果为空", TimeSpan.FromSeconds(2));
                return false;
            }

            int cnt = v.Count();
            // Integer division drops the remainder, so this test is true only for even counts. For
            // four values, 4/2*2 == 4 and the list is rejected. For five values, 5/2*2 == 4 and
            // the list passes, which leaves room for one middle peak.
            if (cnt / 2 * 2 == cnt)
            {
                Window_WarningTip.Show("参数异常", "加热效果格式出错，应该如2,5,8,5,2", TimeSpan.FromSeconds(2));
                return false;
            }

            // Walks only the left half. For 2,5,8,5,2 the index i takes the values 0 and 1. It
            // compares v[0]=2 with v[4]=2 and v[1]=5 with v[3]=5, so the curve is symmetric.
            for (int i = 0; i < v.Count() / 2; i++)
            {
                int top = i;
                int bottom = v.Count() - 1 - top;
                if (v[top] != v[bottom])
                {
                    Window_WarningTip.Show("参数异常", "加热效果格式出错，应该如2,5,8,5,2", TimeSpan.FromSeconds(2));
                    return false;
                }

                // top is below cnt/2, so right is at most the middle index and stays in range.
                // Requiring v[top] <= v[right] keeps the left half non-decreasing up to the peak.
                // For example, 2,5,8,5,2 passes, while 5,2,8,2,5 is symmetric but fails on 5 > 2.
                int right = top + 1;
                if (v[top] > v[right])
                {
                    Window_WarningTip.Show("参数异常", "加热效果格式出错，应该如2,5,8,5,2", TimeSpan.FromSeconds(2));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The single validation gate used by both apply buttons; at present it consists of the
        /// curve check.
        /// </summary>
        bool CheckValid()
        {
            if (!CheckValid_HeatEffectCurve())
                return false;

            return true;
        }

        /// <summary>
        /// Applies the heat buffer and heat cell settings but does not call mFeedback.Apply. The
        /// password check runs first, so an authorization that fails or is cancelled shows no
        /// validation warnings.
        /// </summary>
        private void button_apply_oNo_Click(object sender, RoutedEventArgs e)
        {
            if (!Window_Password.Authorize(WINDOW_PASSWORD_USERLEVEL.level1))
                return;

            if (CheckValid())
            {
                mHeatBuf.Apply();
                mHeatCell.Apply();

                Window_Tip.Show("参数设置", "成功", TimeSpan.FromSeconds(2));
            }
        }


        /// <summary>
        /// Same as the handler above, with mFeedback.Apply added at the end. The success tip
        /// appears once the calls return; no return value is checked.
        /// </summary>
        private void button_apply_Click(object sender, RoutedEventArgs e)
        {
            if (!Window_Password.Authorize(WINDOW_PASSWORD_USERLEVEL.level1))
                return;

            if (CheckValid())
            {
                mHeatBuf.Apply();
                mHeatCell.Apply();
                mFeedback.Apply();

                Window_Tip.Show("参数设置", "成功", TimeSpan.FromSeconds(2));
            }
        }

        /// <summary>
        /// Calls Smooth on the heat cell client without any password prompt or validation.
        /// </summary>
        private void button_smooth_Click(object sender, RoutedEventArgs e)
        {
            mHeatCell.Smooth();
        }

    }

    /// <summary>
    /// Converts between a List&lt;int&gt; and comma-separated text in both directions, so the
    /// heating effect curve can be edited as a string such as 2,5,8,5,2.
    /// </summary>
    public class HeatEffectConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not a List<int>, including null, gives null instead of text.
            if (!(value is List<int>))
            {
                return null;
            }

            List<int> v = value as List<int>;
            string str = "";
            // Puts a comma before every element except the first. So [2,5,8] becomes "2,5,8" and
            // an empty list becomes an empty string.
            for (int i = 0; i < v.Count(); i++)
            {
                if (i == 0)
                    str += v[i].ToString();
                else
                    str += "," + v[i].ToString();
            }
            return str;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null, non-string and empty input all give null, not an empty list.
            if (!(value is string) || string.IsNullOrEmpty(value as string))
            {
                return null;
            }

            string[] v = (value as string).Split(new char[] { ',' });
            List<int> l = new List<int>();
            for (int i = 0; i < v.Length; i++)
            {
                int o;
                // Tokens that fail Int32.TryParse are dropped without any error. Both "2,x,8" and
                // "2,,8" give [2,8], so the curve check later sees the shortened list.
                if (Int32.TryParse(v[i], out o))
                {
                    l.Add(o);
                }
            }

            return l;
        }

    }

    /// <summary>
    /// Works one way only. The int cast drops the fractional part of TotalSeconds, so 90.9 seconds
    /// is shown as 90.
    /// </summary>
    public class TimeSpan2SecondConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var v = (TimeSpan)value;
            return (int)v.TotalSeconds;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

    }

    /// <summary>
    /// Maps a STABILITY value to its status text. Values not listed in the switch show "???", and
    /// ConvertBack returns null, so the binding only displays.
    /// </summary>
    public class StableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            STABILITY stable = (STABILITY)value;
            switch (stable)
            {
                case STABILITY.UNSTABLE_NOCORREALTION: return "等待:相关性不够";
                case STABILITY.UNSTABLE_AVGWAVE: return "等待:厚度均值波动大";
                case STABILITY.UNSTABLE_RESPEED: return "等待:旋转速度波动大 ";
                case STABILITY.UNSTABLE_STD: return "等待:2σ太大 ";
                case STABILITY.UNSTABLE_POS: return "等待:位置不能确定";
                case STABILITY.UNSTABLE_WAITPROF: return "等待:加热点还没到达测厚仪";
                case STABILITY.UNSTABLE: return "等待";

                case STABILITY.STABLE_GOODCORREALTION: return "稳定:相关性高";
                case STABILITY.STABLE_HEATCORREALTION: return "稳定:加热相关性高";
            }
            return "???";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Maps an EAutoONoResult value to its status text. Values without a case fall through to
    /// "???", and the converter works one way only.
    /// </summary>
    public class AutoONoResultConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            switch ((EAutoONoResult)value)
            {
                case EAutoONoResult.Succ: return "完成:对位成功";
                case EAutoONoResult.Idle: return "等待";
                case EAutoONoResult.Error: return "完成:异常, 数据异常或打断";
                case EAutoONoResult.ErrConfidence1: return "完成:异常, 极差值不够大，可信度不够";
                case EAutoONoResult.ErrConfidence2: return "完成:异常, 相关性不够大，可信度不够";
            }

            return "???";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// The ConverterParameter names the direction that makes the element visible. It is upper-cased
    /// first, so "forw" and "FORW" both match FORW. Any mismatch gives Collapsed; for example,
    /// parameter "BackW" while the direction is FORW hides the element.
    /// </summary>
    public class Direction2VisableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var dir = (DIRECTION)value;
            var str = (string)parameter;
            str = str.ToUpper();

            if (str.CompareTo("FORW") == 0 && dir == DIRECTION.FORW)
            {
                return Visibility.Visible;
            }
            else if (str.CompareTo("BACKW") == 0 && dir == DIRECTION.BACKW)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }



    }

    /// <summary>
    /// A lazily created shared instance reached through Current. Each setter returns early when the
    /// value is unchanged, so PropertyChanged fires only on a real change.
    /// </summary>
    public class SysParam : ISaveToXml, INotifyPropertyChanged
    {
        static SysParam current;

        public static SysParam Current
        {
            get
            {
                if (current == null)
                {
                    current = new SysParam();
                }
                return current;
            }
        }

        System.Net.IPEndPoint mServerEP;
        public System.Net.IPEndPoint ServerEP
        {
            get
            {
                return mServerEP;
            }
            set
            {
                // IPEndPoint equality compares address and port, so assigning an equal endpoint
                // raises no notification.
                if (object.Equals(mServerEP, value)) return;
                mServerEP = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ServerEP"));
            }
        }

        System.Net.IPEndPoint mThickEP;
        public System.Net.IPEndPoint ThickEP
        {
            get
            {
                return mThickEP;
            }
            set
            {
                if (object.Equals(mThickEP, value)) return;
                mThickEP = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ThickEP"));
            }
        }

        /// <summary>
        /// Default value that stays in place until Load sets a stored one.
        /// </summary>
        double mPositionX = 5;
        public double PositionX
        {
            get
            {
                return mPositionX;
            }
            set
            {
                if (mPositionX == value) return;
                mPositionX = value;
                OnPropertyChanged(new PropertyChangedEventArgs("PositionX"));
            }
        }

        double mPositionWidth = 95;
        public double PositionWidth
        {
            get
            {
                return mPositionWidth;
            }
            set
            {
                if (mPositionWidth == value) return;
                mPositionWidth = value;
                OnPropertyChanged(new PropertyChangedEventArgs("PositionWidth"));
            }
        }

        double mInnerPlotPositionX = 5;
        public double InnerPlotPositionX
        {
            get
            {
                return mInnerPlotPositionX;
            }
            set
            {
                if (mInnerPlotPositionX == value) return;
                mInnerPlotPositionX = value;
                OnPropertyChanged(new PropertyChangedEventArgs("InnerPlotPositionX"));
            }
        }

        double mInnerPlotPositionY = 5;
        public double InnerPlotPositionY
        {
            get
            {
                return mInnerPlotPositionY;
            }
            set
            {
                if (mInnerPlotPositionY == value) return;
                mInnerPlotPositionY = value;
                OnPropertyChanged(new PropertyChangedEventArgs("InnerPlotPositionY"));
            }
        }    

        double mInnerPlotPositionWidth = 92;
        public double InnerPlotPositionWidth
        {
            get
            {
                return mInnerPlotPositionWidth;
            }
            set
            {
                if (mInnerPlotPositionWidth == value) return;
                mInnerPlotPositionWidth = value;
                OnPropertyChanged(new PropertyChangedEventArgs("InnerPlotPositionWidth"));
            }
        }

        double mInnerPlotPositionHeight = 80;
        public double InnerPlotPositionHeight
        {
            get
            {
                return mInnerPlotPositionHeight;
            }
            set
            {
                if (mInnerPlotPositionHeight == value) return;
                mInnerPlotPositionHeight = value;
                OnPropertyChanged(new PropertyChangedEventArgs("InnerPlotPositionHeight"));
            }
        }

        bool mIsHideStable;
        public bool IsHideStable
        {
            get
            {
                return mIsHideStable;
            }
            set
            {
                if (mIsHideStable == value) return;
                mIsHideStable = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsHideStable"));
            }
        }

        /// <summary>
        /// File name passed to SaveToXmlHepler by Load and Save. It is not one of the saved
        /// properties.
        /// </summary>
        public string Path = "feedbackrenzijiaparam.xml";

        /// <summary>
        /// Sets local endpoint defaults first, then lets Load replace them. When Load returns
        /// false, Save writes out the defaults currently held.
        /// </summary>
        public SysParam()
        {
            ServerEP = Misc.StringConverter.ToIPEndPoint("127.0.0.1:20007");
            ThickEP = Misc.StringConverter.ToIPEndPoint("127.0.0.1:20006");

            if (!Load())
                Save();
        }

        public bool Load()
        {
            return Misc.SaveToXmlHepler.Load(Path, this);
        }
        public void Save()
        {
            Misc.SaveToXmlHepler.Save(Path, this);
        }

        /// <summary>
        /// Names the nine properties handed over for XML storage.
        /// </summary>
        public string[] GetSavePropertyNames()
        {
            return new string[]{
                "ServerEP",
                "ThickEP",
                "PositionX",
                "PositionWidth",
                "InnerPlotPositionX",
                "InnerPlotPositionY",
                "InnerPlotPositionWidth",
                "InnerPlotPositionHeight",
                "IsHideStable",
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            if (PropertyChanged != null) PropertyChanged(this, eventArgs);
        }
    }

    /// <summary>
    /// A lazily created shared holder of service clients. All of its connections are made once, in
    /// the constructor.
    /// </summary>
    public class TDGage
    {
        static TDGage current;

        public static TDGage Current
        {
            get
            {
                if (current == null)
                {
                    current = new TDGage();
                }
                return current;
            }
        }

        public FeedbackHeatServiceClient mFeedback;
        public HeatBufServiceClient mHeatBuf;
        public HeatCellServiceClient mHeatCell;
        public SnapShotBufServiceClient mSnapShotBuf;

        public LANROTEC.Thick.Blowing.Client.BlowingServiceClient mBlowing;
        public LANROTEC.Thick.Blowing.Client.BlowingDetectServiceClient mBDetect;

        public LANROTEC.OBJComponents.Client.WarningServiceClient mWarningService;
        public LANROTEC.OBJComponents.Client.BufferWindow<LANROTEC.OBJComponents.Common.LanrotecData_WarningHistory> mWarningReasonWindow;

        public TDGage()
        {
            mFeedback = new FeedbackHeatServiceClient();
            mHeatBuf = new HeatBufServiceClient();
            mHeatCell = new HeatCellServiceClient();
            mSnapShotBuf = new SnapShotBufServiceClient();

            // The first use of SysParam.Current here loads the settings file, if it has not been
            // loaded already.
            FObjSys.Current.Connect_to_Another_OBJSys(SysParam.Current.ServerEP,
                new uint[] { 
                    mFeedback.ID, 
                    mHeatBuf.ID, 
                    mHeatCell.ID,
                    mSnapShotBuf.ID,
                });

            // The warning client is connected in a separate call, using the ID list returned by
            // its own GetIDs.
            mWarningService = new LANROTEC.OBJComponents.Client.WarningServiceClient(LANROTEC.FeedbackRenZiJia.OBJ_INTERFACE.OBJ_INTERFACE_ID.WARNING_OBJ_ID);
            FObjSys.Current.Connect_to_Another_OBJSys(SysParam.Current.ServerEP,
                mWarningService.GetIDs());

            mBlowing = new LANROTEC.Thick.Blowing.Client.BlowingServiceClient();
            mBDetect = new LANROTEC.Thick.Blowing.Client.BlowingDetectServiceClient();
            // The blowing clients connect to ThickEP, not to ServerEP.
            FObjSys.Current.Connect_to_Another_OBJSys(SysParam.Current.ThickEP, 
                new uint[] { 
                    mBlowing.ID,
                     mBDetect.ID,
                });



            // Created last because it reads mWarningService.ReasonList; 100 is passed as the
            // second argument.
            mWarningReasonWindow = new LANROTEC.OBJComponents.Client.BufferWindow<LANROTEC.OBJComponents.Common.LanrotecData_WarningHistory>(mWarningService.ReasonList, 100);
        }
    }

}
