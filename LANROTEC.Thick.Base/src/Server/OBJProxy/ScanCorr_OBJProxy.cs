/*
 * Serves a scan-correction model to remote clients through the object system, using the layouts in
 * SCANCORR_OBJ_INTERFACE. A property change on the model or on either of its two groups schedules
 * a one-off poll task, which reads the current value through GetValue and pushes it to clients.
 * CallFunction starts, clears or smooths a group, and SetValue writes the enable flag or the valid
 * range and then calls Apply. The constructor receives the model and subscribes to its events, so
 * the proxy works on that one instance for its whole life.
 */
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.OBJ_INTERFACE;
using FObjBase;
using static FObjBase.PollModule;
using System;
using System.Linq;
using System.ComponentModel;

namespace LANROTEC.Thick.Base.Server.OBJProxy
{
    public class ScanCorr_OBJProxy : FObj
    {
        /// <summary>
        /// Each push kind has its own mark number, which is passed with this to Poll_JustOnce. Both
        /// groups share the group-params mark because one message carries the AvgAD of both groups.
        /// </summary>
        private const int MARKNO_PUSH_GROUP_PARAMS = 1;
        private const int MARKNO_PUSH_GROUP0_FORW = 2;
        private const int MARKNO_PUSH_GROUP0_BACKW = 3;
        private const int MARKNO_PUSH_GROUP1_FORW = 4;
        private const int MARKNO_PUSH_GROUP1_BACKW = 5;

        private const int MARKNO_PUSH_PROGRESS = 6;
        private const int MARKNO_PUSH_START_PARAMS = 7;
        private const int MARKNO_PUSH_ENABLE = 8;
        private const int MARKNO_PUSH_VALIDRANGE = 9;

        private GM_ScanCorr mScanCorr = null;
        public ScanCorr_OBJProxy(int objsys_idx, GM_ScanCorr scancorr)
            : base(objsys_idx)
        {
            // This ID ties the proxy to SCANCORR_OBJ_INTERFACE.ID, the ID that clients address.
            this.ID = SCANCORR_OBJ_INTERFACE.ID;
            mScanCorr = scancorr;
            mScanCorr.PropertyChanged += new PropertyChangedEventHandler(mScanCorr_PropertyChanged);
            mScanCorr.Group0.PropertyChanged += new PropertyChangedEventHandler(Group0_PropertyChanged);
            mScanCorr.Group1.PropertyChanged += new PropertyChangedEventHandler(Group1_PropertyChanged);
        }

