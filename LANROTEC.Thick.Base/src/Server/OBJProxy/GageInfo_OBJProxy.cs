/*
 * Exposes a gage-info service to remote connections through the object system. Clients read state
 * or data through GetValue and start or stop the service through CallFunction. Service property
 * changes also trigger pushes: Progress, IsRunning or DataOK schedule a state push, and Data
 * schedules a data push. Each push goes through the poll module and reuses GetValue, so pushed
 * bytes match what a client read returns.
 */
using System;
using System.Linq;
using FObjBase;
using System.ComponentModel;
using LANROTEC.Thick.Base.IService;
using static LANROTEC.Thick.Base.OBJ_INTERFACE.GAGEINFO_OBJ_INTERFACE;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.Server.OBJProxy
{
    public class GageInfo_OBJProxy : FObj
    { 
        /// <summary>
        /// Distinct mark numbers passed with this object to Poll_JustOnce; state and data pushes
        /// use different ones.
        /// </summary>
        protected const int MARKNO_PUSH_STATE = 1;
        protected const int MARKNO_PUSH_DATA = 2;

        protected IGageInfoService mGageInfoService;

        public GageInfo_OBJProxy(int objsys_idx, IGageInfoService gageInfoService)
            : base(objsys_idx)
        {
            this.ID = OBJ_INTERFACE.GAGEINFO_OBJ_INTERFACE.ID; 
            this.mGageInfoService = gageInfoService;
            this.mGageInfoService.PropertyChanged += new PropertyChangedEventHandler(mGageInfoService_PropertyChanged);
        }


        /// <summary>
        /// Property names other than the four checked are ignored; virtual so a subclass can handle
        /// more properties or change the mapping.
        /// </summary>
        virtual protected void mGageInfoService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Progress" ||
                e.PropertyName == "IsRunning" ||
                e.PropertyName == "DataOK")

            {
                push_state();
            }
            else if (e.PropertyName == "Data")
            {
                push_data();
            }
        }

        private void push_state()
        {
            // GetValue runs inside the delegate with a null connection, so the packet holds the
            // service values read when the delegate runs.
            PollModule.Current.Poll_JustOnce(delegate()
            {
                byte[] infodata;
                this.GetValue(null, 0, GET_STATE, out infodata);
                this.CurrObjSys.PushObjInfoEx(this, PUSH_STATE, infodata);
            }
            , this, MARKNO_PUSH_STATE);
        }

        virtual protected void push_data()
        {
            PollModule.Current.Poll_JustOnce(delegate()
            {
                byte[] infodata;
                this.GetValue(null, 0, GET_DATA, out infodata);
                this.CurrObjSys.PushObjInfoEx(this, PUSH_DATA, infodata);
            }
            , this, MARKNO_PUSH_DATA);
        }

        /// <summary>
        /// from and srcid are not read; any memid other than GET_STATE or GET_DATA leaves infodata
        /// null.
        /// </summary>
        public override void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            infodata = null;
            switch (memid)
            {
                case GET_STATE:
                    {
                        Pack_State pack = new Pack_State()
                        {
                            progress = this.mGageInfoService.Progress,
                            ing = this.mGageInfoService.IsRunning,
                            dataOk = this.mGageInfoService.DataOK,
                             
                        };
                        infodata = pack.ToBytes();
                        break;
                    }
                case GET_DATA:
                    {
                        // ForwData and BackwData are copied to arrays with ToArray before packing.
                        Pack_Data pack = new Pack_Data()
                        {
                            posLen = this.mGageInfoService.PosLen,
                            posOfGrid = this.mGageInfoService.PosOfGrid,

                            forwData = this.mGageInfoService.ForwData.ToArray(),
                            backwData = this.mGageInfoService.BackwData.ToArray()
                        };
                        infodata = pack.ToBytes();
                        break;
                    }
                default:
                    infodata = null;
                    break;
            }
        }

        /// <summary>
        /// Remote writes have no effect on this object.
        /// </summary>
        public override void SetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        { 
        }

        /// <summary>
        /// Only CALL_START and CALL_STOP act; other ids and the magic and infodata arguments are
        /// ignored.
        /// </summary>
        public override void CallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
            switch (funcid)
            {
                case CALL_START:
                    {
                        this.mGageInfoService.Start();
                        break;
                    }
                case CALL_STOP:
                    {
                        this.mGageInfoService.Stop();
                        break;
                    }
                default:
                    break;
            }
        }
    }
}
