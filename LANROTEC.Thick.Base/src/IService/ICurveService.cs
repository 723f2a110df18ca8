/*
 * Calibration-curve settings and the curve cell list, with AD2Value turning a raw AD reading into
 * an integer thickness through the current curve.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.IService
{
    public interface ICurveService : INotifyPropertyChanged
    {
        //定标曲线的矫正方式
        CurveCorrectWay CorrectWay { get; set; }

        //定标曲线样式
        CurveType Flag { get; set; }
        ObservableCollection<CurveCell> Curves { get;}

        void Apply();

        //厚度计算函数
        int AD2Value(int ad, AD2ValueFlag flag);
    }
}
