namespace LANROTEC.Thick.Base.Common
{
    //测量模式
    public enum GAGE_TYPE
    {
        /// <summary>
        /// Measuring mode; Sync needs sensors on both sides measuring together.
        /// </summary>
        Normal,         //正常测量模式 
        BlowingFix,     //吹扫-厚度固定
        BlowingScan,    //吹扫-范围固定
        Sync,           //两侧传感器同步测量
        BLOWING = BlowingFix
    }
}
