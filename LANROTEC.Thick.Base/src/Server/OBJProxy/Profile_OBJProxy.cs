/*
 * Exposes a profile service to remote clients. It offers a PARAM member with the current profile
 * settings and functions to list, delete and read stored profiles. Changes to the packed
 * properties schedule a push of the whole PARAM packet, and SetValue writes a received packet into
 * the service and calls Apply. GETLIST and READ reply asynchronously. The caller's connection,
 * source id and magic are wrapped in a ConnContext, passed to the service as async state, and used
 * in the callback to address the reply to that caller.
 */
using System.ComponentModel;
using FObjBase;
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.OBJ_INTERFACE;
using Misc;
using System.Collections.Generic;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.Server.OBJProxy
{
    /// <summary>
    /// 板形服务
    /// </summary>
    public class Profile_OBJProxy : FObj
    {
        /// <summary>
        /// Mark number used with Poll_JustOnce for the PARAM push.
        /// </summary>
        const int MARKNO_PUSH_PARAMS = 1;

        IProfileService mProfile;
        public Profile_OBJProxy(int objsys_idx, IProfileService profile)
            : base(objsys_idx)
        {
            ID = PROFILE_OBJ_INTERFACE.ID;

            mProfile = profile;
            mProfile.PropertyChanged += new PropertyChangedEventHandler(mProfile_PropertyChanged);
        }

        /// <summary>
        /// The nine names checked here match the nine fields packed into ProfileParam; any other
        /// property name pushes nothing.
        /// </summary>
        void mProfile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PName" || e.PropertyName == "Target" || e.PropertyName == "Alarm" ||
                e.PropertyName == "Comp" || e.PropertyName == "Shift" || e.PropertyName == "BeginNo" ||
                e.PropertyName == "EndNo" || e.PropertyName == "DataBeginNo" || e.PropertyName == "DataEndNo")
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] d;
                    // GetValue ignores srcid, so passing ID here instead of 0 does not change the
                    // packet.
                    GetValue(null, ID, (ushort)PROFILE_OBJ_INTERFACE.MEMBERID_ENUM.PARAM, out d);
                    CurrObjSys.PushObjInfoEx(this, (ushort)PROFILE_OBJ_INTERFACE.MEMBERID_ENUM.PARAM, d);
                }, this, MARKNO_PUSH_PARAMS);
            }
        }

        public override void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            switch (memid)
            {
                case (ushort)PROFILE_OBJ_INTERFACE.MEMBERID_ENUM.PARAM:
                    // ProfileParam is also the type that READ returns, so the current settings and
                    // a stored profile are sent in the same format.
                    var pkt = new ProfileParam
                    {
                        pname = mProfile.PName,
                        target = mProfile.Target,
                        alarm = mProfile.Alarm,
                        comp = mProfile.Comp,
                        shift = mProfile.Shift,
                        beginNo = mProfile.BeginNo,
                        endNo = mProfile.EndNo,
                        dataBeginNo = mProfile.DataBeginNo,
                        dataEndNo = mProfile.DataEndNo,
                    };
                    infodata = pkt.ToBytes();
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
                case (ushort)PROFILE_OBJ_INTERFACE.MEMBERID_ENUM.PARAM:
                    var pkt = new ProfileParam();
                    // A packet that fails to parse leaves the service unchanged, and Apply is not
                    // called.
                    if (pkt.TryParse(infodata))
                    {
                        mProfile.PName = pkt.pname;
                        mProfile.Target = pkt.target;
                        mProfile.Alarm = pkt.alarm;
                        mProfile.Comp = pkt.comp;
                        mProfile.Shift = pkt.shift;
                        mProfile.BeginNo = pkt.beginNo;
                        mProfile.EndNo = pkt.endNo;
                        mProfile.DataBeginNo = pkt.dataBeginNo;
                        mProfile.DataEndNo = pkt.dataEndNo;
                        mProfile.Apply();
                    }
                    break;
            }
        }

        /// <summary>
        /// Dispatches on funcid; any id other than GETLIST, DEL and READ is ignored without a
        /// reply.
        /// </summary>
        public override void CallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
            switch (funcid)
            {
                case (ushort)PROFILE_OBJ_INTERFACE.FUNCID_ENUM.GETLIST:
                    // The callback casts retdata to List<string>, so the service must return that
                    // type or the cast throws.
                    mProfile.GetList(
                        (object AsyncState, object retdata) =>
                        {
                            // The reply is addressed with the values captured at call time,
                            // because the callback may run after CallFunction has returned.
                            ConnContext conn = (ConnContext)AsyncState;
                            var pkt = new PROFILE_OBJ_INTERFACE.Pack_StringList
                            {
                                list = (List<string>)retdata,
                            };

                            CurrObjSys.PushCallFunctionEx(conn.from, conn.srcid, ID, conn.magic,
                                         (ushort)PROFILE_OBJ_INTERFACE.FUNCID_ENUM.GETLIST, pkt.ToBytes());
                        }, new ConnContext(from, srcid, magic));
                    break;
                // DEL sends no reply, and a packet that fails to parse is dropped.
                case (ushort)PROFILE_OBJ_INTERFACE.FUNCID_ENUM.DEL:
                    var pktdel = new PROFILE_OBJ_INTERFACE.Pack_String();
                    if (pktdel.TryParse(infodata))
                    {
                        mProfile.Del(pktdel.data);
                    }

                    break;

                case (ushort)PROFILE_OBJ_INTERFACE.FUNCID_ENUM.READ:
                    var pktRead = new PROFILE_OBJ_INTERFACE.Pack_String();
                    // If parsing fails, Read is not called and the caller gets no reply.
                    if (pktRead.TryParse(infodata))
                    {
                        mProfile.Read(pktRead.data,
                        (object AsyncState, object retdata) =>
                        {
                            ConnContext conn = (ConnContext)AsyncState;
                            // retdata must be a ProfileParam, and its bytes become the reply
                            // payload.
                            ProfileParam param = (ProfileParam)retdata;
                            CurrObjSys.PushCallFunctionEx(conn.from, conn.srcid, ID, conn.magic,
                                    (ushort)PROFILE_OBJ_INTERFACE.FUNCID_ENUM.READ, param.ToBytes());
                        }, new ConnContext(from, srcid, magic));
                    }

                    break;

            }
        }

    }
}
