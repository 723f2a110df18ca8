/*
 * Moves the drive to one position: Start(pos) runs the base checks, sets Velocity with the other
 * position parameters at uint.MaxValue, then calls Runto. The parameterless Start targets position
 * 1000.
 */
using BriveNia;

namespace LANROTEC.Thick.Base.Server
{
	/// <summary>
	/// Goto :  找到测试点 
	/// </summary>
    public class GM_Goto : GM_Base
    {
        public uint Velocity { get; set; }
        public GM_Goto(QuaviVo7 quavivo) : base(quavivo)
        {
            GMState = Common.CTRL_STATE.RUNNING;
            Velocity = 5000;
        }
        public override bool Start()
        {
            return Start(1000);
        }
        public bool Start(int pos)
        {
            bool re = base.Start();
            if (!re) return false;

            mQuaviVo.SetPosParam(Velocity, uint.MaxValue, uint.MaxValue, uint.MaxValue, uint.MaxValue, uint.MaxValue);
            mQuaviVo.Runto(pos);
            return true;
        }
    }

}
