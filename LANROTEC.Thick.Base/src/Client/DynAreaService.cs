/*
 * Holds the live gauge status in the public mDynArea object, which other code reads. On connect it
 * records the connection state in mDynArea, requests eight members, and subscribes to every
 * notice. The eight members are AD and position, scan info, controller state, profile, bolt map,
 * system, IO and a second position. Replies and notices both go through PushInfo, which decodes
 * the packet for the given member and copies its fields into mDynArea. A packet that fails to
 * parse is dropped and the previous values stay. No values are written back to the server from
 * this class.
 */
using System;
using System.Linq;
using FObjBase;
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.OBJ_INTERFACE;
namespace LANROTEC.Thick.Base.Client
{
    public class DynAreaService : FObj
    {
        #region Constructor
        public DynAreaService()
        {
            mServerID = (uint)SERVICE_WELL_KNOWN_OBJECT_ID.DYNAREA_SERVICE_OBJECT_ID;
            // mDynArea is created once here and later only has its fields overwritten, so code
            // holding this reference sees every update.
            mDynArea = new Common.DynArea(); 
        }
        #endregion

    #region Virtual Function Override
        public override void Dispose()
        {
            CurrObjSys.ObjRemove(this, mConn);
        }

        public override void ConnectNotify(IFConn from)
        {
            // This is set on every connect notification, including a disconnect, before any
            // request is made.
            mDynArea.ServerIsConnected = from.IsConnected;
            mConn = from;

            if (from.IsConnected)
            {
                // Each request is answered through PushGetValue, which forwards to PushInfo; the
                // replies can arrive in any order because each one updates separate fields.
                CurrObjSys.GetValueEx(mConn, mServerID, ID, (ushort)DYNAREA_OBJ_MEMBER.DYNAREA_OBJ_MEMBER_ADPOS);
                CurrObjSys.GetValueEx(mConn, mServerID, ID, (ushort)DYNAREA_OBJ_MEMBER.DYNAREA_OBJ_MEMBER_SCANINFO);
                CurrObjSys.GetValueEx(mConn, mServerID, ID, (ushort)DYNAREA_OBJ_MEMBER.DYNAREA_OBJ_MEMBER_CONTROLLER_STATE);
                CurrObjSys.GetValueEx(mConn, mServerID, ID, (ushort)DYNAREA_OBJ_MEMBER.DYNAREA_OBJ_MEMBER_PROFILE);
                CurrObjSys.GetValueEx(mConn, mServerID, ID, (ushort)DYNAREA_OBJ_MEMBER.DYNAREA_OBJ_MEMBER_BOLTMAP);
                CurrObjSys.GetValueEx(mConn, mServerID, ID, (ushort)DYNAREA_OBJ_MEMBER.DYNAREA_OBJ_MEMBER_SYSTEM);
                CurrObjSys.GetValueEx(mConn, mServerID, ID, (ushort)DYNAREA_OBJ_MEMBER.DYNAREA_OBJ_MEMBER_IO);
                CurrObjSys.GetValueEx(mConn, mServerID, ID, (ushort)DYNAREA_OBJ_MEMBER.DYNAREA_OBJ_MEMBER_POSITION2);
                // A mask with all bits set subscribes to every notice this object raises.
                CurrObjSys.SenseConfigEx(mConn, mServerID, ID, uint.MaxValue, SENSE_CONFIG.SENSE_CONFIG_NONE);
            }
        }

