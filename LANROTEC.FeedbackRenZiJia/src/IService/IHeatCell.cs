/*
 * Contract that HeatCellServiceClient implements: seven writable settings, read-only heat arrays
 * and status, Apply to send the settings, and single-call commands for offsets, pre-heats,
 * calculation and smoothing.
 */
using System.ComponentModel;
using LANROTEC.FeedbackRenZiJia.Common;


namespace LANROTEC.FeedbackRenZiJia.IService
{
    public interface IHeatCell : INotifyPropertyChanged
    {
        double Kp { get; set; }
        bool IsAutoONo { get; set; }
        double AutoONoKp { get; set; }
        double ThresholdHeatSigma { get; set; }
        bool IsForbidUpDown { get; set; }
        int CtrlLine { get; set; }
        bool IsBreakUpMode { get; set; }

        /// <summary>
        /// Read-only here; the client fills these from pushed frames.
        /// </summary>
        int[] ThickPercents { get; }
        int[] Heats { get; }
        int[] Offsets { get; }
        int[] PreHeats { get; }
        double MaxHeatSigma { get; }
        bool IsInAutoONo { get; }

        void Apply();

        void ModifyOffset(int idx, int change);
        void ModifyBase(int change);
        void ClearOffsets();
        void ClearPreHeats();
        void Cal();
        void Smooth();
        void HeatApply();
    }
}
