/*
 * Contract for a heat buffer service with property-change notification. Writable thresholds,
 * stable ranges, a heat effect curve and local Kp settings sit beside read-only AutoONo results
 * and current stability figures. Apply submits the settings, and heats data and per-bolt records
 * are fetched through callbacks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using LANROTEC.FeedbackRenZiJia.Common;
using FObjBase;

namespace LANROTEC.FeedbackRenZiJia.IService
{
    public interface IHeatBuf : INotifyPropertyChanged
    {
        List<int> HeatEffectCurve { get; set; }
        int StableRange { get; set; }
		int StableRange0 { get; set; }
        double ThresholdR { get; set; }
        int ThresholdMaxMin { get; set; }
        int ThresholdSigmaMax { get; set; }

        bool IsUsedLocalKp { get; set; }
        double LocalKp { get; set; }
            
        TimeSpan Delay { get; }

        bool IsIntoAutoONo { get; }
        EAutoONoResult AutoONoResult { get; }
        int BestOrgBoltNo { get; }
        double BestKp { get; }
        double MaxR { get; }
        double MaxMin { get; }


        /// <summary>
        /// Uses STABILITY, in which negative values are error states, zero is idle and positive
        /// values are correlation results.
        /// </summary>
        STABILITY Stability { get; }
        double CurrR { get; }
        double Curr2Sigma { get; }
        DateTime CurrTime { get; }

        Misc.DIRECTION CurrDirection { get; }
        double CurrBreakUp { get; }
        int LastBM { get; }
        int FirstBM { get; }
        bool[] BoltIsStable { get; }
        
        void Apply();
        /// <summary>
        /// Takes a bookmark, like ISnapShotBuf.Get, and reports through the same callback pattern.
        /// </summary>
        void GetHeatsData(int bookmark, AsyncCBHandler AsyncDelegate, object AsyncState);
        
        void ClearBoltHeat();
        void GetBoltHeatRecord(int no, AsyncCBHandler AsyncDelegate, object AsyncState);
    }
}
