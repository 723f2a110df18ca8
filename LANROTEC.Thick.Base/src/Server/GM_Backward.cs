/*
 * Once the base start succeeds, moves the gauge toward its minimum position at the speed in
 * Velocity, which defaults to 5000. GM_Forward does the same toward the maximum.
 */
using System;

namespace LANROTEC.Thick.Base.Server
{
    public class GM_Backward:GM_Base
    {
        public UInt32 Velocity { get; set; }

        public GM_Backward(BriveNia.QuaviVo7 quavivo)
            : base(quavivo)
        {
            this.GMState = Base.Common.CTRL_STATE.BACKW;
            this.Velocity = 5000;
        }

        public override bool Start()
        {
            bool rtn = base.Start();
            if (!rtn)
                return false;
            // Only the velocity is given; the other five parameters are passed as uint.MaxValue.
            this.mQuaviVo.SetPosParam(Velocity, uint.MaxValue, uint.MaxValue, uint.MaxValue, uint.MaxValue, uint.MaxValue);
            this.mQuaviVo.RuntoMin();
            return true;
        }
    }
}
