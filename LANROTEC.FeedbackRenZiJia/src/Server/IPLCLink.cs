/*
 * Contract for a PLC link with change notification: channel count, per-channel heat writes and
 * current reads, update counters, power and fan status, and error codes.
 */
using System.ComponentModel;


namespace LANROTEC.FeedbackRenZiJia.Server
{
    public interface IPLCLink : INotifyPropertyChanged
    { 
        ushort ChannelCnt { get; set;}
        ushort HeatUpdate { get; set;}
        void SetHeat(int idx, ushort value);
        bool HasElectricity { get; }
        bool HasFan { get; }

        ushort CurrUpdate { get; }


        ushort GetCurr(int idx);

        int Errno { get; set; }
        int RetCode { get; set; }
    }
}
