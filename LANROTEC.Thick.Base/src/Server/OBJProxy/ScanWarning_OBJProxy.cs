/*
 * Serves a scan-warning service to remote clients. A change to its alarm line, alarm count, enable
 * flag or mix setting schedules a push of all four values as one parameter message. Clients read
 * or write the same four values through GetValue and SetValue. The constructor subscribes to the
 * service, and the proxy uses that service for its whole life.
 */
using LANROTEC.Thick.Base.OBJ_INTERFACE;
using LANROTEC.Thick.Base.IService;
using FObjBase;
using static FObjBase.PollModule;
using System.Linq;
using System.ComponentModel;

namespace LANROTEC.Thick.Base.Server.OBJProxy
{
    public class ScanWarning_OBJProxy : FObj
    {
        private const int MARKNO_PUSH_PARAMS = 1;

        IScanWarningService mScanWarning = null;

        private int reasonlist_newcnt = 0;

        public ScanWarning_OBJProxy(int objsys_idx, IScanWarningService scanWarning)
            : base(objsys_idx)
        {
            this.ID = SCANWARNING_OBJ_INTERFACE.ID;

            mScanWarning = scanWarning;
            mScanWarning.PropertyChanged += new PropertyChangedEventHandler(mScanWarning_PropertyChanged);
        }
        void mScanWarning_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The four properties share one message, so a change to any of them pushes all four.
            if (e.PropertyName == "AlarmLine" || e.PropertyName == "AlarmCnt" || e.PropertyName == "Enable" || e.PropertyName == "Mix")
            {
                PollModule.Current.Poll_JustOnce(new PollHandler(delegate
                {
                    byte[] infodata = null;
                    // GetValue runs inside the poll task, so the pushed values are the ones
                    // current when the task runs.
                    GetValue(null, 0, SCANWARNING_OBJ_INTERFACE.GET_PARAMS, out infodata);
                    CurrObjSys.PushObjInfoEx(this, SCANWARNING_OBJ_INTERFACE.PUSH_PARAMS, infodata);
                }), this, MARKNO_PUSH_PARAMS);
            }
        }
        public override void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            switch (memid)
            {
                case SCANWARNING_OBJ_INTERFACE.GET_PARAMS:
                    {
                        var args = new SCANWARNING_OBJ_INTERFACE.Pack_Params();
                        args.alarmline = mScanWarning.AlarmLine;
                        args.alarmcnt = mScanWarning.AlarmCnt;
                        args.enable = mScanWarning.Enable;
                        args.mix = mScanWarning.Mix;
                        infodata = args.ToBytes();
                    }
                    break;
                default:
                    {
                        infodata = null;
                        break;
                    }
            }
        }

        public override void SetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case SCANWARNING_OBJ_INTERFACE.SET_PARAMS:
                    {
                        var args = new SCANWARNING_OBJ_INTERFACE.Pack_Params();
                        // A payload that fails to parse is dropped. Otherwise all four values are
                        // written before a single Apply.
                        if (!args.TryParse(infodata)) return;
                        mScanWarning.AlarmLine = args.alarmline;
                        mScanWarning.AlarmCnt = args.alarmcnt;
                        mScanWarning.Enable = args.enable;
                        mScanWarning.Mix = args.mix;
                        mScanWarning.Apply();
                    }
                    break;
                default:
                    {
                        break;
                    }
            }
        }
    }
}
