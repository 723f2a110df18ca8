using System;

namespace LANROTEC.ControlLibrary
{
    public interface IGraphBase { }
    public interface IGraphBase2 { }
    public interface IGraphRange { }
    public interface IGraphScanCircular { }

    /// <summary>
    /// What GraphRange draws. CTRLLMT is the old name of All (the avg with its 2σ control limits).
    /// </summary>
    public enum GraphRangeType { All, Avg, Sigma2, CTRLLMT = All }

    /// <summary>
    /// The X axis of GraphRange: point index or time. INDEX is the old name of Index.
    /// </summary>
    public enum GraphRangeXAxisType { Index, Time, INDEX = Index }

    /// <summary>
    /// One point of GraphRange: the average and sigma of a frame, its time, and whether the
    /// frame was under control.
    /// </summary>
    public class GraphRangeData
    {
        public int Avg { get; set; }
        public int Sigma { get; set; }
        public DateTime Time { get; set; }
        public bool InCtrl { get; set; }
    }

    /// <summary>
    /// One bolt of GraphScan4: average and sigma.
    /// </summary>
    public class GraphScan4Data
    {
        public int Avg { get; set; }
        public int Sigma { get; set; }
    }
}
