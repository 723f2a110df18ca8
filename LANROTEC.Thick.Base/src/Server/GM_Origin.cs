/*
 * Once the base start has succeeded, sends the gauge to its origin through QuaviVo7.Origin.
 */
namespace LANROTEC.Thick.Base.Server
{
    public class GM_Origin:GM_Base
    {
        public GM_Origin(BriveNia.QuaviVo7 quavivo)
            : base(quavivo)
        {
            this.GMState = Base.Common.CTRL_STATE.ORG;
        }

        public override bool Start()
        {
            bool rtn = base.Start();
            if (!rtn)
                return false;
            this.mQuaviVo.Origin();
            return true;
        }
    }
}
