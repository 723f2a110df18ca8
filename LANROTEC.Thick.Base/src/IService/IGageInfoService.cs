/*
 * Runs a gauge information pass that fills forward and backward data lists, with progress and
 * completion flags; Start returns a bool and Stop ends the run.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace LANROTEC.Thick.Base.IService
{
    public interface IGageInfoService : INotifyPropertyChanged
    {
        int PosLen { get; }
        int PosOfGrid { get; }
        List<int> ForwData { get; }
        List<int> BackwData { get; }
        bool DataOK { get; }
        int Progress { get; }
        bool IsRunning { get; }

        bool Start();
        void Stop();
    }
}
