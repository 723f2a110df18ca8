/*
 * Once the base start has succeeded, halts the gauge motion through QuaviVo7.Stop, so entering
 * this mode stops the device.
 */
namespace LANROTEC.Thick.Base.Server
{
    public class GM_Stop:GM_Base
    {
        public GM_Stop(BriveNia.QuaviVo7 quavivo)
            : base(quavivo)
        {
            this.GMState = Base.Common.CTRL_STATE.STOP;
        }

        public override bool Start()
        {
            bool rtn = base.Start();
            if (!rtn)
                return false;
            this.mQuaviVo.Stop();
            return true;
        }
    }
}
