/*
 * Serves a gauge service to remote clients through two calls. P1_START starts it with no
 * arguments, and P2_START parses an order and a target position and starts it with them. Payloads
 * that fail to parse are dropped, and other call numbers do nothing.
 */
using LANROTEC.Thick.Base.OBJ_INTERFACE;
using LANROTEC.Thick.Base.IService;
using FObjBase;
using static FObjBase.PollModule;
using System.Linq;

namespace LANROTEC.Thick.Base.Server.OBJProxy
{
    public class TDGage_OBJProxy : FObj
    {
        ITDGageService mGage = null;
        public TDGage_OBJProxy(int objsys_idx, ITDGageService gage)
            : base(objsys_idx)
        {
            this.ID = TDGAGE_OBJ_INTERFACE.ID;
            mGage = gage;
        }

        public override void CallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
            switch (funcid)
            {
                case TDGAGE_OBJ_INTERFACE.P1_START:
                    mGage.StartP1();
                    break;
                case TDGAGE_OBJ_INTERFACE.P2_START:
                    {
                        var args = new TDGAGE_OBJ_INTERFACE.Pack_CallStart2();
                        if (!args.TryParse(infodata)) return;

                        mGage.StartP2(args.order, args.targetpos);
                    }
                    break;

            }
        }
    }
}
