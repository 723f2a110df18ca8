/*
 * Declares the contracts a blowing-scan client exposes. IBlowing holds the channel and bolt counts
 * and the data event, and IBlowingScanService adds the scan parameters, the BM range, Apply and an
 * asynchronous buffer-list request. IBlowingDetect describes a separate set of sensor timings,
 * signal options and motion state. All three extend INotifyPropertyChanged so that bindings can
 * follow changes.
 */
using System;
using System.ComponentModel;
using LANROTEC.Thick.BlowingScan.IService;
using FObjBase;
using Misc;

namespace LANROTEC.Thick.BlowingScan.IService
{
    public interface IBlowingScanService :IBlowing, INotifyPropertyChanged
    {
        #region 参数
        int Smooth { get; set; }
        /// <summary>
        /// In BlowingScanServiceClient, the setters change only local state, and this call sends
        /// the parameters to the server.
        /// </summary>
        void Apply();
        int SensorWidth { get; set; }
        int SolveCnt { get; set; }
        #endregion
        int FirstBM { get; }
        int LastBM { get; }
        /// <summary>
        /// The result is not returned; it is delivered later through AsyncDelegate together with
        /// AsyncState.
        /// </summary>
        void GetBufList(AsyncCBHandler AsyncDelegate, object AsyncState);
    }

    public enum BlowingSignType
    {
        Short,
        Long,
    }
    public interface IBlowingDetect : INotifyPropertyChanged
    {
        #region 传感器参数
        double RAngle { get; set; }
        TimeSpan DefaultRPeriod { get; set; }
        TimeSpan AccDecTime { get; set; } //注：充当退磁时间（滚筒在某两个测点之间的运动时间）
        bool IsSign0Double { get; set; }
        bool IsSign1Double { get; set; }
        BlowingSignType SignType { get; set; } //注：充当信号类型，长时间宽度信号，短时间宽度信号
        TimeSpan LimitSignTime { get; set; }

        double FilmLength { get; set; } //一卷料的长度
        double RollPerimeter { get; set; } //滚筒周长       
        bool IsSignFilter { get; set; } //滤波
        #endregion
        double Angle { get; }
        Misc.DIRECTION Direction { get; }
        int RotationCnt { get; }
        int LastLimitNo { get; } // 最后限位点编号
        TimeSpan PastTime { get; }
        double FilmVelocity { get; }

        TimeSpan RenZiJiaPeriod { get; }
        TimeSpan SwapCoolTime { get; } //注：姑且当做退磁时间，滚筒正反转运动一个周期的时间
        int FirstSignBM { get; }
        int LastSignBM { get; }

        void Apply();
        void GetSignList(AsyncCBHandler AsyncDelegate, object AsyncState);
    }
    public interface IBlowing : INotifyPropertyChanged
    {
        int ChannelCnt { get; set; }
        int BPC { get; set; }
        /// <summary>
        /// Read-only because it is derived; the client computes it as ChannelCnt × BPC.
        /// </summary>
        int NBolts { get; }
        int OrgBoltNo { get; set; }

        event RenZiJiaDataEventHandler DataEvent;
    }
}
