/*
 * Read-only live snapshot of the gauge: current thickness, position and bolt, AD readings, I/O
 * status words, controller state and connection, plus the active product's target, alarm and bolt
 * ranges. Every member is get-only, so consumers follow it through PropertyChanged rather than
 * writing to it.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Misc;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.IService
{
    public interface IDynAreaService : INotifyPropertyChanged
    {
        int Thick { get; }
        int Position { get; }
        int BoltIndex { get; }
        int BoltNo { get; }
        int AD { get; }
        int ADMax { get; }
        ObservableCollection<int> OrgAD { get; }
        ObservableCollection<int> SampleAD { get; }
        bool TempState { get; }
        bool DataValid { get; }
        int RollDown { get; }
        DIRECTION Direction { get; }
        CTRL_STATE ControllerState { get; }
        /// <summary>
        /// Raw 16-bit input and output status words; individual bits carry signals, such as the
        /// input bit 5 that DATAVALIDSRC names as a data-valid source.
        /// </summary>
        UInt16 IStatus { get; }
        UInt16 OStatus { get; }
        int Hrs { get; }
        string Version { get; }
        /// <summary>
        /// Tells whether the QUAVIVO controller is connected; readings may be stale while it is
        /// disconnected.
        /// </summary>
        bool QUAVIVOIsConnect { get; }
        bool SecuteLock { get; }
        string ProductName { get; }
        int Target { get; }
        int Alarm { get; }
        int YRange { get; }
        double Comp { get; }
        int Shift { get; }
        int DataBoltNoBegin { get; }
        int DataBoltNoEnd { get; }
        int ScanBoltNoBegin { get; }
        int ScanBoltNoEnd { get; }
        int NBolts { get; }
        int FirstBoltNo { get; }
    }
}
