/*
 * Forwards real-time time-grid notices from the server to local subscribers. Registering a handler
 * turns on sensing of the time-grid bit, and removing the last handler turns it off. A reconnect
 * turns sensing back on only while handlers remain. PushInfo decodes each notice into
 * TimeGridEventArgs and raises the event, and a packet that fails to parse is dropped.
 */
using System.Linq;

using FObjBase;
using LANROTEC.Thick.Base.OBJ_INTERFACE;
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.Common;
namespace LANROTEC.Thick.Base.Client
{
    public class FixService : FObj, IFixService
    {
        public FixService()
        {
            mServerID = (uint)SERVICE_WELL_KNOWN_OBJECT_ID.SHIFTFIX_SERVICE_OBJECT_ID;
        }

        #region IFixService Members 

        /// <summary>
        /// Sends the subscription on every call, even when another handler already holds it, using
        /// the connection last stored by ConnectNotify.
        /// </summary>
        public void RegistTimeGridEvent(TimeGridEventHandler handler)
        {
            TimeGridEvent += handler;

            CurrObjSys.SenseConfigEx(mConn, mServerID, ID
                , Misc.MyBase.BIT((ushort)SHIFTFIX_OBJ_SENSE_ID.SENSE_SHIFTFIX_TIMEGRID)
                , SENSE_CONFIG.SENSE_CONFIG_NONE);
        }

        public void UnRegistTimeGridEvent(TimeGridEventHandler handler)
        {
            TimeGridEvent -= handler;

            if (TimeGridEvent == null)
            {
                //当用户无依赖项时，停止感应
                CurrObjSys.SenseConfigEx(mConn, mServerID, ID
                    , Misc.MyBase.BIT((ushort)SHIFTFIX_OBJ_SENSE_ID.SENSE_SHIFTFIX_TIMEGRID)
                    , SENSE_CONFIG.SENSE_CONFIG_CLOSE);
            }
        }

        /// <summary>
        /// This event is private, so subscribers are reached only through RegistTimeGridEvent and
        /// UnRegistTimeGridEvent.
        /// </summary>
        private event TimeGridEventHandler TimeGridEvent;
        #endregion


        #region Virtual Function Override
        public override void Dispose()
        {
            CurrObjSys.ObjRemove(this, mConn);
        }

        public override void ConnectNotify(IFConn from)
        {
            mConn = from;

            if (from.IsConnected)
            {
                // After a reconnect, sensing is requested again only when handlers are still
                // registered.
                if (TimeGridEvent != null)
                {
                    CurrObjSys.SenseConfigEx(mConn, mServerID, ID, Misc.MyBase.BIT((ushort)SHIFTFIX_OBJ_SENSE_ID.SENSE_SHIFTFIX_TIMEGRID), SENSE_CONFIG.SENSE_CONFIG_NONE);
                }
            }
        }

        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            switch (infoid)
            {
                // Only the time-grid notice is handled; other IDs are ignored.
                case (ushort)SHIFTFIX_OBJ_SENSE_ID.SENSE_SHIFTFIX_TIMEGRID:
                    Common.TimeGridEventArgs e = new Common.TimeGridEventArgs();
                    if (!e.TryParse(infodata))
                        return;

                    //这儿的功能就是实时事件的派送，只派送到实时事件的提交者
                    if (TimeGridEvent != null)
                        TimeGridEvent(this, e);
                    break;
            }
        }
        #endregion

        private FObjBase.IFConn mConn;
        private uint mServerID;
    }
}
