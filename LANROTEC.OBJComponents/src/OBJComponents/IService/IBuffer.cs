/*
 * Contract for a record buffer: NewestID, Count and a settable Capacity with change notice,
 * BufferChanged events, a reset, and two record reads that report through callbacks.
 */
using LANROTEC.OBJComponents.Common;
using System.ComponentModel;
using FObjBase;

namespace LANROTEC.OBJComponents.IService
{
    public interface IBuffer<T> : INotifyBufferChanged<T>, INotifyPropertyChanged
    {
        int NewestID { get; }
        int Count { get; }
        int Capacity { get; set; }

        void Reset();
        void GetRecord(int last_id, int count, AsyncCBHandler asyncCB, object asyncContext);
        void GetRecord(int count, AsyncCBHandler asyncCB, object asyncContext);
    }
}
