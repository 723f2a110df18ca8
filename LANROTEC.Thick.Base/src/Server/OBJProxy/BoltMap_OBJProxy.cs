/*
 * Publishes an IBoltMapService through the FObj object system as three separately addressed
 * blocks. The blocks are the bolt list with the first bolt number, the border settings, and bolt
 * geometry (last bolt number, interval, width, begin and end positions). Reads build the requested
 * block from the service's current values. The service's ActiveEvent queues a push of the bolt
 * list. A property change queues a push of whichever other block holds that property. Each push
 * goes through PollModule.Poll_JustOnce with its own mark number. Writes are accepted for the bolt
 * list and border blocks only, and each is followed by the service's matching apply call.
 */
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.OBJ_INTERFACE;
using FObjBase;
using Misc;
using System;
using System.Linq;

namespace LANROTEC.Thick.Base.Server.OBJProxy
{
    public class BoltMap_OBJProxy : FObj
    {
        /// <summary>
        /// There is one mark number per pushed block, so a border push and a geometry push queued
        /// for the same proxy carry different tags.
        /// </summary>
        const int MARKNO_PUSH_PARAMS = 1;
        const int MARKNO_PUSH_BORDER = 2;
        const int MARKNO_PUSH_INFO = 3;

        IBoltMapService mBoltMapService;
        public BoltMap_OBJProxy(int objsys_idx, IBoltMapService boltMapService)
            : base(objsys_idx)
        {
            ID = BOLTMAP_OBJ_INTERFACE.BASE_MODULE_BOLTMAP;

            mBoltMapService = boltMapService;
            mBoltMapService.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(mBoltMapService_PropertyChanged);
            // Both handlers stay attached for the service's lifetime; neither is removed.
            mBoltMapService.ActiveEvent += new ActiveEventHandler(mBoltMapService_ActiveEvent);
        }

        /// <summary>
        /// The bolt list is pushed only on ActiveEvent, not on PropertyChanged, so edits to Bolts
        /// reach peers only when the service raises this event.
        /// </summary>
        void mBoltMapService_ActiveEvent(object sender)
        {
            PollModule.Current.Poll_JustOnce(
                () =>
                {
                    byte[] data;
                    GetValue(null, 0, BOLTMAP_OBJ_INTERFACE.BOLTMAP_ADID_PARAMS, out data);
                    CurrObjSys.PushObjInfoEx(this, BOLTMAP_OBJ_INTERFACE.BOLTMAP_ADID_PARAMS, data);
                }
                , this, MARKNO_PUSH_PARAMS);
        }

        void mBoltMapService_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // These names match the fields of Pack_BorderParams, and a change to any one of them
            // sends the whole border block.
            if(e.PropertyName=="BorderBoltNo_B"||e.PropertyName=="BorderBoltNo_E"||e.PropertyName=="BorderType"||e.PropertyName=="Smooth")
            {
                //变化太密集
                PollModule.Current.Poll_JustOnce(
                    () =>
                    {
                        byte[] data;
                        GetValue(null, 0, BOLTMAP_OBJ_INTERFACE.BOLTMAP_ADID_BORDERPARAMS, out data);
                        CurrObjSys.PushObjInfoEx(this, BOLTMAP_OBJ_INTERFACE.BOLTMAP_ADID_BORDERPARAMS, data);
                    }
                , this, MARKNO_PUSH_BORDER);
            }

            // A name can match at most one of the two lists, so each change queues at most one
            // push; an unlisted name such as FirstBoltNo queues nothing.
            if(e.PropertyName=="LastBoltNo"||e.PropertyName=="BoltInterval"||e.PropertyName=="BoltWidth"||e.PropertyName == "PosBegin"||e.PropertyName=="PosEnd")
            {
                //变化太密集了
                PollModule.Current.Poll_JustOnce(
                    () =>
                    {
                        byte[] data;
                        GetValue(null, 0, BOLTMAP_OBJ_INTERFACE.BOLTMAP_ADID_BOLTSINFO, out data);
                        CurrObjSys.PushObjInfoEx(this, BOLTMAP_OBJ_INTERFACE.BOLTMAP_ADID_BOLTSINFO, data);
                    }
                , this, MARKNO_PUSH_INFO);
            }
        }

