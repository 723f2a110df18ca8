/*
 * Simplified bolt-map settings: a uniform bolt width and count, smoothing and border handling,
 * committed by Apply and announced through property-change events.
 */
using System.ComponentModel;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.IService
{
    public interface IBoltMapEasy : INotifyPropertyChanged
    {
        int BoltWidth { set; get; }
        int BoltCnt { set; get; }

        int Smooth { set; get; }

        BORDER_TYPE BorderType { set; get; }
        int BorderBoltNo_B { set; get; }

        void Apply();
    }
}
