namespace LANROTEC.Thick.Base.Common
{
    /// <summary>
    /// Controller states reported by the gauge; FIX is pinned to zero and the rest follow in
    /// declaration order, so inserting a member shifts every later value.
    /// </summary>
    public enum CTRL_STATE
    {
        //工作模式：
        //静止
        FIX = 0,

        //原点复归
        ORG,
        //正向扫描
        SCAN,
        //快进
        FORW,
        //快退
        BACKW,
        //前进 or 后退时：按下停止 -> 立即停止 -> 停止状态
        //正在两头扫描时：按下停止 -> 等当前扫描完成之后 -> 原点复归
        STOP,
        //紧急停止
        EMGS,
        /// <summary>
        /// Sits between EMGS and FIXEXT; moving it changes its numeric value and every later one.
        /// </summary>
        CORR,
        //取样
        FIXEXT,
        //取得样板
        GETSAMPLE,

        //执行   
        RUNNING,

        //断开连接
        DISCONNECTED,

        //GageMode
        GAGEINFO,

        //暂停
        PAUSE,

        //自动扫描
        AUTOSCAN,

        //同步
        SYNC
    }
}
