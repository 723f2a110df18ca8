/*
 * Lets an object list which property names sync and which do not.
 */
using System.ComponentModel;

namespace LANROTEC.OBJComponents.IService
{
    public interface IPropertyOpt : INotifyPropertyChanged
    {
        string[] GetSyncPropNames();
        string[] GetNoSyncPropNames();
    }
}
