/*
 * Shared contract for blowing clients: channel and bolt layout with an optional bolt map, Apply to
 * send settings, and a data event.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace LANROTEC.Thick.Blowing.IService
{
    public interface IBlowing : INotifyPropertyChanged
    {
        int ChannelCnt { get; set; }
        int BPC { get; set; }
        /// <summary>
        /// Get-only. The client computes it as ChannelCnt times BPC.
        /// </summary>
        int NBolts { get; }

        int OrgBoltNo { get; set; }
        bool IsUsedMap { get; set; }
        List<IService.BoltMapCell> Map { get; set; }

        void Apply();
        event RenZiJiaDataEventHandler DataEvent;
    }
}
