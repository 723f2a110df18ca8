/*
 * Client for the remote blowing object: it mirrors channel count, bolts per channel, origin bolt
 * and bolt map, and raises DataEvent for pushed data. Apply writes the local values as two packs.
 * ConnectNotify stores the connection, fetches both members and configures sensing. Incoming
 * values are parsed in PushGetValue, and PushInfo either raises DataEvent or forwards to
 * PushGetValue, which subclasses override.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using LANROTEC.Thick.Blowing.IService;
namespace LANROTEC.Thick.Blowing.Client
{
    public class BlowingServiceClient : FObjBase.FObj, LANROTEC.Thick.Blowing.IService.IBlowing
    {
        /// <summary>
        /// Protected so subclasses send on the same connection, and set only by ConnectNotify.
        /// </summary>
        protected FObjBase.IFConn mConn;
        protected uint mServerID;
        public int ChannelCnt { get; set; } = 44;
        public int BPC { get; set; } = 2;
        /// <summary>
        /// Derived and never sent. With the defaults of 44 channels and 2 bolts per channel it is
        /// 88, and a pushed 40 and 3 gives 120.
        /// </summary>
        public int NBolts { get => ChannelCnt * BPC;}
        public int OrgBoltNo { get; set; } = 1;
        public bool IsUsedMap { get; set; } = false;
        /// <summary>
        /// Replaced by the list object from a pushed BOLTMAP, so references held to an older list
        /// no longer track the server.
        /// </summary>
        public List<IService.BoltMapCell> Map { get; set; } = new List<IService.BoltMapCell>();

        public event RenZiJiaDataEventHandler DataEvent;
        /// <summary>
        /// Follows from.IsConnected on every connection notification, including a disconnect.
        /// </summary>
        public bool IsConnected { get; set; }
        public BlowingServiceClient()
        {
            mServerID = OBJ_INTERFACE.OBJ_INTERFACE_ID.RENZIJIA_ID;
        }

        /// <summary>
        /// Only channelcnt, bpc and orgBolt go into the first pack, and NBolts follows from the
        /// first two.
        /// </summary>
        public virtual void Apply()
        {
            OBJ_INTERFACE.BLOWING_OBJ_INTERFACE.Pack_Params param1 = new OBJ_INTERFACE.BLOWING_OBJ_INTERFACE.Pack_Params();
            param1.channelcnt = ChannelCnt;
            param1.bpc = BPC;
            param1.orgBolt = OrgBoltNo;
            CurrObjSys.SetValueEx(mConn, mServerID, ID, (ushort)OBJ_INTERFACE.BLOWING_OBJ_INTERFACE.OBJ_ID.BLOWINGPARAM, param1.ToBytes());

            OBJ_INTERFACE.BLOWING_OBJ_INTERFACE.Pack_Map param2 = new OBJ_INTERFACE.BLOWING_OBJ_INTERFACE.Pack_Map();
            param2.IsUsedMap = IsUsedMap;
            param2.Map = Map;
            CurrObjSys.SetValueEx(mConn, mServerID, ID, (ushort)OBJ_INTERFACE.BLOWING_OBJ_INTERFACE.OBJ_ID.BOLTMAP, param2.ToBytes());
        }


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public override void Dispose()
        {
            CurrObjSys.ObjRemove(this, mConn);
        }
        public override void ConnectNotify(FObjBase.IFConn from)
        {
            mConn = from;
            IsConnected = from.IsConnected;

            if (from.IsConnected)
            {
                CurrObjSys.GetValueEx(mConn, mServerID, ID, (ushort)OBJ_INTERFACE.BLOWING_OBJ_INTERFACE.OBJ_ID.BLOWINGPARAM);
                CurrObjSys.GetValueEx(mConn, mServerID, ID, (ushort)OBJ_INTERFACE.BLOWING_OBJ_INTERFACE.OBJ_ID.BOLTMAP);
                CurrObjSys.SenseConfigEx(mConn, mServerID, ID, uint.MaxValue, FObjBase.SENSE_CONFIG.SC_AUTO);
            }

        }

        /// <summary>
        /// A failed TryParse leaves the current values untouched.
        /// </summary>
        public override void PushGetValue(FObjBase.IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch ((OBJ_INTERFACE.BLOWING_OBJ_INTERFACE.OBJ_ID)memid)
            {
                case OBJ_INTERFACE.BLOWING_OBJ_INTERFACE.OBJ_ID.BLOWINGPARAM:
                    OBJ_INTERFACE.BLOWING_OBJ_INTERFACE.Pack_Params pm = new OBJ_INTERFACE.BLOWING_OBJ_INTERFACE.Pack_Params();
                    if (!pm.TryParse(infodata)) { return; }
                    ChannelCnt = pm.channelcnt;
                    BPC = pm.bpc;
                    OrgBoltNo = pm.orgBolt;
                    break;
                case OBJ_INTERFACE.BLOWING_OBJ_INTERFACE.OBJ_ID.BOLTMAP:
                    OBJ_INTERFACE.BLOWING_OBJ_INTERFACE.Pack_Map mp = new OBJ_INTERFACE.BLOWING_OBJ_INTERFACE.Pack_Map();
                    if (!mp.TryParse(infodata)) { return; }
                    IsUsedMap = mp.IsUsedMap;
                    Map = mp.Map;
                    break;
            }
        }

        public override void PushInfo(FObjBase.IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            switch ((OBJ_INTERFACE.BLOWING_OBJ_INTERFACE.INFO)infoid)
            {
                case OBJ_INTERFACE.BLOWING_OBJ_INTERFACE.INFO.DATAEVT:
                    IService.RenZiJiaDataEventArgs t = new RenZiJiaDataEventArgs();
                    // Data that fails to parse is dropped without raising DataEvent.
                    if (!t.TryParse(infodata))
                    {
                        return;
                    }
                    this.DataEvent?.Invoke(this, t);
                    break;
                default:
                    // Any other info id is treated as a member id, which lets the server push
                    // parameter changes and lets subclass overrides handle their own ids.
                    this.PushGetValue(from, srcid, infoid, infodata);
                    break;
            }
        }
    }
}
