/*
 * Contract for a warning service: a settable Enable flag with change notice, a reset, and two
 * record buffers of warning history.
 */
using LANROTEC.OBJComponents.Common;
using System.ComponentModel;
using FObjBase;

namespace LANROTEC.OBJComponents.IService
{
    public interface IWarningService : INotifyPropertyChanged
    {
        bool Enable { get; set; }

        void Reset();

        /// <summary>
        /// Both buffers hold LanrotecData_WarningHistory records.
        /// </summary>
        IBuffer<LanrotecData_WarningHistory> ReasonList { get; }
        IBuffer<LanrotecData_WarningHistory> NewestList { get; }
    }
}
