/*
 * Machine-level initial parameters: measuring width, sensor lag, encoder scales, film speed
 * source, data-valid source, and motion velocities and times. They are committed together by Apply
 * and announced through PropertyChanged.
 */
using System.ComponentModel;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.IService
{
    public interface IInitParamService : INotifyPropertyChanged
    {
        int PosLength { set; get; } //测量的物理宽度
        int ADLag { set; get; } //AD Time lag (us) 传感器静态响应时间
        
        //外部计算得到的数据位置
        int PosOfGrid { get; }

        int AutoOrgInterval { set; get; }

        double Encoder1_mmpp { set; get; }
        double Speed1Scale { set; get; }
        /// <summary>
        /// Chooses between the EN2 encoder and the ROUND source for product speed, as FilmVSRC
        /// defines.
        /// </summary>
        FilmVSRC FilmVSrc { set; get; }
        int FilmVThreshold { set; get; }
        
        //精确边界自动校正的相关参数属性
        double Encoder2_mmpp { set; get; }
        float Encoder2_comp{ set; get; }
        double MmOfR { set; get; }

        // 1. 专职数据有效信号
        DATAVALIDSRC DataValidSrc { set; get; }

        //自动过边界量设置为有效
        bool AutoF1F3 { set; get; }
        //根据正反扫描的速度来计算一个扫描的螺栓延迟量，通知PLC方面的处理。
        int ReStartDelay { set; get; }

        bool HasProfileSample { set; get; }
        bool HasHold { set; get; }

        /// <summary>
        /// Velocity and time settings are unsigned, so negative values cannot be stored.
        /// </summary>
        uint VScan { set; get; }
        uint VJOG { set; get; }
        uint VAccuracy { set; get; }
        uint SVelocity { set; get; }
        uint ATime { set; get; }
        uint DTime { set; get; }
        uint HVelocity1 { set; get; }
        uint HVelocity2 { set; get; }

        void Apply();
    }
}
