/*
 * Exposes a password service to remote clients as a LIST member that holds the service's PWs list.
 * A PWs change is pushed at once from inside the event handler, not through PollModule. SetValue
 * parses a received list and then calls Apply.
 */
using System.ComponentModel;
using FObjBase;
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.OBJ_INTERFACE;

namespace LANROTEC.Thick.Base.Server.OBJProxy
{
    /// <summary>
    /// 密码
    /// </summary>
    public class Password_OBJProxy : FObj
    {
        IPasswordService mPassword;
        public Password_OBJProxy(int objsys_idx, IPasswordService password)
            : base(objsys_idx)
        {
            ID = PASSWORD_OBJ_INTERFACE.ID;

            mPassword = password;
            mPassword.PropertyChanged += new PropertyChangedEventHandler(mPassword_PropertyChanged);
        }

        /// <summary>
        /// Takes the object ID from the caller instead of PASSWORD_OBJ_INTERFACE.ID, so more than
        /// one password object can be registered under distinct IDs.
        /// </summary>
        public Password_OBJProxy(int objsys_idx, IPasswordService password,uint id)
            : base(objsys_idx)
        {
            ID = id;

            mPassword = password;
            mPassword.PropertyChanged += new PropertyChangedEventHandler(mPassword_PropertyChanged);
        }

        /// <summary>
        /// Only a PWs change triggers a push, and the push is sent on the thread that raised the
        /// event.
        /// </summary>
        void mPassword_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PWs")
            {
                byte[] d;
                GetValue(null, 0, (ushort)PASSWORD_OBJ_INTERFACE.MEMBERID_ENUM.LIST, out d);
                CurrObjSys.PushObjInfoEx(this, (ushort)PASSWORD_OBJ_INTERFACE.MEMBERID_ENUM.LIST, d);
            }
        }

        public override void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            switch (memid)
            {
                case (ushort)PASSWORD_OBJ_INTERFACE.MEMBERID_ENUM.LIST:
                    var pkt = new PASSWORD_OBJ_INTERFACE.Pack_List
                    {
                        list = mPassword.PWs,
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
                case (ushort)PASSWORD_OBJ_INTERFACE.MEMBERID_ENUM.LIST:
                    var pkt = new PASSWORD_OBJ_INTERFACE.Pack_List();
                    // The packet is given the service's own PWs list before parsing, and nothing
                    // is copied back afterwards. Apply then works on whatever that list holds
                    // after TryParse.
                    pkt.list = mPassword.PWs;
                    if(pkt.TryParse(infodata))
                    {
                        mPassword.Apply();
                    }
                    break;
            }
        }
    }
}
