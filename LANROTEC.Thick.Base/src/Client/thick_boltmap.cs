/*
 * Builds bolt maps, which are lists of position ranges numbered upward from a first bolt number,
 * and mirrors a remote bolt-map object on the client. BoltCreateInfo's CreateAutoMap overloads
 * clear an IBoltMapService's Bolts and refill them by equal width, by equal spacing or by
 * interpolating custom anchor bolts. The last two produce centre positions that CreateAutoMap_full
 * turns into ranges; the first range starts at 0 and the last ends at length-1. BoltMapService
 * holds the list and FirstBoltNo and sends them with Apply. ApplyBorder sends the border settings.
 * After ConnectNotify, parameters, border settings and computed bolt info arrive through
 * PushGetValue.
 */
using FObjBase;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using LANROTEC.Thick.Base;
using LANROTEC.Thick.Base.IService;
using System.Data;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.Client
{
    /// <summary>
    /// Holds bolt-layout settings and the CreateAutoMap helpers. The helpers read only their
    /// arguments, not these properties. They write straight into the IBoltMapService passed in and
    /// send nothing, so Apply on that service is a separate step.
    /// </summary>
    public class BoltCreateInfo
    {
        #region Memembers
        private int poslength;
        private int boltwidth;
        private int boltno1st;
        private int boltinterval;
        private int boltscnt;
        private ObservableCollection<CustomBolt> custom =
            new ObservableCollection<CustomBolt>();
        /// <summary>
        /// Result of CreateAutoMap; 正常 shares the value of OK, so the two compare equal.
        /// </summary>
        public enum CreateAutoMapReturn
        {
            OK,
            正常 = OK,
            Error_Length,
            Error_Width,
            Error_Interval,
            Error_Customs,
        }
        #endregion
        #region Constructors
        public BoltCreateInfo()
        {
        }
        #endregion
        #region Parameters
        public int PosLength
        {
            set { if (poslength != value) { poslength = value; NotifyPropertyChanged("PosLength"); } }
            get { return poslength; }
        }
        public int BoltWidth
        {
            set { if (boltwidth != value) { boltwidth = value; NotifyPropertyChanged("BoltWidth"); } }
            get { return boltwidth; }
        }
        public int BoltNo1st
        {
            set { if (boltno1st != value) { boltno1st = value; NotifyPropertyChanged("BoltNo1st"); } }
            get { return boltno1st; }
        }
        public int BoltInterval
        {
            set { if (boltinterval != value) { boltinterval = value; NotifyPropertyChanged("BoltInterval"); } }
            get { return boltinterval; }
        }
        public int BoltsCnt
        {
            set { if (boltscnt != value) { boltscnt = value; NotifyPropertyChanged("BoltsCnt"); } }
            get { return boltscnt; }
        }

        public ObservableCollection<CustomBolt> Custom
        {
            get { return custom; }
        }
        #endregion
        #region 'INotifyPropertyChanged implementation'
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        #region Methods
        /// <summary>
        /// 新建等宽Bolts
        /// </summary>
        /// <param name="map">boltmap服务</param>
        /// <param name="length">物理长度</param>
        /// <param name="width">螺栓宽</param>
        /// <param name="firstBoltNo">起始栓号</param>
        /// <returns></returns>
        public CreateAutoMapReturn CreateAutoMap(IBoltMapService boltmap,
            int length, int width, int firstBoltNo)
        {
            // The checks run before the width < 10 substitution, so zero or negative width is an
            // error, while 1 to 9 is quietly replaced by 100.
            if (length <= 0)
                return CreateAutoMapReturn.Error_Length;
            if (width <= 0)
                return CreateAutoMapReturn.Error_Width;
            if (width < 10) width = 100;
            // Only whole bolts count: length 1000 and width 300 give 3. If length is less than
            // width, the count is 0, Bolts ends up empty and OK is still returned.
            int boltcnt = (int)Math.Floor((double)length / (double)width);//计算螺栓数
            boltmap.Bolts.Clear();
            int pre = -1;
            // Each range starts one past the previous end and spans width+1 positions. The first
            // range is pinned to 0 and the last is stretched to length-1. Length 1000 and width
            // 300 give [0,300], [301,601], [602,999].
            for (int i = 0; i < boltcnt; i++)
            {
                int begin = pre + 1;
                int end = begin + width;
                if (begin < 0)
                    begin = 0;
                if (end >= length)
                    end = length - 1;
                if (i == 0)
                    begin = 0;
                if (i == boltcnt - 1)
                    end = length - 1;
                pre = end;
                boltmap.Bolts.Add(new Misc.Range() { Begin = begin, End = end });
            }
            boltmap.FirstBoltNo = firstBoltNo;
            return CreateAutoMapReturn.OK;
        }
        /// <summary>
        /// 新建等间距Bolts
        /// </summary>
        /// <param name="boltmap">boltmap服务</param>
        /// <param name="length">物理长度</param>
        /// <param name="width">螺栓宽</param>
        /// <param name="firstBoltNo">起始栓号</param>
        /// <param name="interval">栓间距</param>
        /// <returns></returns>
        public CreateAutoMapReturn CreateAutoMap(IBoltMapService boltmap
            , int length, int width, int firstBoltNo, int interval)
        {
            if (length <= 0)
                return CreateAutoMapReturn.Error_Length;
            if (width <= 0)
                return CreateAutoMapReturn.Error_Width;
            if (interval <= 0)
                return CreateAutoMapReturn.Error_Interval;
            // Bolt count includes both ends: length 1000 with interval 100 gives at most 11 centres;
            // a centre whose range would begin at or past the length is skipped, except the first.
            int boltcnt = (int)Math.Floor((double)length / (double)interval) + 1;//计算螺栓数
            if (width < 10) width = 100;
            List<int> centers = new List<int>();
            // Starting at minus half an interval puts the first centre at interval - interval/2.
            // For interval 100 the centres sit at 50, 150, 250 and so on.
            int pre = -(interval / 2);
            for (int i = 0; i < boltcnt; i++)
            {
                int center = pre + interval;
                // Stops at the first later centre whose range would begin at or past length. With
                // length 1000, interval 100 and width 100, centre 1050 stops the loop, leaving 10
                // centres from 50 to 950.
                if (i > 0 && center - width / 2 >= length)
                    break;
                centers.Add(center);
                pre = center;
            }
            return CreateAutoMap_full(boltmap, firstBoltNo, length, width, centers);
        }
        /// <summary>
        /// Turns centre positions into ranges of width+1 positions starting width/2 before each
        /// centre, clamped to [0, length-1]. Neighbours exactly width apart share a boundary
        /// position: centres 50 and 150 with width 100 give [0,100] and [100,200]. An empty centre
        /// list leaves Bolts empty and still returns OK.
        /// </summary>
        private CreateAutoMapReturn CreateAutoMap_full(IBoltMapService boltmap,
            int firstBoltNo, int length, int width, IEnumerable<int> center)
        {
            boltmap.Bolts.Clear();
            //build ranges
            for (int i = 0; i < center.Count(); i++)
            {
                int begin = center.ElementAt(i) - width / 2;
                int end = begin + width;
                if (begin < 0)
                    begin = 0;
                if (end >= length)
                    end = length - 1;
                // The first range always begins at 0 and the last always ends at length-1,
                // whatever the centres. With a single centre both rules hit the same range, giving
                // [0, length-1].
                if (i == 0)
                    begin = 0;
                if (i == center.Count() - 1)
                    end = length - 1;
                boltmap.Bolts.Add(new Misc.Range() { Begin = begin, End = end });
            }
            boltmap.FirstBoltNo = firstBoltNo;

            return CreateAutoMapReturn.OK;
        }
        /// <summary>
        /// Takes anchor bolts given as number and centre position; with anchors ascending in both,
        /// the gaps between them are filled by linear interpolation. Bolts are then added before
        /// the first and after the last anchor at the edge spacing until they near the ends of
        /// length. The resulting centres go through CreateAutoMap_full.
        /// </summary>
        public CreateAutoMapReturn CreateAutoMap(IBoltMapService boltmap,
            int length, int width, IEnumerable<CustomBolt> cusbolts)
        {
            List<CustomBolt> bolts = new List<CustomBolt>();
            // An empty anchor list is rejected before length is checked; here length 0 passes,
            // unlike in the other overloads.
            if (cusbolts.Count() < 1)
            {
                return CreateAutoMapReturn.Error_Customs;
            }
            if (length < 0)
                return CreateAutoMapReturn.Error_Length;
            //interpolation
            for (int i = 0; i < cusbolts.Count() - 1; i++)
            {
                CustomBolt b1 = cusbolts.ElementAt(i);
                CustomBolt b2 = cusbolts.ElementAt(i + 1);
                // Fills one gap: anchors No 10 at 100 and No 14 at 500 give 4 steps of 100, adding
                // 10@100, 11@200, 12@300 and 13@400. Positions multiply before the integer
                // division, so uneven gaps round down per bolt. Width is raised to at least the
                // whole part of the widest step seen.
                int no_interpolatecnt = b2.No - b1.No;
                int pos_interpolatecnt = b2.Position - b1.Position;
                double f_interpolate = 1.0d * pos_interpolatecnt / no_interpolatecnt;
                if (width < f_interpolate) width = (int)f_interpolate;
                for (int j = 0; j < no_interpolatecnt; j++)
                {
                    int no_new = j + b1.No;
                    int pos_new = pos_interpolatecnt * j / no_interpolatecnt + b1.Position;
                    bolts.Add(new CustomBolt() { No = no_new, Position = pos_new });
                }
            }
            // The loop stops before each next anchor, so the final anchor is added here; with a
            // single anchor this is the only bolt added before padding.
            CustomBolt last = cusbolts.Last();
            bolts.Add(new CustomBolt() { No = last.No, Position = last.Position });
            //front patch
            if (width < 10) width = 100;
            int interval_begin;
            // Front padding steps backwards at the spacing of the first two bolts, or at width
            // when there is only one, while centres stay above width/2. With the first bolt at
            // 300, spacing 100 and width 100, it inserts 200 and 100 and stops at 0. A zero or
            // negative spacing adds nothing.
            if (bolts.Count == 1)
            {
                interval_begin = width;
            }
            else
            {
                CustomBolt bolt0 = bolts.First();
                CustomBolt bolt1 = bolts.ElementAt(1);
                interval_begin = bolt1.Position - bolt0.Position;
            }
            int no = bolts.First().No - 1;
            int position = bolts.First().Position - interval_begin;
            while (interval_begin > 0 && position > width / 2)
            {
                bolts.Insert(0, new CustomBolt() { No = no, Position = position });
                no--;
                position -= interval_begin;
            }
            //Last patch
            int interval_end;
            // Measured after front padding. A single anchor that gained front bolts now uses their
            // spacing, which equals width.
            if (bolts.Count == 1)
            {
                interval_end = width;
            }
            else
            {
                CustomBolt bolt0 = bolts.ElementAt(bolts.Count - 2);
                CustomBolt bolt1 = bolts.Last();
                interval_end = bolt1.Position - bolt0.Position;
            }
            no = bolts.Last().No + 1;
            position = bolts.Last().Position + interval_end;
            // Adds centres while they stay below length - width/2. With length 1000, width 100,
            // the last bolt at 500 and spacing 100, it adds 600, 700, 800 and 900.
            while (interval_end > 0 && position < length - width / 2)
            {
                bolts.Add(new CustomBolt() { No = no, Position = position });
                no++;
                position += interval_end;
            }

            // The lowest number, possibly created by front padding, becomes FirstBoltNo, so Bolts
            // index i maps to bolt number FirstBoltNo + i.
            int firstBoltNo = bolts.First().No;
            IEnumerable<int> center
                = bolts.Select(new Func<CustomBolt, int>(bolt => bolt.Position));
            return CreateAutoMap_full(boltmap, firstBoltNo, length, width, center);
        }
        #endregion
    }

    /// <summary>
    /// Anchor for the custom CreateAutoMap overload: a bolt number with its centre position.
    /// </summary>
    public class CustomBolt
    {
        private int no;
        private int position;
        public CustomBolt()
        { }

        /// <summary>
        /// Registers the type with Misc.SaveToXmlHepler once, before the first instance is created
        /// or a static member is used.
        /// </summary>
        static CustomBolt()
        {
            Misc.SaveToXmlHepler.Regist(typeof(CustomBolt));
        }

        #region 'INotifyPropertyChanged implementation'
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        #region Parameters
        public int No
        {
            set { if (no != value) { no = value; NotifyPropertyChanged("No"); } }
            get { return no; }
        }
        public int Position
        {
            set { if (position != value) { position = value; NotifyPropertyChanged("Position"); } }
            get { return position; }
        }
        #endregion
    }
    /// <summary>
    /// Client mirror of the remote bolt-map object; Bolts and FirstBoltNo form the editable map.
    /// LastBoltNo, BoltWidth, PosBegin and PosEnd change only through server pushes. BoltInterval
    /// can be set publicly but is also overwritten by each GET_BOLTSINFO packet.
    /// </summary>
    public class BoltMapService : FObj, IBoltMapService
    {
        #region Members
        private IFConn mConn;
        private uint mServerID; 
        private int firstboltno;
        private int lastboltno;
        private int boltinterval;
        private int boltwidth;
        private int posbegin;
        private int posend;
        /// <summary>
        /// Created once; each parsed GET_PARAMS packet clears and refills it. Observers therefore
        /// see a Reset followed by one Add per range.
        /// </summary>
        private ObservableCollection<Misc.Range> bolts
            = new ObservableCollection<Misc.Range>();
        private BORDER_TYPE bordertype;
        private int borderboltno_b;
        private int borderboltno_e;
        private int borderboltno_mid;
        private int smooth;
        #endregion
        #region Constructor
        public BoltMapService()
        {
            mServerID = OBJ_INTERFACE.BOLTMAP_OBJ_INTERFACE.ID;
        }
        #endregion
        #region Parameters
        #region 条件数据
        /// <summary>
        /// 起始栓号
        /// </summary>
        public int FirstBoltNo
        {
            get { return firstboltno; }
            set { if (firstboltno != value) { firstboltno = value; NotifyPropertyChanged("FirstBoltNo"); } }
        }
        public ObservableCollection<Misc.Range> Bolts
        {
            get { return bolts; }
        }
        #endregion
        #region 结果数据
        public int LastBoltNo
        {
            get { return lastboltno; }
            protected set { if (lastboltno != value) { lastboltno = value; NotifyPropertyChanged("LastBoltNo"); } }
        }
        public int BoltInterval
        {
            get { return boltinterval; }
            set { if (boltinterval != value) { boltinterval = value; NotifyPropertyChanged("BoltInterval"); } }
        }
        public int BoltWidth
        {
            get { return boltwidth; }
            protected set { if (boltwidth != value) { boltwidth = value; NotifyPropertyChanged("BoltWidth"); } }
        }
        public int PosBegin
        {
            get { return posbegin; }
            protected set { if (posbegin != value) { posbegin = value; NotifyPropertyChanged("PosBegin"); } }
        }
        public int PosEnd
        {
            get { return posend; }
            protected set { if (posend != value) { posend = value; NotifyPropertyChanged("PosEnd"); } }
        }
        #endregion
        #endregion
        #region interface IBoltMapService

        /// <summary>
        /// 已经改变的事件
        /// </summary>
        public event ActiveEventHandler ActiveEvent;
        #region Position/Account
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// 状态改变的事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        #region Border
        public BORDER_TYPE BorderType
        {
            get { return bordertype; }
            set { if (bordertype != value) { bordertype = value; NotifyPropertyChanged("BorderType"); } }
        }
        /// <summary>
        /// 边界算法参数下限
        /// 请参照当前栓号
        /// </summary>
        public int BorderBoltNo_B
        {
            get { return borderboltno_b; }
            set { if(borderboltno_b!=value) { borderboltno_b = value; NotifyPropertyChanged("BorderBoltNo_B"); } }
        }
        /// <summary>
        /// 边界算法参数上限
        /// 请参照当前栓号
        /// </summary>
        public int BorderBoltNo_E
        {
            get { return borderboltno_e; }
            set { if (borderboltno_e != value) { borderboltno_e = value; NotifyPropertyChanged("BorderBoltNo_E"); } }
        }
        /// <summary>
        /// 当前参照栓号
        /// </summary>
        public int BorderBoltNo_M
        {
            get { return borderboltno_mid; }
            set { if (borderboltno_mid != value) { borderboltno_mid = value; NotifyPropertyChanged("BorderBoltNo_Mid"); } }
        }
        /// <summary>
        /// 搜索范围的曲线平滑宽度,单位mm，如果为0表示不使用曲线平滑
        /// </summary>
        public int Smooth
        {
            get { return smooth; }
            set 
            {
                if (smooth != value)
                {
                    smooth = value;
                    NotifyPropertyChanged("Smooth");
                }
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Rebuilds dt from scratch: rows and columns are cleared, then three Int32 columns are
        /// added. typeof(int) and Type.GetType on System.Int32 name the same type. One row is added
        /// per bolt, numbered FirstBoltNo + index, so FirstBoltNo 10 with three bolts gives No 10,
        /// 11 and 12.
        /// </summary>
        public void Bolts2DataTable(DataTable dt)
        {
            dt.Clear();
            dt.Columns.Clear();
            dt.Columns.Add(new DataColumn("No", typeof(int)));
            dt.Columns.Add(new DataColumn("Begin", System.Type.GetType("System.Int32")));
            dt.Columns.Add(new DataColumn("End", System.Type.GetType("System.Int32")));
            for (int i = 0; i < Bolts.Count; i++)
            {
                DataRow dr = dt.NewRow();
                dr["No"] = FirstBoltNo + i;
                dr["Begin"] = Bolts[i].Begin;
                dr["End"] = Bolts[i].End;
                dt.Rows.Add(dr);
            }
        }
        /// <summary>
        /// 保存到基础数据
        /// </summary>
        public void Apply()
        {
            // Sends only FirstBoltNo and the ranges. Each Range is copied, so the packet holds its
            // own instances rather than those in the observable collection. Derived values such as
            // LastBoltNo come back later in a GET_BOLTSINFO push.
            OBJ_INTERFACE.BOLTMAP_OBJ_INTERFACE.Pack_Params ps = new OBJ_INTERFACE.BOLTMAP_OBJ_INTERFACE.Pack_Params();
            ps.boltNo1st = FirstBoltNo;
            ps.bolts = Bolts.Select(new Func<Misc.Range, Misc.Range>(c => new Misc.Range() { Begin = c.Begin, End = c.End })).ToArray();
            CurrObjSys.SetValueEx(mConn, mServerID, ID, OBJ_INTERFACE.BOLTMAP_OBJ_INTERFACE.SET_PARAMS, ps.ToBytes());
        }
        public void ApplyBorder()
        {
            // Sends the border type, the lower and upper bolt-number bounds and Smooth under
            // SET_BORDERPARAMS.
            OBJ_INTERFACE.BOLTMAP_OBJ_INTERFACE.Pack_BorderParams ps
                = new OBJ_INTERFACE.BOLTMAP_OBJ_INTERFACE.Pack_BorderParams()
                {
                    bordertype = this.BorderType,
                    borderboltno_b = this.BorderBoltNo_B,
                    borderboltno_e = this.BorderBoltNo_E,
                    smooth = this.Smooth,
                };
            CurrObjSys.SetValueEx(mConn, mServerID, ID, OBJ_INTERFACE.BOLTMAP_OBJ_INTERFACE.SET_BORDERPARAMS, ps.ToBytes());
        }
        #endregion
        #region Override functions
        public override void Dispose()
        {
            CurrObjSys.ObjRemove(this, mConn);
        }
        public override void ConnectNotify(IFConn from)
        {
            // The connection is stored before the IsConnected check. The three requests and the
            // subscription, with every bit of the mask set, go out only when it is connected.
            mConn = from;
            if (from.IsConnected)
            {
                CurrObjSys.GetValueEx(mConn, mServerID, ID, OBJ_INTERFACE.BOLTMAP_OBJ_INTERFACE.GET_PARAMS);//1号信息，栓号集合参数
                CurrObjSys.GetValueEx(mConn, mServerID, ID, OBJ_INTERFACE.BOLTMAP_OBJ_INTERFACE.GET_BORDERPARAMS);//2号信息，边界参数
                CurrObjSys.GetValueEx(mConn, mServerID, ID, OBJ_INTERFACE.BOLTMAP_OBJ_INTERFACE.GET_BOLTSINFO);//3号信息，栓号计算结果
                CurrObjSys.SenseConfigEx( mConn, mServerID, ID, uint.MaxValue, SENSE_CONFIG.DEFAULT);
            }
        }

        public override void PushGetValue(IFConn from, uint srcid, ushort memid, Byte[] infodata)
        {
            // Unknown ids are ignored; a packet that fails to parse leaves the mirrored values as
            // they were.
            switch (memid)
            {
                case OBJ_INTERFACE.BOLTMAP_OBJ_INTERFACE.GET_PARAMS:
                    OBJ_INTERFACE.BOLTMAP_OBJ_INTERFACE.Pack_Params ps
                        = new OBJ_INTERFACE.BOLTMAP_OBJ_INTERFACE.Pack_Params();
                    if (ps.TryParse(infodata))
                    {
                        FirstBoltNo = ps.boltNo1st;
                        // The list is rebuilt from copies of the parsed ranges, so the pack's
                        // Range objects are not shared with observers.
                        Bolts.Clear();
                        foreach (Misc.Range rg in ps.bolts)
                        {
                            Bolts.Add(new Misc.Range() { Begin = rg.Begin, End = rg.End });
                        }
                    }
                    // ActiveEvent fires for each GET_PARAMS packet, including one that fails to
                    // parse. When parsing succeeds, it fires after Bolts has been refilled.
                    if (null != ActiveEvent)
                    {
                        ActiveEvent(this);
                    }
                    break;
                case OBJ_INTERFACE.BOLTMAP_OBJ_INTERFACE.GET_BORDERPARAMS:
                    OBJ_INTERFACE.BOLTMAP_OBJ_INTERFACE.Pack_BorderParams p1
                        = new OBJ_INTERFACE.BOLTMAP_OBJ_INTERFACE.Pack_BorderParams();
                    if (p1.TryParse(infodata))
                    {
                        BorderType = p1.bordertype;
                        BorderBoltNo_B = p1.borderboltno_b;
                        BorderBoltNo_E = p1.borderboltno_e;
                        Smooth = p1.smooth;
                    }
                    break;
                case OBJ_INTERFACE.BOLTMAP_OBJ_INTERFACE.GET_BOLTSINFO:
                    OBJ_INTERFACE.BOLTMAP_OBJ_INTERFACE.Pack_BoltsInfo p2
                        = new OBJ_INTERFACE.BOLTMAP_OBJ_INTERFACE.Pack_BoltsInfo();
                    if (p2.TryParse(infodata))
                    {
                        // Values computed by the server; each setter notifies only when its value
                        // changed.
                        LastBoltNo = p2.LastBoltNo;
                        PosBegin = p2.PosBegin;
                        PosEnd = p2.PosEnd;
                        BoltInterval = p2.BoltInterval;
                        BoltWidth = p2.BoltWidth;
                    }
                    break;
            }
        }

        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            // Pushed info shares ids and layouts with GetValueEx replies, so one parser serves
            // both.
            PushGetValue(from, srcid, infoid, infodata);
        }
        #endregion
        #endregion
    }
}
