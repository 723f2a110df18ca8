/*
 * One user-placed bolt: its number and scan position, each change announced through
 * PropertyChanged.
 */
using System.ComponentModel;

namespace LANROTEC.Thick.Base.IService
{
    public interface ICustomBolt : INotifyPropertyChanged
    {
        int No { set; get; }
        int Position { set; get; }
    }
}
