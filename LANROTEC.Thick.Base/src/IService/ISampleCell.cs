/*
 * One calibration sample: enable and check-only flags, original and current AD, its position and
 * its sample value.
 */
using System.ComponentModel;

namespace LANROTEC.Thick.Base.IService
{
    public interface ISampleCell : INotifyPropertyChanged
    {
        bool Enable { set; get; }
        bool JustForCheck { set; get; }
        int OrgAD { get; set; }
        int Position { get; set; }
        int AD { get; set; }
        int SampleValue { get; set; }
    }
}
