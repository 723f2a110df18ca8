/*
 * Exposes three server objects to remote clients through FObj member reads, writes, function calls
 * and pushes: the curve list, the live scan area and the motion board settings. Each proxy
 * subscribes to change events on its backing object in its constructor. On a relevant change it
 * queues a one-shot poll job that rebuilds the member with its own GetValue and pushes those bytes
 * to clients. Each member group has its own mark for these jobs. Client writes parse a pack and
 * copy its fields onto the backing object, while QuaviVo access and grid calls reply through a
 * callback that carries the caller's connection context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FObjBase;
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.Common;
using System.Data;
using static LANROTEC.Thick.Base.OBJ_INTERFACE.CURVE_OBJ_INTERFACE;
using BriveNia;
using static LANROTEC.Thick.Base.OBJ_INTERFACE.QUAVIVO_OBJ_INTERFACE;
using System.ComponentModel;
using static LANROTEC.Thick.Base.OBJ_INTERFACE.FIX_OBJ_INTERFACE;
using static LANROTEC.Thick.Base.OBJ_INTERFACE.DYNAREA_OBJ_INTERFACE;


namespace LANROTEC.Thick.Base.Server.OBJProxy
{
    /// <summary>
    /// Serves the calibration curve list as member 0. A client write replaces the whole list and
    /// then applies it.
    /// </summary>
    public class Curve_OBJProxy : FObj
    {

        /// <summary>
        /// Every curve push, whether from a list event or a property change, is queued under this
        /// one mark.
        /// </summary>
        const int MARKNO_PUSH_CURVELIST = 1;

        /// <summary>
        /// Shared with the rest of the server; this proxy reads it to build pushes and writes it
        /// only on SET_CURVELIST.
        /// </summary>
        ICurveService mCurveService;
        public Curve_OBJProxy(int objsys_idx, ICurveService CurveService)
            : base(objsys_idx)
        {
            // ID ties this object to the curve interface, whose GET_CURVELIST, SET_CURVELIST and
            // PUSH_CURVELIST constants come in through the static import.
            this.ID = OBJ_INTERFACE.CURVE_OBJ_INTERFACE.ID;
            this.mCurveService = CurveService;
            // Both list edits and property changes push the same member 0 under one mark, so a
            // burst of edits can go out as one push.
            this.mCurveService.Curves.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Curves_CollectionChanged);
            // Any service property change resends the whole pack, because CorrectWay and Flag
            // travel in the same bytes as the list.
            this.mCurveService.PropertyChanged += new PropertyChangedEventHandler(mCurveService_PropertyChanged);
        }

        void mCurveService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The bytes are built inside the delegate, so a push carries the values as they are
            // when the job runs, not a copy taken when the event fired.
            PollModule.Current.Poll_JustOnce(delegate ()
            {
                byte[] infodata;
                // Reusing GetValue with no connection makes the pushed bytes identical to what a
                // client read of GET_CURVELIST returns.
                this.GetValue(null, 0, GET_CURVELIST, out infodata);
                this.CurrObjSys.PushObjInfoEx(this, PUSH_CURVELIST, infodata);
            }
            , this, MARKNO_PUSH_CURVELIST);
        }
        /// <summary>
        /// Fires for list edits made anywhere, including the Clear and each Add done in SetValue.
        /// </summary>
        void Curves_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            PollModule.Current.Poll_JustOnce(delegate()
            {
                byte[] infodata;
                this.GetValue(null, 0, GET_CURVELIST, out infodata);
                this.CurrObjSys.PushObjInfoEx(this, PUSH_CURVELIST, infodata);
            }
            , this, MARKNO_PUSH_CURVELIST);
        }

        public override void  GetValue(IFConn from,uint srcid,ushort memid,out byte[] infodata)
        {
            switch (memid)
            {
                case GET_CURVELIST:
                    {
                        // ToArray takes a snapshot, so the pack holds its own array and not the
                        // live collection.
                        Pack_CurveList pack = new Pack_CurveList()
                        {
                            correctway = this.mCurveService.CorrectWay,
                            flag = this.mCurveService.Flag,
                            list = this.mCurveService.Curves.ToArray()
                        };
                        infodata = pack.ToBytes();
                    }
                    break;
                // Unknown member ids answer with null bytes rather than throwing.
                default:
                    infodata = null;
                    break;
            }
        }

        public override void SetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case SET_CURVELIST:
                    {
                        Pack_CurveList pack = new Pack_CurveList();
                        // If the bytes do not parse, nothing changes.
                        if(pack.TryParse(infodata))
                        {
                            // CorrectWay and Flag are set before the list is rebuilt; any change
                            // events they raise queue under the same mark as the list events.
                            this.mCurveService.CorrectWay = pack.correctway;
                            this.mCurveService.Flag = pack.flag;
                            this.mCurveService.Curves.Clear();
                            // Clear followed by one Add per item raises many collection events,
                            // but they share MARKNO_PUSH_CURVELIST, so clients can get one full
                            // list for the burst.
                            for (int i = 0; i < pack.list.Count(); i++)
                            {
                                this.mCurveService.Curves.Add(pack.list[i]);
                            }
                            // Apply runs only after the whole list has been rebuilt, never on a
                            // half-filled list.
                            this.mCurveService.Apply();
                        }
                    }
                    // Member ids other than SET_CURVELIST are ignored and nothing is changed.
                    break;
            }
        }
    }


    /// <summary>
    /// Pushes live scan data grouped by member: 0 is AD and position, 1 is scan info, 2 is
    /// controller state, 4 is IO, 5 is system, 6 is profile, 7 is bolt map, 8 is Position2. Each
    /// group has its own mark, so one busy group does not merge pushes from another.
    /// </summary>
    public class DynArea_OBJProxy : FObj
    {
        /// <summary>
        /// Marks only need to differ within this proxy. SCANINFO jobs from SampleAD replacements
        /// and from scan-info property changes both use mark 1, so they share one queue slot.
        /// </summary>
        const int MARKNO_PUSH_SCANINFO = 1;
        const int MARKNO_PUSH_ADPOS = 2;
        const int MARKNO_PUSH_IO = 3; 
        const int MARKNO_PUSH_SYSTEM = 4;
        const int MARKNO_PUSH_PROFILE = 5;
        const int MARKNO_PUSH_BOLTMAP = 6; 
        const int MARKNO_PUSH_CONTROLLER_STATE = 7;
        const int MARKNO_PUSH_POSITION2 = 8;


        /// <summary>
        /// The live data object; every pushed value is read from it at the moment the job runs.
        /// </summary>
        DynArea mDynArea;


        public DynArea_OBJProxy(int objsys_idx, DynArea dynarea)
            : base(objsys_idx)
        {
            this.ID = OBJ_INTERFACE.DYNAREA_OBJ_INTERFACE.ID;
            this.mDynArea = dynarea;
            // Two sources feed pushes: property changes on the area and element changes in its
            // SampleAD collection.
            this.mDynArea.PropertyChanged += new PropertyChangedEventHandler(mDynArea_PropertyChanged);
            this.mDynArea.SampleAD.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(OrgAD_CollectionChanged);
        }

        /// <summary>
        /// Only Replace actions push. Adding or removing items does not cause a push.
        /// </summary>
        void OrgAD_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Replace is the action used when a single sample slot is overwritten. Scan info is
            // resent because it carries the samples.
            if(e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
            {
                // Resends the whole scan-info pack, not only the replaced sample, so clients
                // always get all three samples together with the scan state.
                PollModule.Current.Poll_JustOnce(delegate()
                {
                    byte[] infodata;
                    this.GetValue(null, 0, GET_SCANINFO, out infodata);
                    this.CurrObjSys.PushObjInfoEx(this, PUSH_SCANINFO, infodata);
                }
                , this, MARKNO_PUSH_SCANINFO);
            }
        }

        /// <summary>
        /// The if-else chain routes each name to one group only; for example a change of "Velocity"
        /// queues a SCANINFO push under mark 1, and "NBolts" queues a BOLTMAP push under mark 6.
        /// </summary>
        void mDynArea_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property names must match what DynArea raises. A name missing from every list is
            // never pushed.
            if (e.PropertyName == "Thick" ||
                e.PropertyName == "Position" ||
                e.PropertyName == "BoltIndex" ||
                e.PropertyName == "BoltNo" || 
                e.PropertyName == "AD")
            {
                // Thick, Position, BoltIndex and AD share this mark, so changes to several of them
                // can be served by one ADPOS push.
                PollModule.Current.Poll_JustOnce(delegate()
                {
                    byte[] infodata;
                    this.GetValue(null, 0, GET_ADPOS, out infodata);
                    this.CurrObjSys.PushObjInfoEx(this, PUSH_ADPOS, infodata);
                }
                , this, MARKNO_PUSH_ADPOS);
            }
            else if (
                e.PropertyName == "TempState" ||
                e.PropertyName == "Mix" ||
                e.PropertyName == "DataValid" ||
                e.PropertyName == "RollDown" ||
                e.PropertyName == "Direction" ||
                e.PropertyName == "Width" ||
                e.PropertyName == "FilmVelocity" ||
                e.PropertyName == "Velocity" )
            {
                // These names feed the same SCANINFO job as the SampleAD replacements above.
                PollModule.Current.Poll_JustOnce(delegate()
                {
                    byte[] infodata;
                    this.GetValue(null, 0, GET_SCANINFO, out infodata);
                    this.CurrObjSys.PushObjInfoEx(this, PUSH_SCANINFO, infodata);
                }
                , this, MARKNO_PUSH_SCANINFO);
            }
            else if (e.PropertyName == "IStatus" || e.PropertyName == "OStatus")
            {
                // Input and output status travel together, so a change to either resends both.
                PollModule.Current.Poll_JustOnce(delegate()
                {
                    byte[] infodata;
                    this.GetValue(null, 0, GET_IO, out infodata);
                    this.CurrObjSys.PushObjInfoEx(this, PUSH_IO, infodata);
                }
                , this, MARKNO_PUSH_IO);
            }
            else if (
                e.PropertyName == "QUAVIVOIsConnect" ||
                e.PropertyName == "SecuteLock" ||
                e.PropertyName == "Version" ||
                e.PropertyName == "Hrs" ||
                e.PropertyName == "GageType")
            {
                // Connection, lock, version, hours and gauge type go out as one system pack.
                PollModule.Current.Poll_JustOnce(delegate()
                {
                    byte[] infodata;
                    this.GetValue(null, 0, GET_SYSTEM, out infodata);
                    this.CurrObjSys.PushObjInfoEx(this, PUSH_SYSTEM, infodata);
                }
                , this, MARKNO_PUSH_SYSTEM);
            }
            else if (
                e.PropertyName == "ProductName" ||
                e.PropertyName == "Target" ||
                e.PropertyName == "Alarm" ||
                e.PropertyName == "Comp" ||
                e.PropertyName == "Shift" || 
                e.PropertyName == "DataBoltNoBegin" ||
                e.PropertyName == "DataBoltNoEnd" ||

                e.PropertyName == "ScanBoltNoBegin" ||
                e.PropertyName == "ScanBoltNoEnd"
                )
            {
                // ProductName through ScanBoltNoEnd are all packed together, so one changed field
                // resends the whole profile.
                PollModule.Current.Poll_JustOnce(delegate()
                {
                    byte[] infodata;
                    this.GetValue(null, 0, GET_PROFILE, out infodata);
                    this.CurrObjSys.PushObjInfoEx(this, PUSH_PROFILE, infodata);
                }
                , this, MARKNO_PUSH_PROFILE);
            }
            else if (
                e.PropertyName == "NBolts" ||
                e.PropertyName == "FirstBoltNo")
            {
                // The bolt map pack holds only NBolts and FirstBoltNo, and only those two names
                // trigger it.
                PollModule.Current.Poll_JustOnce(delegate()
                {
                    byte[] infodata;
                    this.GetValue(null, 0, GET_BOLTMAP, out infodata);
                    this.CurrObjSys.PushObjInfoEx(this, PUSH_BOLTMAP, infodata);
                }
                , this, MARKNO_PUSH_BOLTMAP);
            }
            else if (
                e.PropertyName == "ControllerState" ||
                e.PropertyName == "AutoScanCounter") 
            {
                // Controller state and the auto-scan counter are packed and pushed together.
                PollModule.Current.Poll_JustOnce(delegate()
                {
                    byte[] infodata;
                    this.GetValue(null, 0, GET_CONTROLLER_STATE, out infodata);
                    this.CurrObjSys.PushObjInfoEx(this, PUSH_CONTROLLER_STATE, infodata);
                }
                , this, MARKNO_PUSH_CONTROLLER_STATE);
            }
            else if (
                e.PropertyName == "Position2") 
            {
                PollModule.Current.Poll_JustOnce(delegate ()
                {
                    byte[] infodata;
                    this.GetValue(null, 0, GET_POSITION2, out infodata);
                    this.CurrObjSys.PushObjInfoEx(this, PUSH_POSITION2, infodata);
                }
                , this, MARKNO_PUSH_POSITION2);
            }

        }

        /// <summary>
        /// Each case copies the current DynArea fields into its pack and serialises it; the same
        /// method answers client reads and builds every push above.
        /// </summary>
        public override void GetValue(IFConn from, uint srcid,ushort memid, out byte[] infodata)
        {
            switch (memid)
            {
                case GET_ADPOS:
                    {
                        Pack_GetADPos pack = new Pack_GetADPos()
                        {
                            ad = mDynArea.AD,
                            thick = mDynArea.Thick,
                            position = mDynArea.Position, 
                            boltIndex = mDynArea.BoltIndex, 
                        };

                        infodata = pack.ToBytes();
                    }
                    break;
                case GET_SCANINFO:
                    {
                        // The scan-info pack holds the scan state plus the first three SampleAD
                        // values filled in below.
                        Pack_GetScanInfo pack = new Pack_GetScanInfo()
                        {
                            tempState = mDynArea.TempState,
                            direction = mDynArea.Direction,
                            datavalid = mDynArea.DataValid, 
                            rolldown = mDynArea.RollDown, 
                            width = mDynArea.Width,
                            filmVelocity = mDynArea.FilmVelocity,
                            velocity = mDynArea.Velocity,
                        };
                        // Exactly three samples are copied, so SampleAD must hold at least three
                        // entries or the indexer throws.
                        for (int i = 0; i < 3; i++)
                        {
                            pack.sampleAD[i] = mDynArea.SampleAD[i];
                        }
                        infodata = pack.ToBytes();
                    }
                    break;
                case GET_PROFILE:
                    {
                        Pack_GetProfile pack = new Pack_GetProfile()
                        {
                            ProductName = mDynArea.ProductName,
                            Target = mDynArea.Target,
                            Alarm = mDynArea.Alarm,
                            DataBoltNoBegin = mDynArea.DataBoltNoBegin,
                            DataBoltNoEnd = mDynArea.DataBoltNoEnd,
                            ScanBoltNoBegin = mDynArea.ScanBoltNoBegin,
                            ScanBoltNoEnd = mDynArea.ScanBoltNoEnd,
                            Comp = mDynArea.Comp,
                            Shift = mDynArea.Shift,
                        };
                        infodata = pack.ToBytes();
                    }
                    break;
                case GET_BOLTMAP:
                    {
                        Pack_GetBoltmap pack = new Pack_GetBoltmap()
                        {
                            NBolts = mDynArea.NBolts,
                            FirstBoltNo = mDynArea.FirstBoltNo,
                        };
                        infodata = pack.ToBytes();
                    }
                    break;
                case GET_IO:
                    {
                        Pack_GetIO pack = new Pack_GetIO()
                        {
                            iStatus = mDynArea.IStatus,
                            oStatus = mDynArea.OStatus,
                        };
                        infodata = pack.ToBytes();
                    }
                    break;
                case GET_CONTROLLER_STATE:
                    {
                        Pack_GetControllerState pack = new Pack_GetControllerState()
                        {
                            controller_state = mDynArea.ControllerState,
                            autoscan_counter = mDynArea.AutoScanCounter
                        };
                        infodata = pack.ToBytes();
                    }
                    break;
                case GET_SYSTEM:
                    {
                        Pack_GetSystem pack = new Pack_GetSystem()
                        {
                            isConnect = mDynArea.QUAVIVOIsConnect,
                            secuteLock = mDynArea.SecuteLock,
                            version = mDynArea.Version,
                            hrs = mDynArea.Hrs,
                            gagetype = mDynArea.GageType,
                        };
                        infodata = pack.ToBytes();
                    }
                    break;
                case GET_POSITION2:
                    {
                        Pack_Position2 pack = new Pack_Position2()
                        {
                            position = mDynArea.Position2,
                        };
                        infodata = pack.ToBytes();
                    }
                    break;
                // Member ids with no case return null bytes.
                default:
                    infodata = null;
                    break;
            }
        }
    }



    /// <summary>
    /// Serves the motion-board settings as member 0, plus the access and grid functions 8, 9 and
    /// 10.
    /// </summary>
    public class QuaviVo_OBJProxy : FObj
    {
        /// <summary>
        /// Parameter pushes and access replies use separate marks, so queued access work is not
        /// merged with a parameter push.
        /// </summary>
        const int MARKNO_PUSH_PARAMS = 1;
        const int MARKNO_PUSH_ACCESS = 2;
        QuaviVo7 mQuaviVo;
        /// <summary>
        /// Only parameter changes are subscribed here; access changes are watched by a second
        /// handler that SetAccess attaches.
        /// </summary>
        public QuaviVo_OBJProxy(int objsys_idx, QuaviVo7 quavivo)
            : base(objsys_idx)
        {
            this.ID = OBJ_INTERFACE.QUAVIVO_OBJ_INTERFACE.ID;
            this.mQuaviVo = quavivo;
            this.mQuaviVo.PropertyChanged += new PropertyChangedEventHandler(mQuaviVo_PropertyChanged);
        }



        void mQuaviVo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only settings in Pack_Params trigger a push. Access properties are pushed on the
            // SetAccess path instead.
            if (e.PropertyName == "LocalEP" ||
                e.PropertyName == "HasCRC" ||
                e.PropertyName == "GridSmooth" ||
                e.PropertyName == "PosOfGrid" ||
                e.PropertyName == "PosLen" ||
                e.PropertyName == "MotorType" ||
                e.PropertyName == "Ratio01" ||
                e.PropertyName == "Ratio02" ||
                e.PropertyName == "PosOffset" ||
                e.PropertyName == "JogVelocity")
            {
                // The push calls GetValue, which in turn calls UpdateParam, so each parameter push
                // also refreshes the values from the board.
                PollModule.Current.Poll_JustOnce(delegate()
                {
                    byte[] infodata;
                    this.GetValue(null, 0, GET_PARAMS, out infodata);
                    this.CurrObjSys.PushObjInfoEx(this, PUSH_PARAMS, infodata);
                }
                , this, MARKNO_PUSH_PARAMS);
            }
        }
        public override void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            // The out parameter must be assigned on every path and the switch has no default, so
            // null is set first and returned for unknown ids.
            infodata = null;
            switch (memid)
            {
                case GET_PARAMS:
                    {
                        // Parameters are refreshed from the board before packing, so each read or
                        // push also refreshes them.
                        mQuaviVo.UpdateParam();
                        Pack_Params pack = new Pack_Params()
                        {
                            ep = this.mQuaviVo.LocalEP,
                            hasCRC = this.mQuaviVo.HasCRC,
                            gridsmooth = this.mQuaviVo.GridSmooth,
                            posofgrid = this.mQuaviVo.PosOfGrid,
                            motortype = this.mQuaviVo.MotorType,
                            poslen = this.mQuaviVo.PosLen,
                            ratio01 = this.mQuaviVo.Ratio01,
                            ratio02 = this.mQuaviVo.Ratio02,
                            posoffset = this.mQuaviVo.PosOffset,
                            jogvelocity = this.mQuaviVo.JogVelocity,
                        };
                        infodata = pack.ToBytes();
                        break;
                    }
			}
        }
        /// <summary>
        /// Only SET_PARAMS is handled; any other id, or bytes that fail to parse, leave the board
        /// untouched.
        /// </summary>
        public override void SetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case SET_PARAMS:
                    {
                        Pack_Params pack = new Pack_Params();
                        if (pack.TryParse(infodata))
                        {
                            // HasCRC and GridSmooth are applied before Connect and the other
                            // motion settings after it. If these setters raise the listed names,
                            // they queue one PARAMS push under mark 1.
                            mQuaviVo.HasCRC = pack.hasCRC;
                            mQuaviVo.GridSmooth = pack.gridsmooth;
                            // Connect is called with the endpoint from the pack, so every write of
                            // the settings also goes through Connect.
                            mQuaviVo.Connect(pack.ep);
                            mQuaviVo.PosOffset = pack.posoffset;
                            mQuaviVo.JogVelocity = pack.jogvelocity;
                            mQuaviVo.PosOfGrid = pack.posofgrid;
                            mQuaviVo.MotorType = pack.motortype;
                            mQuaviVo.Ratio01 = pack.ratio01;
                            mQuaviVo.Ratio02 = pack.ratio02;
                        }
                        break;
                    }
            }
        }



        /// <summary>
        /// Unknown function ids fall through with no reply. For known ids, ConnContext keeps the
        /// caller's connection, source id and magic until the reply callback runs.
        /// </summary>
        public override void CallFunction(IFConn from, uint srcid, uint magic,ushort funcid,byte[] infodata)
        {
            switch (funcid)
            {
                // GetAccessInfo needs no request bytes, so infodata is not parsed for this id.
                case CALL_GETACCESSINFO:
                    // The reply is sent back through PushCallFunctionEx with the caller's
                    // connection, source and magic, so the client can match it to its request.
                    GetAccessInfo(delegate(object AsyncState, object retdata)
                        {
                            var connContext = (ConnContext)AsyncState;
                            CurrObjSys.PushCallFunctionEx(connContext.from, connContext.srcid, this.ID, connContext.magic, CALL_GETACCESSINFO, ((AccessInfo)retdata).ToBytes());
                        }
                        , new ConnContext(from,srcid,magic)
                        );
                    break;
                case CALL_SETACCESS:
                    {
                        Pack_SetAccessRequest pack = new Pack_SetAccessRequest();
                        // Bad request bytes are dropped and no reply is sent.
                        if (!pack.TryParse(infodata)) return;

                        // The reply for this call is not sent now; it is sent when bcallback
                        // answers all queued SetAccess callers.
                        SetAccess(pack.data, delegate(object AsyncState, object retdata)
                        {
                            var connContext = (ConnContext)AsyncState;
                            CurrObjSys.PushCallFunctionEx(connContext.from, connContext.srcid, this.ID, connContext.magic, CALL_SETACCESS, ((AccessInfo)retdata).ToBytes());
                        }
                        , new ConnContext(from, srcid, magic)
                        );
                    }
                    break;
                case CALL_GETGRID:
                    {
                        Pack_GetGridRequest pack = new Pack_GetGridRequest();
                        if (!pack.TryParse(infodata)) return;
                        // The only request field used is the direction of the grid to fetch.
                        GetGrid(pack.direction, delegate(object AsyncState, object retdata)
                        {
                            var connContext = (ConnContext)AsyncState;
                            CurrObjSys.PushCallFunctionEx(connContext.from, connContext.srcid, this.ID, connContext.magic, CALL_GETGRID, ((GridInfo)retdata).ToBytes());
                        }
                         , new ConnContext(from, srcid, magic)
                        );
                    }
                    break;
            }
        }

        /// <summary>
        /// Answers at once: the callback runs before this method returns, with the board's current
        /// access values. Surplus is cast to ushort to fit the reply pack.
        /// </summary>
        void GetAccessInfo(AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            AccessInfo accessinfo = new AccessInfo()
            {
                status = mQuaviVo.AreaStatus,
                ret = mQuaviVo.AreaRet,
                surplus = (ushort)mQuaviVo.Surplus,
                code = mQuaviVo.Code,
                access = mQuaviVo.Access,
            };
            AsyncDelegate(AsyncState, accessinfo);
        }
        /// <summary>
        /// The board call runs before the caller is queued and the handler is attached, so only
        /// access changes raised after it returns can release the queued reply.
        /// </summary>
        void SetAccess(byte[] access,AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            mQuaviVo.SetAccess(access);
            // Replies for SetAccess wait until the board reports the new access values. Every
            // pending caller gets the same result.
            setAccessRetList.Add(new AsyncDelegateObj() 
            { 
                AsyncDelegate = AsyncDelegate, AsyncState = AsyncState 
            });
            // The handler is made once and reused, so removing it in bcallback removes the same
            // delegate.
            if (mQuaviVo_PropertyChangedHandler == null)
            {
                // Filters for the five access names, so other board property changes seen by this
                // handler queue nothing.
                mQuaviVo_PropertyChangedHandler = delegate(object sender ,PropertyChangedEventArgs e)
                {
                    if (e.PropertyName == "AreaStatus" ||
                        e.PropertyName == "Code" ||
                        e.PropertyName == "Surplus" ||
                        e.PropertyName == "Access" ||
                        e.PropertyName == "AreaRet")
                    {
                        // Access properties often change together. The shared MARKNO_PUSH_ACCESS
                        // mark can fold those into one bcallback run.
                        PollModule.Current.Poll_JustOnce(bcallback, this, MARKNO_PUSH_ACCESS);
                    }
                };
            }
            // The handler is added on every call but removed only once per callback. If several
            // SetAccess calls come before that callback, extra subscriptions are left attached.
            mQuaviVo.PropertyChanged += mQuaviVo_PropertyChangedHandler;
        }
        /// <summary>
        /// Asks the board for the grid of one direction and replies at once; grid_start 0 and isall
        /// true mark the reply as the full grid from its first cell.
        /// </summary>
        void GetGrid(Misc.DIRECTION direction, AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            int[] data;
            mQuaviVo.GetGrid(direction, out data);
            GridInfo gridinfo = new GridInfo()
            {
                data = data,
                direction = direction,
                grid_start = 0,
                isall = true,
            };
            AsyncDelegate(AsyncState,gridinfo);
        }


        /// <summary>
        /// Pairs a pending SetAccess callback with the context it must be called back with.
        /// </summary>
        class AsyncDelegateObj
        {
            public AsyncCBHandler AsyncDelegate;
            public object AsyncState;
        }
        /// <summary>
        /// Pending SetAccess replies in arrival order, filled by SetAccess and drained by
        /// bcallback.
        /// </summary>
        List<AsyncDelegateObj> setAccessRetList = new List<AsyncDelegateObj>();
        /// <summary>
        /// Null until the first SetAccess; after that the same instance stays for the life of the
        /// proxy.
        /// </summary>
        PropertyChangedEventHandler mQuaviVo_PropertyChangedHandler = null;
        /// <summary>
        /// The handler is removed first, so later access changes do not fire a callback with an
        /// empty list.
        /// </summary>
        private void bcallback()
        {
            mQuaviVo.PropertyChanged -= mQuaviVo_PropertyChangedHandler;
            // Read once and shared: if two SetAccess requests are waiting, both get this one
            // object with the values seen when the job runs.
            var accessInfo = new AccessInfo()
            {
                status = mQuaviVo.AreaStatus,
                ret = mQuaviVo.AreaRet,
                surplus = (ushort)mQuaviVo.Surplus,
                code = mQuaviVo.Code,
                access = mQuaviVo.Access, 
            };
            for (int i = 0; i < setAccessRetList.Count; i++)
            {
                setAccessRetList[i].AsyncDelegate(setAccessRetList[i].AsyncState, accessInfo);
            }
            // The list is cleared after all callers have been answered, so each waiting request
            // gets exactly one reply.
            setAccessRetList.Clear();
        }
    }
}
