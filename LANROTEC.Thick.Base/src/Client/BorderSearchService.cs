/*
 * Mirrors a remote border-search object on the client. Parameters are edited locally and sent with
 * Apply. Parameters, border results and the raw data array come back from the server and are
 * copied into properties that raise PropertyChanged. ConnectNotify stores the connection, asks for
 * the three value groups and subscribes to pushes. Each later push reaches PushGetValue through
 * PushInfo and is routed by its member id. The result properties have protected setters, so only
 * incoming packets change Width, Mid and Datas.
 */
using FObjBase;
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.Client
{
    public class BorderSearchService : FObj,IBorderSearchService
    {
        #region Members
        /// <summary>
        /// Connection from the latest ConnectNotify; Apply and Dispose hand it to CurrObjSys as it
        /// stands.
        /// </summary>
        private IFConn mConn;
        /// <summary>
        /// Id of the server-side object, fixed in the constructor; every request from this class
        /// addresses it.
        /// </summary>
        private uint mServerID;
        private bool enable;
        /// <summary>
        /// Valid, Border_Backw and Border_Forw are created once and never replaced. Incoming
        /// packets overwrite their Begin and End in place, so anyone holding these references sees
        /// the new values. This class raises no PropertyChanged for those changes.
        /// </summary>
        private Misc.Range valid = new Misc.Range();
        private Misc.Range border_backw = new Misc.Range();
        private Misc.Range border_forw = new Misc.Range();

        private int width;
        private int mid;

        private bool tempADBySet = false;
        private int tempad;
        private int temprange;
        private int n;
        private int sensorwidth;
        private int n2;
        private int n3;
        private bool isbreakdetect = true;
        /// <summary>
        /// Last raw data array received under GET_DATAS; null until the first one arrives.
        /// </summary>
        private int[] datas = null;
        #endregion
        #region Constructors
        public BorderSearchService()
        {
            mServerID = OBJ_INTERFACE.BORDERSEARCH_OBJ_INTERFACE.ID;
        }
        #endregion
        #region Parameters
        #region Condition
        /// <summary>
        /// 使能边界查找
        /// </summary>
        public bool Enable
        {
            // Like most setters here, this one raises PropertyChanged only when the value really
            // changes, so re-applying an unchanged packet stays silent.
            set { if (enable != value) { enable = value; NotifyPropertyChanged("Enable"); } }
            get { return enable; }
        }
        public bool IsBreakDetect
        {
            set { if (isbreakdetect != value) { isbreakdetect = value; NotifyPropertyChanged("IsBreakDetect"); } }
            get { return isbreakdetect; }
        }
        /// <summary>
        /// 温度AD值是手动设定还是自动取，默认为false，通常用于做测试对比
        /// </summary>
        public bool TempADBySet
        {
            set
            {
                if (tempADBySet != value)
                {
                    tempADBySet = value;
                    NotifyPropertyChanged("TempADBySet");
                }
            }
            get { return tempADBySet; }
        }
        /// <summary>
        /// 判断板子的温度界限
        /// </summary>
        public int TempAD
        {
            set { if (tempad != value) { tempad = value; NotifyPropertyChanged("TempAD"); } }
            get { return tempad; }
        }
        /// <summary>
        /// 界的范围
        /// </summary>
        public int TempRange
        {
            set { if (temprange != value) { temprange = value; NotifyPropertyChanged("TempRange"); } }
            get { return temprange; }
        }
        /// <summary>
        /// 带宽滤波参数：这意味着在极差法检测时，
        ///超过设定宽度70mm，小于定设宽度4mm
        ///的宽度是非法的，必须过滤掉
        /// </summary>
        public int N
        {
            set { if (n != value) { n = value; NotifyPropertyChanged("N"); } }
            get { return n; }
        }
        public int SensorWidth
        {
            set { if (sensorwidth != value) { sensorwidth = value; NotifyPropertyChanged("SensorWidth"); } }
            get { return sensorwidth; }
        }
        public int N2
        {
            set { if (n2 != value) { n2 = value; NotifyPropertyChanged("N2"); } }
            get { return n2; }
        }
        public int N3
        {
            set { if (n3 != value) { n3 = value; NotifyPropertyChanged("N3"); } }
            get { return n3; }
        }
        public Misc.Range Valid { get { return valid; } }
        #endregion
        #region Result
        /// <summary>
        /// 后板界限
        /// </summary>
        public Misc.Range Border_Backw { get { return border_backw; } }
        /// <summary>
        /// 前板界限
        /// </summary>
        public Misc.Range Border_Forw { get { return border_forw; } }
        /// <summary>
        /// 根据界线计算出来的宽度
        /// </summary>
        public int Width
        {
            protected set { if (width != value) { width = value; NotifyPropertyChanged("Width"); } }
            get { return width; }
        }
        /// <summary>
        /// 根据界线计算出来的中点位置
        /// </summary>
        public int Mid
        {
            protected set { if (mid != value) { mid = value; NotifyPropertyChanged("Mid"); } }
            get { return mid; }
        }
        public int[] Datas
        {
            // This setter does not compare, so each parsed GET_DATAS packet notifies, even when
            // the contents are equal.
            protected set { datas = value; NotifyPropertyChanged("Datas"); }
            get { return datas; }
        }
        #endregion
        #endregion
        #region interface IBorderSearchService
        #region INotifyPropertyChanged implementation'
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when someone is subscribed; the names passed in by this
        /// class match its property names.
        /// </summary>
        protected void NotifyPropertyChanged(String propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this,
                    new PropertyChangedEventArgs(propertyname));
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Packs every editable parameter and writes it to the server as SET_PARAMS. Local results
        /// are not touched here. New borders, Width and Mid appear only after the server pushes a
        /// GET_RESULT packet.
        /// </summary>
        public void Apply()
        {
            OBJ_INTERFACE.BORDERSEARCH_OBJ_INTERFACE.Pack_Params p
                        = new OBJ_INTERFACE.BORDERSEARCH_OBJ_INTERFACE.Pack_Params();
            p.enable = Enable;
            p.tempADBySet = this.TempADBySet;
            p.tempad = this.TempAD;
            p.temprange = this.TempRange;
            p.n = this.N;
            p.n2 = this.N2;
            p.n3 = this.N3;
            // Valid is passed as the very instance this object holds, not as a fresh Range.
            p.valid = this.Valid;
            p.sensorwidth = this.SensorWidth;
            p.isBreakDetect = this.IsBreakDetect;
            CurrObjSys.SetValueEx(mConn, mServerID, ID, OBJ_INTERFACE.BORDERSEARCH_OBJ_INTERFACE.SET_PARAMS, p.ToBytes());
        }
        #endregion
        #region Override functions
        public override void Dispose()
        {
            // Unregisters this object from CurrObjSys on the stored connection.
            CurrObjSys.ObjRemove(this, mConn);
        }
        public override void ConnectNotify(IFConn from)
        {
            // The connection is stored even when it reports not connected, so later Apply calls
            // use it. The three requests and the subscription go out only when it is connected.
            mConn = from;
            if (from.IsConnected)
            {
                CurrObjSys.GetValueEx(mConn, mServerID, ID, OBJ_INTERFACE.BORDERSEARCH_OBJ_INTERFACE.GET_PARAMS);//1号信息，参数
                CurrObjSys.GetValueEx(mConn, mServerID, ID, OBJ_INTERFACE.BORDERSEARCH_OBJ_INTERFACE.GET_RESULT);//2号信息，边界结果
                CurrObjSys.GetValueEx(mConn, mServerID, ID, OBJ_INTERFACE.BORDERSEARCH_OBJ_INTERFACE.GET_DATAS);//3号信息，数据
                // Subscribes to pushes from the server object; the mask argument is uint.MaxValue,
                // which has every bit set.
                CurrObjSys.SenseConfigEx(mConn, mServerID, ID, uint.MaxValue, SENSE_CONFIG.DEFAULT);
            }
        }

        public override void PushGetValue(IFConn from, uint srcid, ushort memid, Byte[] infodata)
        {
            // Routes by member id and ignores unknown ids. A packet that fails TryParse leaves
            // every property at its previous value.
            switch (memid)
            {
                case OBJ_INTERFACE.BORDERSEARCH_OBJ_INTERFACE.GET_PARAMS:
                    OBJ_INTERFACE.BORDERSEARCH_OBJ_INTERFACE.Pack_Params p
                        = new OBJ_INTERFACE.BORDERSEARCH_OBJ_INTERFACE.Pack_Params();
                    if (p.TryParse(infodata))
                    {
                        this.Enable = p.enable;
                        // Valid is updated in place rather than replaced, keeping the instance
                        // that Apply sends.
                        this.Valid.Begin = p.valid.Begin;
                        this.Valid.End = p.valid.End;
                        this.TempADBySet = p.tempADBySet;
                        this.TempAD = p.tempad;
                        this.TempRange = p.temprange;
                        this.N = p.n;
                        this.SensorWidth = p.sensorwidth;
                        this.N2 = p.n2;
                        this.N3 = p.n3;
                        this.IsBreakDetect = p.isBreakDetect;
                    }
                    break;
                case OBJ_INTERFACE.BORDERSEARCH_OBJ_INTERFACE.GET_RESULT:
                    OBJ_INTERFACE.BORDERSEARCH_OBJ_INTERFACE.Pack_Result p1
                        = new OBJ_INTERFACE.BORDERSEARCH_OBJ_INTERFACE.Pack_Result();
                    if (p1.TryParse(infodata))
                    {
                        // Border ranges are copied field by field into the existing Range objects;
                        // Width and Mid notify only if they changed.
                        this.Border_Forw.Begin = p1.borderForw.Begin;
                        this.Border_Forw.End = p1.borderForw.End;
                        this.Border_Backw.Begin = p1.borderBackw.Begin;
                        this.Border_Backw.End = p1.borderBackw.End;
                        this.Width = p1.width;
                        this.Mid = p1.mid;
                    }

                    break;
                case OBJ_INTERFACE.BORDERSEARCH_OBJ_INTERFACE.GET_DATAS:
                    OBJ_INTERFACE.BORDERSEARCH_OBJ_INTERFACE.Pack_Data p2
                        = new OBJ_INTERFACE.BORDERSEARCH_OBJ_INTERFACE.Pack_Data();
                    if (p2.TryParse(infodata))
                    {
                        // Stores the pack's own array reference; assigning an array does not copy
                        // it.
                        this.Datas = p2.data;
                    }
                    break;
            }
        }

        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            // Pushed info uses the same ids and layouts as replies to GetValueEx, so both paths
            // share one parser.
            PushGetValue(from, srcid, infoid, infodata);
        }
        #endregion

        #endregion
    }
}
