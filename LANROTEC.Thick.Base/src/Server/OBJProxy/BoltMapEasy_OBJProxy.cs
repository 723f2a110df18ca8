/*
 * Exposes an IBoltMapEasy object through the FObj object system under one member id. That id
 * carries bolt width, bolt count, begin border bolt number, border type and smoothing as one
 * packed block. Reads pack the current values. Writes unpack the block, assign all five values and
 * call Apply. A change to any of those five properties queues a push of a freshly packed block.
 */
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.OBJ_INTERFACE;
using FObjBase;
using Misc;
using System.Linq;

namespace LANROTEC.Thick.Base.Server.OBJProxy
{
    public class BoltMapEasy_OBJProxy : FObj
    {
        /// <summary>
        /// Tag passed with this object to Poll_JustOnce each time a params push is queued.
        /// </summary>
        const int MARKNO_PUSH_PARAMS = 1;

        IBoltMapEasy mBoltMap;

        public BoltMapEasy_OBJProxy(int objsys_idx, IBoltMapEasy boltMap)
            : base(objsys_idx)
        {
            ID = BOLTMAPEASY_OBJ_INTERFACE.BASE_MODULE_BOLTMAPEASY;

            mBoltMap = boltMap;
            // The handler is added in the constructor and never removed, so the service's event
            // keeps this proxy reachable for as long as the service lives.
            mBoltMap.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(mBoltMapService_PropertyChanged);
          
        }

        void mBoltMapService_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only these five names queue a push, and they are exactly the fields packed by
            // GetValue; any other property change sends nothing.
            if (e.PropertyName == "BorderBoltNo_B" || e.PropertyName == "BorderType" || e.PropertyName == "Smooth"
                || e.PropertyName == "BoltWidth" || e.PropertyName == "BoltCnt")
            {
                //变化太密集
                PollModule.Current.Poll_JustOnce(
                    () =>
                    {
                        byte[] data;
                        // GetValue ignores its connection and source arguments, so null and 0
                        // produce the same bytes a client read would get.
                        GetValue(null, 0, BOLTMAPEASY_OBJ_INTERFACE.BOLTMAPEASY_ADID_PARAMS, out data);
                        CurrObjSys.PushObjInfoEx(this, BOLTMAPEASY_OBJ_INTERFACE.BOLTMAPEASY_ADID_PARAMS, data);
                    }
                , this, MARKNO_PUSH_PARAMS);
            }
        }

        public override void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            switch (memid)
            {
                case BOLTMAPEASY_OBJ_INTERFACE.BOLTMAPEASY_ADID_PARAMS:
                    {
                        BOLTMAPEASY_OBJ_INTERFACE.Pack_Params data = new BOLTMAPEASY_OBJ_INTERFACE.Pack_Params()
                        {
                            boltwidth = mBoltMap.BoltWidth,
                            boltcnt = mBoltMap.BoltCnt,
                            borderboltno_b = mBoltMap.BorderBoltNo_B,
                            bordertype = mBoltMap.BorderType,
                            smooth = mBoltMap.Smooth
                        };
                        infodata = data.ToBytes();
                    } break;

                // Unknown member ids yield null instead of throwing.
                default: infodata = null; break;
            }
        }

        public override void SetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case BOLTMAPEASY_OBJ_INTERFACE.BOLTMAPEASY_ADID_PARAMS:
                    {
                        BOLTMAPEASY_OBJ_INTERFACE.Pack_Params data = new BOLTMAPEASY_OBJ_INTERFACE.Pack_Params();
                        // A block that fails to parse is dropped and the map keeps all its
                        // previous settings, since no field is assigned before the check.
                        if (data.TryParse(infodata))
                        {
                            mBoltMap.BoltWidth = data.boltwidth;
                            mBoltMap.BoltCnt = data.boltcnt;
                            mBoltMap.BorderType = data.bordertype;
                            mBoltMap.BorderBoltNo_B = data.borderboltno_b;
                            mBoltMap.Smooth = data.smooth;
                            // Apply is called only once, after all five fields have been assigned.
                            mBoltMap.Apply();
                        }
                    }break;
                
            }
        }
    }
}
