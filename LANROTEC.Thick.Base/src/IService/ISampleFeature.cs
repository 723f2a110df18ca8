/*
 * A start-to-end position window with its scan data, a relevancy value and an offset, plus an
 * enable flag.
 */
using System.ComponentModel;

namespace LANROTEC.Thick.Base.IService
{
    public interface ISampleFeature : INotifyPropertyChanged
    {
        bool Enable { set; get; }
        int StartPos {  set; get; }
        int EndPos { set; get; }
        double MaxRelevancy { set; get; }
        int MaxOffset {  set; get; }
        int[] ScanData { set; get; }
    }
}
