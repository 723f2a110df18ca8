namespace LANROTEC.Thick.Base.Common
{
    /// <summary>
    /// 状态
    /// </summary>
    public enum AREA_STATUS
    {
        /// <summary>
        /// Members take implicit values from their position, 0 to 6; inserting one shifts every
        /// member after it.
        /// </summary>
        NOTLOAD,//未初始化
        RDERR,
        NOTVALID,//内存空
        WRERR,//回写错误
        VALID, //数据有效
        VALID_DIRTY,//数据有更改需要回写
        VALID_WRERR
    }
    /// <summary>
    /// 错误
    /// </summary>
    public enum AREA_ERR
    {
        NO_ERR,
        DUP_ACCESS,//重复调用
        ERR_ACCESS,
        OK = NO_ERR, ERR_CONFIRM = DUP_ACCESS
    }

    /// <summary>
    /// By position, Revised = 0 and NoRevised = 1.
    /// </summary>
    public enum AD2ValueFlag
    {
        Revised,
        NoRevised,
        USESAMPLE = Revised, RevisedAD = Revised, NOUSESAMPLE = NoRevised, OrgAD = NoRevised
    }

    /// <summary>
    /// 板坯边界类型
    /// </summary>
    public enum BORDER_TYPE
    {
        /// <summary>
        /// 无边界
        /// </summary>
        Null = 0,
        /// <summary>
        /// 有头有尾
        /// </summary>
        BeginEnd,
        /// <summary>
        /// 只有头
        /// </summary>
        Begin,
        /// <summary>
        /// 只有尾
        /// </summary>
        End,
        /// <summary>
        /// 无头无尾？
        /// </summary>
        Mid
    }

}
