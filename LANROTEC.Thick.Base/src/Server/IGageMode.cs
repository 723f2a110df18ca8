/*
 * A gauge mode that can be started and stopped, reporting its controller state and running flag;
 * Start returns a bool.
 */
using System.ComponentModel;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.Server
{
    public interface IGageMode : INotifyPropertyChanged
    {
        CTRL_STATE GMState { get; }
        bool IsRunning { get; }

        bool Start();
        void Stop();
    }
}
