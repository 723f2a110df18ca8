using Misc;
using System;
using System.ComponentModel;

namespace LANROTEC.Thick.Blowing.IService
{
    /// <summary>
    /// <para>任子加检测接口, 定义了任子加的参数和状态</para>
    /// </summary>
    public interface IBlowingDetect : INotifyPropertyChanged
    {
        #region 参数
        /// <summary>角度偏移</summary>
        /// <remark>对于某些情况, 角度偏差可能受激光偏离的影响, 而不是故障</remark>
        double RAngle { get; set; }
        /// <summary>两转位之间默认的转动时间</summary>
        /// <remark>在计算角速度的时候无法给出转动时间(小角度时, 需要较长的时间, 如300deg/s, 5deg需要16.7ms),
        ///         因此需要给出默认时间; 如果默认时间过长<paramref name="AccDecTime"/>过短
        ///         则跟踪速度过快, 易造成转动频繁报故障, 如果<paramref name="AccDecTime"/>不够则再次转动可能引起误差</remark>
        /// <remark>暂定50ms;即是速度较慢情况下, 多等待20ms, 可以做到频繁并稳定地跟踪</remark>
        TimeSpan DefaultRPeriod { get; set; }
        /// <summary>从静止到匀速旋转, 以及从匀速旋转到静止的加速/减速时间</summary>
        TimeSpan AccDecTime { get; set; }
        /// <summary>
        /// Each flag is applied to its own signal, 0 or 1.
        /// </summary>
        bool IsSign0Double { get; set; }
        bool IsSign1Double { get; set; }
        /// <summary>判定信号类型</summary>
        BlowingSignType SignType { get; set; }
        /// <summary>信号1超时时间</summary>
        TimeSpan LimitSignTime { get; set; }
        /// <summary>膜泡长度</summary>
        double FilmLength { get; set; }
        /// <summary>牵引辊周长</summary>
        double RollPerimeter { get; set; }
        /// <summary>信号边沿过滤器状态</summary>
        bool IsSignFilter { get; set; }
        /// <summary>信号缺失边沿计数模式状态</summary>
        bool IsLackSignMode { get; set; }

        #endregion
        #region 状态
        /// <summary>角度值 [25.7, 334.3) 正顺液逆</summary>
        /// <remark>从旋转到静止至少需要<see cref="DefaultRPeriod"/>的时间</remark>
        double Angle { get; }
        /// <summary>方向</summary>
        DIRECTION Direction { get; }
        /// <summary>转动计数(触发是一次转动, 取绝对值表示旋转次数, 取正负表示方向)</summary>
        int RotationCnt { get; }
        /// <summary>最后一次限位的编号</summary>
        /// <remark>0: 初始值; 1: 正限位; 2: 负限位; 3,4: 中间态，如果出现时, 表示与预期差距较大，需要检查</remark>
        int LastLimitNo { get; }
        /// <summary>经过的时间</summary>
        TimeSpan PastTime { get; }
        /// <summary>膜泡速度</summary>
        double FilmVelocity { get; }
        /// <summary>包含了停止位置的任子加调整周期</summary>
        TimeSpan RenZiJiaPeriod { get; }
        /// <summary>冷吹间隔时间</summary>
        TimeSpan SwapCoolTime { get; }
        /// <summary>第一个信号泡编号(自动计算时, 为-1)</summary>
        int FirstSignBM { get; }
        /// <summary>最后一个信号泡编号(自动计算时, 为-1)</summary>
        int LastSignBM { get; }
        #endregion
        #region 方法
        /// <summary>应用当前参数.设置产品参数后用</summary>
        void Apply();
        /// <summary>获取边沿列表(推荐只用于调试使用, 不然会导致计算变慢)</summary>
        /// <param name="AsyncDelegate">返回结果为<see cref="ValueTimeSpanList"/></param>
        void GetSignList(FObjBase.AsyncCBHandler AsyncDelegate, object AsyncState);
        #endregion
    }

    /// <summary>
    /// 判定信号类型
    /// </summary>
    public enum BlowingSignType
    {
        /// <summary>从1信号开始计算线速；下降沿判边坏信号</summary>
        /// <remark>单段DBP使用</remark>
        Short = 0,
        /// <summary>从1信号边沿到下一个1信号边沿；所有边沿均判为信号</summary>
        /// <remark>双BP，双DBP；对于单BP使用有问题</remark>
        Long = 1,
    }
}
