/*
 * Keeps a client-side copy of the server's password list and checks passwords against it locally.
 * ConnectNotify stores the connection, subscribes to changes and requests GET_PWLIST. PushGetValue
 * forwards to PushInfo, which parses payloads whose id is PUSH_PWLIST and announces PWs as
 * changed. Apply writes the current list back with SET_PWLIST.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.ComponentModel;

using FObjBase;
using LANROTEC.Thick.Base;

using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.Common;
using static LANROTEC.Thick.Base.OBJ_INTERFACE.PASSWORD_OBJ_INTERFACE;

namespace LANROTEC.Thick.Base.Client
{
    public class PasswordService : FObj, IPasswordService, INotifyPropertyChanged
    {
        private uint mServerID;
        private IFConn mConn;
        private List<PasswordCell> pws = new List<PasswordCell>();

        public PasswordService() 
        {
            mServerID = OBJ_INTERFACE.PASSWORD_OBJ_INTERFACE.ID;
        }

        public List<PasswordCell> PWs 
        {
            get 
            {
                return pws;
            }
        }

        public void Apply()
        {
            Pack_List li = new Pack_List();
            li.list = PWs;
            CurrObjSys.SetValueEx(
                mConn,
                mServerID,
                ID,
                SET_PWLIST,
                li.ToBytes());
        }

        /// <summary>
        /// Checks only the local list. An empty list lets every request through. Otherwise the
        /// first entry whose password matches decides: an entry of level 2 gives OK for level 1 or
        /// 2 and ERR_LEVEL for level 3, and no match gives ERR_PW. If several entries share a
        /// password, only the first one's level counts.
        /// </summary>
        public LANROTEC.Thick.Base.IService.AUTHORIZE_RESULT Authorize(string pw, int level)
        {
            if (PWs.Count() == 0) return AUTHORIZE_RESULT.OK;
            var ar = from p in PWs
                     where p.Password == pw
                     select p;
            if (ar.Count() > 0)
            {
                if (ar.First().Level >= level)
                    return AUTHORIZE_RESULT.OK;
                else
                    return AUTHORIZE_RESULT.ERR_LEVEL;
            }
            else
                return AUTHORIZE_RESULT.ERR_PW;
        }

        public override void Dispose()
        {
            CurrObjSys.ObjRemove(this, mConn);
        }

        public override void ConnectNotify(IFConn from)
        {
            mConn = from;
            if (from.IsConnected)
            {
                CurrObjSys.SenseConfigEx(mConn, mServerID, ID, UInt32.MaxValue, SENSE_CONFIG.OnChange);
                CurrObjSys.GetValueEx(mConn, mServerID, ID, GET_PWLIST);
            }
        }

        public override void PushGetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            PushInfo(from, srcid, memid, infodata);
        }

        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            switch (infoid)
            {
                case PUSH_PWLIST:
                    Pack_List pl = new Pack_List();
                    // The pack starts out holding the PWs instance itself. PWs is announced as
                    // changed only when TryParse succeeds.
                    pl.list = PWs;
                    if (!pl.TryParse(infodata)) return;
                    NotifyPropertyChanged("PWs");
                    break;
                default:
                    break;
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
    }
}
