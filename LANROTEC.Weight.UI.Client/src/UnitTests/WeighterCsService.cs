/*
 * Holds one accessory record and an observable list of weighers. Both properties are get-only, so
 * only their contents change.
 */
using System.Collections.ObjectModel;

namespace LANROTEC.Weight.UI.Client.UnitTests
{
    public class WeighterCsService
    {
        public Common.WeighterAccessory Accessory { get; }
            = new Common.WeighterAccessory();

        public ObservableCollection<Common.WeighterC> Items { get; }
            = new ObservableCollection<Common.WeighterC>();
    }
}
