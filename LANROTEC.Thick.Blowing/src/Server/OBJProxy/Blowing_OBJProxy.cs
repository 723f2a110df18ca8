/*
 * Serves an IBlowing service as the object with id RENZIJIA_ID. It answers reads and writes of the
 * channel parameters and the bolt map, and pushes their changes to clients. Parameter and map
 * changes are queued as one-shot jobs under their own mark numbers, and each job rebuilds its
 * packet through GetValue when it runs. Data events are pushed immediately without queuing.
 * GetValue returns null for ids it does not know, which lets the derived fix proxy fill in its own
 * members.
 */
using FObjBase;
using LANROTEC.Thick.Blowing.IService;
using LANROTEC.Thick.Blowing.OBJ_INTERFACE;
using System.ComponentModel;
using System.Linq;

namespace LANROTEC.Thick.Blowing.Server.OBJProxy
{
    public class Blowing_OBJProxy : FObj
    {
        const int MARKNO_PUSH_PARAMS = 1;
        const int MARKNO_PUSH_MAP = 2;

        IBlowing mRenZiJia;
        public Blowing_OBJProxy(int objsys_idx,IBlowing renzijia) : base(objsys_idx)
        {
            this.ID = OBJ_INTERFACE_ID.RENZIJIA_ID;
            mRenZiJia = renzijia;
            mRenZiJia.PropertyChanged += mRenZiJiaFix_PropertyChanged;
            mRenZiJia.DataEvent += mRenZiJia_DataEvent;
        }

        void mRenZiJia_DataEvent(object sender, RenZiJiaDataEventArgs e)
        {
            // Each data event is pushed at once, serialised by the event args, without going
            // through PollModule.
            CurrObjSys.PushObjInfoEx(this, BLOWING_OBJ_INTERFACE.PUSH_DATA, e.ToBytes());
        }

        void mRenZiJiaFix_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // These are two separate ifs, but the property names are distinct, so one change
            // queues at most one push here.
            if (e.PropertyName == nameof(IBlowing.ChannelCnt) ||
                e.PropertyName == nameof(IBlowing.BPC) ||
                e.PropertyName == nameof(IBlowing.OrgBoltNo))
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] data;
                    GetValue(null, 0, BLOWING_OBJ_INTERFACE.PUSH_PARAMS, out data);
                    CurrObjSys.PushObjInfoEx(this, BLOWING_OBJ_INTERFACE.PUSH_PARAMS, data);
                }, this, MARKNO_PUSH_PARAMS);
            }
            if (e.PropertyName == nameof(IBlowing.Map) ||
                e.PropertyName == nameof(IBlowing.IsUsedMap))
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] data;
                    GetValue(null, 0, BLOWING_OBJ_INTERFACE.PUSH_MAP, out data);
                    CurrObjSys.PushObjInfoEx(this, BLOWING_OBJ_INTERFACE.PUSH_MAP, data);
                }, this, MARKNO_PUSH_MAP);
            }
        }

        public override void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            switch (memid)
            {
                // The PUSH_ ids equal the GET_ ids (1 and 2), so client reads and internal pushes
                // land in the same cases.
                case BLOWING_OBJ_INTERFACE.PUSH_PARAMS:
                    BLOWING_OBJ_INTERFACE.Pack_Params p = new BLOWING_OBJ_INTERFACE.Pack_Params
                    {
                        channelcnt = mRenZiJia.ChannelCnt,
                        bpc = mRenZiJia.BPC,
                        orgBolt = mRenZiJia.OrgBoltNo,
                    };
                    infodata = p.ToBytes();
                    break;
                case BLOWING_OBJ_INTERFACE.PUSH_MAP:
                    // Map is given the service's own list reference, and ToBytes serialises it
                    // immediately.
                    BLOWING_OBJ_INTERFACE.Pack_Map m = new BLOWING_OBJ_INTERFACE.Pack_Map
                    {
                        IsUsedMap = mRenZiJia.IsUsedMap,
                        Map = mRenZiJia.Map,
                    };
                    infodata = m.ToBytes();
                    break;
                default:
                    infodata = null;
                    break;
            }
        }

        public override void SetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case BLOWING_OBJ_INTERFACE.SET_PARAMS:
                    {
                        var p = new BLOWING_OBJ_INTERFACE.Pack_Params();
                        // On a short buffer nothing is written to the service and Apply is not
                        // called.
                        if (!p.TryParse(infodata)) return;
                        mRenZiJia.ChannelCnt = p.channelcnt;
                        mRenZiJia.BPC = p.bpc;
                        mRenZiJia.OrgBoltNo = p.orgBolt;
                        mRenZiJia.Apply();
                    }
                    break;
                case BLOWING_OBJ_INTERFACE.SET_MAP:
                    {
                        var m = new BLOWING_OBJ_INTERFACE.Pack_Map();
                        if (!m.TryParse(infodata)) return;
                        mRenZiJia.IsUsedMap = m.IsUsedMap;
                        // TryParse leaves Map non-null on every success, and ToList gives the
                        // service a new list rather than the packet's own.
                        mRenZiJia.Map = m.Map.ToList();
                        mRenZiJia.Apply();
                    }
                    break;
            }
        }
    }
}
