/*
 * Declares a change-notifying service contract that exposes the weigher items, an accessory, a PLC
 * proxy, flow settings, and item and bin counts.
 */
using LANROTEC.OBJComponents.IService;
using LANROTEC.Weight.Common;
using System.Collections.ObjectModel;
using System.ComponentModel;
namespace LANROTEC.Weight.IService
{
    public interface IWeightSystemService:INotifyPropertyChanged
    {
        WeighterAccessory Accessory { get; }
        ObservableCollection<WeighterC> Items { get; }
        IPLCProxySystemService PLCos { get; }
        /// <summary>
        /// The two flow settings are the only properties callers can set; every other member has
        /// only a getter.
        /// </summary>
        int FlowListSize { get; set; }
        int FlowInterval { get; set; }
        int ItemsCnt { get; }
        int[] BinCnts { get; }
    }
}
