/*
 * Settings for building a bolt layout from a position length, bolt width, first number and count,
 * plus a live list of hand-placed bolts, all announcing changes.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace LANROTEC.Thick.Base.IService
{
    public interface IBoltCreateInfoService : INotifyPropertyChanged
    {
        int PosLength { set; get; }
        int BoltWidth { set; get; }
        int BoltNo1st { set; get; }
        int BoltsCnt { set; get; }
        ObservableCollection<ICustomBolt> Custom {  get; }
    }
}
