/*
 * Contract for the fixed-type blowing client, covering calibration range and results, EPC sampling
 * settings and state, and calls to calibrate and to start or stop sampling.
 */
using System;
using System.ComponentModel;

namespace LANROTEC.Thick.Blowing.IService
{
    public interface IBlowingFixService : IBlowing, INotifyPropertyChanged
    {
        /// <summary>膜体长度有效范围，单位:m</summary>
        /// <remark>意义: 膜体长度 ＞ 牵引辊周长 + ±FLRange</remark>
        double FLRange { get; set; }
        /// <summary>标定状态</summary>
        string CalState { get; }
        /// <summary>最大光电相关度</summary>
        double MaxR { get; }
        /// <summary>最大光电相关度时运行的长度</summary>
        double MaxRFilmLength { get; }

        /// <summary>点动旋转自锁</summary>
        bool IsBtnSelfHold { get; set; }

        RenZiJiaFixEPCType EPCType { get; set; }

        /// <summary>
        /// Sampling duration and repeat interval, which the client defaults to 2 s and 45 min.
        /// </summary>
        TimeSpan SampleConsume { get; set; }
        TimeSpan SampleInterval { get; set; }
        /// <summary>采样完成倒计时</summary>
        TimeSpan SampleTimer { get; }
        /// <summary>边坏检查等待时间</summary>
        TimeSpan BackEdgeWait { get; set; }
        /// <summary>上一次采样AD</summary>
        int SampleAD { get; }
        /// <summary>EPC采样运行状态</summary>
        bool EPCIsRunning { get; }


        /// <summary>计算最大光电相关度</summary>
        void CalFilmLength();

        /// <summary>
        /// One-way commands, with the running state read back through EPCIsRunning.
        /// </summary>
        void EPCStart();
        void EPCStop();
    }
    /// <summary>
    /// The EPC device type carried in the EPC pack, with Null as zero.
    /// </summary>
    public enum RenZiJiaFixEPCType
    {
        Null = 0,
        EPCA10 = 1,
    }
}
