/*
 * Coating segment measurement settings, with separate Apply calls for general settings and for the
 * segment profile, plus recent history records and the latest one.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.IService
{
    public interface ICoatingSegmentService : INotifyPropertyChanged
    {
        bool Enable { set; get; }
        bool EnSave { set; get; }
        int SaveCnt { set; get; }//历史数据的存储数量
        int RecentCnt { set; get; }//LED屏和界面上的显示数量
        int InIdxOfVSide { set; get; }
        double WarningTol_Total { set; get; }
        double WarningTol_Distance { set; get; }

        void Apply();

        CoatingSegmentProfile Profile { get; }
        void ProfileApply();

        /// <summary>
        /// Observable, so bound views update as records change; RecentCnt above sets how many are
        /// shown.
        /// </summary>
        ObservableCollection<LanrotecData_CoatingSegmentHistory> Recent { get; }
        LanrotecData_CoatingSegmentHistory Last { get; }

    }
}
