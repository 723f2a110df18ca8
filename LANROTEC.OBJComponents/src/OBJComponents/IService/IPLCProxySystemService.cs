/*
 * Contract for a PLC proxy: link state with change notice, the object-name map, and plan requests
 * that are set once and then fed by ID.
 */
using LANROTEC.OBJComponents.Common;
using System.Collections.Generic;
using System.ComponentModel;


namespace LANROTEC.OBJComponents.IService
{
    public interface IPLCProxySystemService : INotifyPropertyChanged
    {
        bool IsConnectedWithPLC { get; }

        Dictionary<string, INotifyPropertyChanged> ObjNames { get; }

        void SetPlan(string objname, IEnumerable<string> propertynames, long planID);

        void FeedPlan(long planID);
    }
}
