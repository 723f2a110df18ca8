/*
 * Scan warning settings: an alarm line, an alarm count and a Mix value, switched on by Enable and
 * committed through Apply.
 */
using System.ComponentModel;

namespace LANROTEC.Thick.Base.IService
{
    public interface IScanWarningService : INotifyPropertyChanged
    {
        bool Enable { set; get; }   
        double AlarmLine { set; get; }
        int AlarmCnt { set; get; }
        int Mix { set; get; }

        void Apply();
    }
}
