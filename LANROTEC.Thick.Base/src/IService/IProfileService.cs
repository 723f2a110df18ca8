/*
 * Per-product recipe values (target, alarm, compensation, shift, scan and data bolt ranges), plus
 * the stored-list operations inherited from IListParamService.
 */
using System.ComponentModel;

namespace LANROTEC.Thick.Base.IService
{
    public interface IProfileService : IListParamService, INotifyPropertyChanged
    {
        //持久化的数据
        string PName { set; get; }
        int Target { set; get; }
        int Alarm { set; get; }
        double Comp { set; get; }
        int Shift { set; get; }
        int BeginNo { set; get; }
        int EndNo { set; get; }
        int DataBeginNo { set; get; }
        int DataEndNo { set; get; }
    }
}