        public override void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            switch (memid)
            {
                case BOLTMAP_OBJ_INTERFACE.BOLTMAP_ADID_PARAMS:
                    {
                        // Bolts is copied into an array at packing time, so later edits to the
                        // list do not alter this packet.
                        BOLTMAP_OBJ_INTERFACE.Pack_Params data = new BOLTMAP_OBJ_INTERFACE.Pack_Params()
                        {
                            boltNo1st = mBoltMapService.FirstBoltNo,
                            bolts = mBoltMapService.Bolts.ToArray()
                        };
                        infodata = data.ToBytes();
                    }break;

                case BOLTMAP_OBJ_INTERFACE.BOLTMAP_ADID_BORDERPARAMS:
                    {
                        BOLTMAP_OBJ_INTERFACE.Pack_BorderParams data = new BOLTMAP_OBJ_INTERFACE.Pack_BorderParams()
                        {
                            bordertype = mBoltMapService.BorderType,
                            borderboltno_b = mBoltMapService.BorderBoltNo_B,
                            borderboltno_e = mBoltMapService.BorderBoltNo_E,
                            smooth = mBoltMapService.Smooth
                        };
                        infodata = data.ToBytes();
                    } break;

                case BOLTMAP_OBJ_INTERFACE.BOLTMAP_ADID_BOLTSINFO:
                    {
                        BOLTMAP_OBJ_INTERFACE.Pack_BoltsInfo data = new BOLTMAP_OBJ_INTERFACE.Pack_BoltsInfo()
                        {
                            LastBoltNo =mBoltMapService.LastBoltNo,
                            BoltInterval = mBoltMapService.BoltInterval,
                            BoltWidth = mBoltMapService.BoltWidth,
                            PosBegin = mBoltMapService.PosBegin,
                            PosEnd = mBoltMapService.PosEnd
                        };
                        infodata = data.ToBytes();
                    }break;

                // Any other id yields null.
                default: infodata = null; break;
            }
        }

        public override void SetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            // There is no case for BOLTMAP_ADID_BOLTSINFO or other ids, so writes to them are
            // ignored; the geometry block can only be read or pushed.
            switch (memid)
            {
                case BOLTMAP_OBJ_INTERFACE.BOLTMAP_ADID_PARAMS:
                    {
                        BOLTMAP_OBJ_INTERFACE.Pack_Params data = new BOLTMAP_OBJ_INTERFACE.Pack_Params();
                        if (data.TryParse(infodata))
                        {
                            mBoltMapService.FirstBoltNo = data.boltNo1st;
                            // Clearing first makes the result hold exactly the received bolts in
                            // received order; an empty array leaves the service with no bolts.
                            mBoltMapService.Bolts.Clear();
                            for(int i=0;i<data.bolts.Length;i++)
                            {
                                Range range=data.bolts[i];
                                // Each entry is rebuilt from its Begin and End instead of adding
                                // the parsed object itself.
                                mBoltMapService.Bolts.Add(
                                    new Range()
                                    {
                                        Begin=range.Begin,
                                        End=range.End
                                    }
                                    );
                            }
                            // Apply runs after the whole list is rebuilt. Like every assignment
                            // above, it is skipped when parsing fails.
                            mBoltMapService.Apply();
                        }
                    }break;

                case BOLTMAP_OBJ_INTERFACE.BOLTMAP_ADID_BORDERPARAMS:
                    {
                        BOLTMAP_OBJ_INTERFACE.Pack_BorderParams data = new BOLTMAP_OBJ_INTERFACE.Pack_BorderParams();
                        if (data.TryParse(infodata))
                        {
                            mBoltMapService.BorderType = data.bordertype;
                            mBoltMapService.BorderBoltNo_B = data.borderboltno_b;
                            mBoltMapService.BorderBoltNo_E = data.borderboltno_e;
                            mBoltMapService.Smooth = data.smooth;
                            // Border writes call ApplyBorder, not Apply, matching the separate
                            // border block.
                            mBoltMapService.ApplyBorder();
                        }
                    }break;
            }
        }
    }
}
