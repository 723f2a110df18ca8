/*
 * Warning prediction settings with a reason history and white and black lists of integers; Apply
 * commits edits, while Reset separately clears leftover results.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.IService
{
    public interface IWarningService : INotifyPropertyChanged
    {
        //持久化的数据，第二层持久化
        int OutIdxOfWarning { set; get; } //扫描器对哪一侧进行报警预测
        int Duration { set; get; }

        bool Enable { set; get; }
        bool EnSave { set; get; }

        ObservableCollection<LanrotecData_WarningHistory> ReasonList { get; }
        ObservableCollection<int> WhiteList { get; }
        ObservableCollection<int> BlackList { get; }

        //修改之后进行的操作
        void Apply();

        //重置报警残留数据，主要是报警结果
        void Reset();
    }
}
