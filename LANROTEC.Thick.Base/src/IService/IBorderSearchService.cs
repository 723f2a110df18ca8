/*
 * Edge detection over scan data: it exposes the valid range, the backward and forward border
 * ranges and the raw data array, with tuning values committed by Apply.
 */
using System;
using System.ComponentModel;
using Misc;

namespace LANROTEC.Thick.Base.IService
{
    public interface IBorderSearchService : INotifyPropertyChanged
    {
        bool Enable { set; get; }
        bool IsBreakDetect { set; get; }
        
        Range Valid { get; }
        Range Border_Backw { get; }
        Range Border_Forw { get; }

        int Width { get; } //有效数据的宽度（分辨率）
        int Mid { get; } //有效阀值的中位

        bool TempADBySet { set; get; }
        int TempAD { set; get; }
        int TempRange { set; get; }
        int N { set; get; }
        int SensorWidth { set; get; }
        int N2 { set; get; } //附件边界应当内移的螺栓数
        int N3 { set; get; } //边界信息显示需要延伸的数量


        int[] Datas { get; }

        void Apply();
    }
}
