/*
 * Outlier-rejection settings committed by Apply; the filtered, rejected and sigma data arrays are
 * exposed beside the grid position, length and target.
 */
using System.ComponentModel;

namespace LANROTEC.Thick.Base.IService
{
    public interface IRejectService : INotifyPropertyChanged
    {
        bool Enable { set; get; }
        double ThresholdRatio { set; get; }
        bool IsPercent { set; get; }
        double PSigma { set; get; }
        int Sigma { set; get; }
        int Range1 { set; get; }
        int Range2 { set; get; }

        int[] FilterDatas { get; }
        int[] RejectDatas { get; }
        int[] SigmaDatas { get; }

        //外部计算得到的数据位置
        int PosOfGrid { get; }
        int PosLen { get; }

        int Target { get; }

        void Apply();
    }
}
