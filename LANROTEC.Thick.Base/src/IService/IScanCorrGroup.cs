/*
 * One scan-correction group: an average AD with separate forward and backward data lists.
 */
using System.ComponentModel;
using System.Collections.Generic;

namespace LANROTEC.Thick.Base.IService
{
    public interface IScanCorrGroup : INotifyPropertyChanged
    {
        int AvgAD { set; get; }
        List<int> ForwDatas { get; }
        List<int> BackwDatas { get; }
    }
}
