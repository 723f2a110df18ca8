/*
 * Full bolt-map configuration with an explicit, observable list of bolt ranges and read-only
 * derived extents; bolts and border settings have separate Apply calls.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Misc;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.IService
{
    public interface IBoltMapService : INotifyPropertyChanged
    {
        int FirstBoltNo { set; get; }

        ObservableCollection<Range> Bolts {  get; }

        void Apply();

        int LastBoltNo { get; }
        int BoltInterval { get; }
        int BoltWidth { get; }
        int PosBegin { get; }
        int PosEnd { get; }

        BORDER_TYPE BorderType { get; set; }
        int BorderBoltNo_B { get; set; }
        int BorderBoltNo_E { get; set; }
        int Smooth { get; set; }

        void ApplyBorder();

        /// <summary>
        /// The handler receives only the sender, so listeners must query the service for whatever
        /// changed.
        /// </summary>
        event ActiveEventHandler ActiveEvent;
    }
}