        public override void PushGetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            PushInfo(from, srcid, memid, infodata);
        }

        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            // Member IDs not listed here are ignored without any change to mDynArea.
            switch (infoid)
            {
                case (ushort)DYNAREA_OBJ_MEMBER.DYNAREA_OBJ_MEMBER_ADPOS:
                    DYNAREA_OBJ_INTERFACE.Pack_GetADPos ap_ADPos = new DYNAREA_OBJ_INTERFACE.Pack_GetADPos();
                    if (!ap_ADPos.TryParse(infodata))
                        return;
                    mDynArea.AD = ap_ADPos.ad;
                    mDynArea.Thick = ap_ADPos.thick;
                    mDynArea.Position = ap_ADPos.position;
                    mDynArea.BoltIndex = ap_ADPos.boltIndex;
                    break;
                case (ushort)DYNAREA_OBJ_MEMBER.DYNAREA_OBJ_MEMBER_SCANINFO:
                    DYNAREA_OBJ_INTERFACE.Pack_GetScanInfo gsi = new DYNAREA_OBJ_INTERFACE.Pack_GetScanInfo();
                    if (!gsi.TryParse(infodata))
                        return;

                    // Copies exactly three sample readings into the existing SampleAD slots by
                    // index, so both sides must hold at least three entries.
                    for (int i = 0; i < 3; ++i)
                    {
                        mDynArea.SampleAD[i] = gsi.sampleAD[i];
                    }
                    mDynArea.TempState = gsi.tempState;
                    mDynArea.DataValid = gsi.datavalid;
                    mDynArea.RollDown = gsi.rolldown;
                    mDynArea.Direction = gsi.direction;
                    mDynArea.Width = gsi.width;
                    mDynArea.FilmVelocity = gsi.filmVelocity;
                    mDynArea.Velocity = gsi.velocity;
                    break;
                case (ushort)DYNAREA_OBJ_MEMBER.DYNAREA_OBJ_MEMBER_PROFILE:
                    DYNAREA_OBJ_INTERFACE.Pack_GetProfile gp = new DYNAREA_OBJ_INTERFACE.Pack_GetProfile();
                    if (!gp.TryParse(infodata))
                        return;
                    // The profile fields are copied one at a time, so code reading mDynArea during
                    // this step can see a mix of old and new values.
                    mDynArea.ProductName = gp.ProductName;
                    mDynArea.Target = gp.Target;
                    mDynArea.Alarm = gp.Alarm;
                    mDynArea.DataBoltNoBegin = gp.DataBoltNoBegin;
                    mDynArea.DataBoltNoEnd = gp.DataBoltNoEnd;
                    mDynArea.ScanBoltNoBegin = gp.ScanBoltNoBegin;
                    mDynArea.ScanBoltNoEnd = gp.ScanBoltNoEnd;
                    mDynArea.Comp = gp.Comp;
                    mDynArea.Shift = gp.Shift;
                    break;
                case (ushort)DYNAREA_OBJ_MEMBER.DYNAREA_OBJ_MEMBER_SYSTEM:
                    {
                        DYNAREA_OBJ_INTERFACE.Pack_GetSystem ap_Sys = new DYNAREA_OBJ_INTERFACE.Pack_GetSystem();
                        if (!ap_Sys.TryParse(infodata))
                            return;
                        mDynArea.QUAVIVOIsConnect = ap_Sys.isConnect;
                        mDynArea.SecuteLock = ap_Sys.secuteLock;
                        mDynArea.Hrs = ap_Sys.hrs;
                        mDynArea.Version = ap_Sys.version;
                        mDynArea.GageType = ap_Sys.gagetype;
                        break;
                    }
                case (ushort)DYNAREA_OBJ_MEMBER.DYNAREA_OBJ_MEMBER_BOLTMAP:
                    DYNAREA_OBJ_INTERFACE.Pack_GetBoltmap ap_GetBoltMap = new DYNAREA_OBJ_INTERFACE.Pack_GetBoltmap();
                    if (!ap_GetBoltMap.TryParse(infodata))
                        return;
                    mDynArea.NBolts = ap_GetBoltMap.NBolts;
                    mDynArea.FirstBoltNo = ap_GetBoltMap.FirstBoltNo;
                    break;
                case (ushort)DYNAREA_OBJ_MEMBER.DYNAREA_OBJ_MEMBER_IO:
                    DYNAREA_OBJ_INTERFACE.Pack_GetIO ap_IO = new DYNAREA_OBJ_INTERFACE.Pack_GetIO();
                    if (!ap_IO.TryParse(infodata))
                        return;

                    mDynArea.IStatus = ap_IO.iStatus;
                    mDynArea.OStatus = ap_IO.oStatus;
                    break;
                case (ushort)DYNAREA_OBJ_MEMBER.DYNAREA_OBJ_MEMBER_CONTROLLER_STATE:
                    {
                        DYNAREA_OBJ_INTERFACE.Pack_GetControllerState tedt = new DYNAREA_OBJ_INTERFACE.Pack_GetControllerState();
                        if (!tedt.TryParse(infodata))
                            return;
                        // The controller state and the auto-scan counter arrive together in one
                        // packet and are stored together.
                        mDynArea.ControllerState = tedt.controller_state;
                        mDynArea.AutoScanCounter = tedt.autoscan_counter;
                        break;
                    }
                case (ushort)DYNAREA_OBJ_MEMBER.DYNAREA_OBJ_MEMBER_POSITION2:
                    {
                        DYNAREA_OBJ_INTERFACE.Pack_Position2 p2cc = new DYNAREA_OBJ_INTERFACE.Pack_Position2();
                        if (!p2cc.TryParse(infodata))
                            return;
                        mDynArea.Position2 = p2cc.position;
                        break;
                    }
            }
        }
    #endregion

        #region Property
            /// <summary>
            /// This is a public field, not a property, so the object itself can be replaced from
            /// outside while PushInfo keeps writing into whatever instance is current.
            /// </summary>
            public Common.DynArea mDynArea;
        #endregion
       
        private uint mServerID;
        private IFConn mConn;
    }
}
