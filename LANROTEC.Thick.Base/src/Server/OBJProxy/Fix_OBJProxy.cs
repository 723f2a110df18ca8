/*
 * Forwards the fix service's time-grid events to remote clients: the constructor subscribes a
 * handler, and the handler serializes each event's arguments and pushes them as PUSH_TIMEGRID.
 */
using FObjBase;
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.Common;
using static LANROTEC.Thick.Base.OBJ_INTERFACE.FIX_OBJ_INTERFACE;


namespace LANROTEC.Thick.Base.Server.OBJProxy
{
    public class Fix_OBJProxy : FObj
    {
        IFixService mFix;
        public Fix_OBJProxy(int objsys_idx,IFixService fix)
            : base(objsys_idx)
        {
            this.ID = OBJ_INTERFACE.FIX_OBJ_INTERFACE.ID; 
            this.mFix = fix;
            // Every time-grid event raised from here on produces one push, built from that event's
            // bytes.
            this.mFix.RegistTimeGridEvent(GM_Fix_TimeGridEvent);
             
        }
        void GM_Fix_TimeGridEvent(object sender, TimeGridEventArgs e)
        {
            CurrObjSys.PushObjInfoEx(this, PUSH_TIMEGRID, e.ToBytes());
        }

    }
}