        /// <summary>
        /// Maps group 0 property names to pushes; any name not listed causes no push.
        /// </summary>
        void Group0_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both AvgAD and DataReady push GROUPPARAMS, which holds the AvgAD of both groups.
            if (e.PropertyName == "AvgAD" || e.PropertyName == "DataReady")
            {
                // The delegate calls GetValue when the poll task runs, so it pushes the value
                // current at that time, not the value at the moment of the event.
                PollModule.Current.Poll_JustOnce(new PollHandler(delegate
                {
                    byte[] infodata = null;
                    GetValue(null, 0, SCANCORR_OBJ_INTERFACE.GET_GROUPPARAMS, out infodata);
                    CurrObjSys.PushObjInfoEx(this, SCANCORR_OBJ_INTERFACE.PUSH_GROUPPARAMS, infodata);
                }), this, MARKNO_PUSH_GROUP_PARAMS);
            }
            else if (e.PropertyName == "ForwDatas")
            {
                PollModule.Current.Poll_JustOnce(new PollHandler(delegate
                {
                    byte[] infodata = null;
                    GetValue(null, 0, SCANCORR_OBJ_INTERFACE.GET_GROUP0_FORW, out infodata);
                    CurrObjSys.PushObjInfoEx(this, SCANCORR_OBJ_INTERFACE.PUSH_GROUP0_FORW, infodata);
                }), this, MARKNO_PUSH_GROUP0_FORW);
            }
            else if (e.PropertyName == "BackwDatas")
            {
                PollModule.Current.Poll_JustOnce(new PollHandler(delegate
                {
                    byte[] infodata = null;
                    GetValue(null, 0, SCANCORR_OBJ_INTERFACE.GET_GROUP0_BACKW, out infodata);
                    CurrObjSys.PushObjInfoEx(this, SCANCORR_OBJ_INTERFACE.PUSH_GROUP0_BACKW, infodata);
                }), this, MARKNO_PUSH_GROUP0_BACKW);
            }
        }
        /// <summary>
        /// Same as the group 0 handler but for group 1's data arrays. Its AvgAD change uses the
        /// same mark and message as group 0, because GROUPPARAMS covers both groups.
        /// </summary>
        void Group1_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AvgAD" || e.PropertyName == "DataReady")
            {
                PollModule.Current.Poll_JustOnce(new PollHandler(delegate
                {
                    byte[] infodata = null;
                    GetValue(null, 0, SCANCORR_OBJ_INTERFACE.GET_GROUPPARAMS, out infodata);
                    CurrObjSys.PushObjInfoEx(this, SCANCORR_OBJ_INTERFACE.PUSH_GROUPPARAMS, infodata);
                }), this, MARKNO_PUSH_GROUP_PARAMS);
            }
            else if (e.PropertyName == "ForwDatas")
            {
                PollModule.Current.Poll_JustOnce(new PollHandler(delegate
                {
                    byte[] infodata = null;
                    GetValue(null, 0, SCANCORR_OBJ_INTERFACE.GET_GROUP1_FORW, out infodata);
                    CurrObjSys.PushObjInfoEx(this, SCANCORR_OBJ_INTERFACE.PUSH_GROUP1_FORW, infodata);
                }), this, MARKNO_PUSH_GROUP1_FORW);
            }
            else if (e.PropertyName == "BackwDatas")
            {
                PollModule.Current.Poll_JustOnce(new PollHandler(delegate
                {
                    byte[] infodata = null;
                    GetValue(null, 0, SCANCORR_OBJ_INTERFACE.GET_GROUP1_BACKW, out infodata);
                    CurrObjSys.PushObjInfoEx(this, SCANCORR_OBJ_INTERFACE.PUSH_GROUP1_BACKW, infodata);
                }), this, MARKNO_PUSH_GROUP1_BACKW);
            }
        }
        void mScanCorr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Progress and Ing together make up Pack_GetState, so a change to either one pushes
            // both.
            if (e.PropertyName == "Progress" || e.PropertyName == "Ing")
            {
                PollModule.Current.Poll_JustOnce(new PollHandler(delegate
                {
                    byte[] infodata = null;
                    GetValue(null, 0, SCANCORR_OBJ_INTERFACE.GET_PROGRESS, out infodata);
                    CurrObjSys.PushObjInfoEx(this, SCANCORR_OBJ_INTERFACE.PUSH_PROGRESS, infodata);
                }), this, MARKNO_PUSH_PROGRESS);
            }
            else if (e.PropertyName == "ScanTimer" || e.PropertyName == "SmoothFactor" || e.PropertyName == "PosLen" || e.PropertyName == "PosOfGrid")
            {
                // A change to any of the four start parameters pushes the full Pack_StartParams.
                PollModule.Current.Poll_JustOnce(new PollHandler(delegate
                {
                    byte[] infodata = null;
                    GetValue(null, 0, SCANCORR_OBJ_INTERFACE.GET_STARTPARAMS, out infodata);
                    CurrObjSys.PushObjInfoEx(this, SCANCORR_OBJ_INTERFACE.PUSH_STARTPARAMS, infodata);
                }), this, MARKNO_PUSH_START_PARAMS);
            }
            else if (e.PropertyName == "Enable")
            {
                PollModule.Current.Poll_JustOnce(new PollHandler(delegate
                {
                    byte[] infodata = null;
                    GetValue(null, 0, SCANCORR_OBJ_INTERFACE.GET_ENABLE, out infodata);
                    CurrObjSys.PushObjInfoEx(this, SCANCORR_OBJ_INTERFACE.PUSH_ENABLE, infodata);
                }), this, MARKNO_PUSH_ENABLE);
            }
            else if (e.PropertyName == "ValidBegin" || e.PropertyName == "ValidEnd")
            {
                PollModule.Current.Poll_JustOnce(new PollHandler(delegate
                {
                    byte[] infodata = null;
                    GetValue(null, 0, SCANCORR_OBJ_INTERFACE.GET_VALIDRANGE, out infodata);
                    CurrObjSys.PushObjInfoEx(this, SCANCORR_OBJ_INTERFACE.PUSH_VALIDRANGE, infodata);
                }), this, MARKNO_PUSH_VALIDRANGE);
            }
        }

        public override void CallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
            switch (funcid)
            {
                case SCANCORR_OBJ_INTERFACE.CALL_START:
                    {
                        var args = new SCANCORR_OBJ_INTERFACE.Pack_CallStart();
                        args.TryParse(infodata);
                        // SmoothFactor and ScanTimer are set before Start, so the run uses the
                        // values the client sent.
                        mScanCorr.SmoothFactor = args.smoothfactor;
                        mScanCorr.ScanTimer = args.scantimer;
                        mScanCorr.Start(args.groupindex);
                    }
                    break;
                case SCANCORR_OBJ_INTERFACE.CALL_CLEAR:
                    {
                        // CALL_CLEAR takes only a 4-byte group index; shorter payloads are dropped
                        // with no effect.
                        if (infodata.Length < 4) return;
                        int groupindex = BitConverter.ToInt32(infodata, 0);
                        mScanCorr.Clear(groupindex);
                    }
                    break;

                case SCANCORR_OBJ_INTERFACE.CALL_SMOOTH:
                    {
                        // CALL_SMOOTH reuses the CALL_START layout. Only groupindex and
                        // smoothfactor are used, and scantimer is ignored.
                        var args = new SCANCORR_OBJ_INTERFACE.Pack_CallStart();
                        args.TryParse(infodata);
                        mScanCorr.SmoothFactor = args.smoothfactor;
                        mScanCorr.Smooth(args.groupindex);
                    }
                    break;
                default:
                    infodata=null;
                    break;
            }
        }

        /// <summary>
        /// Builds the reply bytes for a member number. The push handlers above also call it, with a
        /// null connection, so replies and pushes share one encoding. Unknown numbers give null.
        /// </summary>
        public override void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            switch (memid)
            {
                case SCANCORR_OBJ_INTERFACE.GET_PROGRESS:
                    {
                        var args = new SCANCORR_OBJ_INTERFACE.Pack_GetState();
                        args.progress = mScanCorr.Progress;
                        args.ing = mScanCorr.Ing;
                        infodata = args.ToBytes();
                    }
                    break;
                case SCANCORR_OBJ_INTERFACE.GET_ENABLE:
                    {
                        var args = new SCANCORR_OBJ_INTERFACE.Pack_Enable();
                        args.enable = mScanCorr.Enable;
                        infodata = args.ToBytes();
                    }
                    break;
                case SCANCORR_OBJ_INTERFACE.GET_STARTPARAMS:
                    {
                        var args = new SCANCORR_OBJ_INTERFACE.Pack_StartParams();
                        args.scantimer = mScanCorr.ScanTimer;
                        args.smoothfactor = mScanCorr.SmoothFactor;
                        args.posofgrid = mScanCorr.PosOfGrid;
                        args.poslen = mScanCorr.PosLen;
                        infodata = args.ToBytes();
                    }
                    break;
                case SCANCORR_OBJ_INTERFACE.GET_GROUPPARAMS:
                    {
                        var args = new SCANCORR_OBJ_INTERFACE.Pack_GroupParams();
                        args.avgad0 = mScanCorr.Group0.AvgAD;
                        args.avgad1 = mScanCorr.Group1.AvgAD;
                        infodata = args.ToBytes();
                    }
                    break;
                case SCANCORR_OBJ_INTERFACE.GET_GROUP0_FORW:
                    {
                        var args = new SCANCORR_OBJ_INTERFACE.Pack_Data();
                        args.data = mScanCorr.Group0.ForwDatas;
                        infodata = args.ToBytes();
                    }
                    break;
                case SCANCORR_OBJ_INTERFACE.GET_GROUP0_BACKW:
                    {
                        var args = new SCANCORR_OBJ_INTERFACE.Pack_Data();
                        args.data = mScanCorr.Group0.BackwDatas;
                        infodata = args.ToBytes();
                    }
                    break;
                case SCANCORR_OBJ_INTERFACE.GET_GROUP1_FORW:
                    {
                        var args = new SCANCORR_OBJ_INTERFACE.Pack_Data();
                        args.data = mScanCorr.Group1.ForwDatas;
                        infodata = args.ToBytes();
                    }
                    break;
                case SCANCORR_OBJ_INTERFACE.GET_GROUP1_BACKW:
                    {
                        var args = new SCANCORR_OBJ_INTERFACE.Pack_Data();
                        args.data = mScanCorr.Group1.BackwDatas;
                        infodata = args.ToBytes();
                    }
                    break;
                case SCANCORR_OBJ_INTERFACE.GET_VALIDRANGE:
                    {
                        var args = new SCANCORR_OBJ_INTERFACE.Pack_ValidRange();
                        args.begin = mScanCorr.ValidBegin;
                        args.end = mScanCorr.ValidEnd;
                        infodata = args.ToBytes();
                    }
                    break;
                default:
                    infodata = null;
                    break;
            }
        }

        /// <summary>
        /// Writes one member and then calls Apply. If the payload fails to parse, the method
        /// returns before anything changes, and other member numbers are ignored.
        /// </summary>
        public override void SetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case SCANCORR_OBJ_INTERFACE.SET_ENABLE:
                    {
                        SCANCORR_OBJ_INTERFACE.Pack_Enable args = new SCANCORR_OBJ_INTERFACE.Pack_Enable();
                        if (!args.TryParse(infodata)) return;
                        mScanCorr.Enable = args.enable;
                        mScanCorr.Apply();
                    }
                    break;
                case SCANCORR_OBJ_INTERFACE.SET_VALIDRANGE:
                    {
                        var args = new SCANCORR_OBJ_INTERFACE.Pack_ValidRange();
                        if (!args.TryParse(infodata)) return;
                        // Both ends of the range are set before a single Apply, so they are
                        // applied as a pair.
                        mScanCorr.ValidBegin = args.begin;
                        mScanCorr.ValidEnd = args.end;
                        mScanCorr.Apply();
                    }
                    break;
            }
        }
    }
}
