using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;
using LANROTEC.Thick.Base.Common;

namespace ThickTcpUiInWindow
{
    public partial class Window_HistoryScan2
    {
        /// <summary>
        /// The scan's Y axis spans the target (or the scan's own average with IsAutoTarget) plus
        /// or minus three alarms, times YRangePercent; values are in hundredths.
        /// </summary>
        private void UpdateScan_AxisY(LanrotecData_ScanHistory fd)
        {
            double target = (IsAutoTarget ? Misc.MyMath.Avg(fd.Data) : fd.Target) / 100d;
            // A percent alarm is in hundredths of a percent of the target, as in UpdateScan.
            double alarm = IsPercent ? target * fd.Alarm / 100d / 100d : fd.Alarm / 100d;
            SetAxisY(chart_scan.ChartAreas["Default"].AxisY, target, alarm * 3 * YRangePercent);
        }

        /// <summary>
        /// The per-bolt average band spans the latest scan's target plus or minus three alarms.
        /// </summary>
        private void UpdateConvolution_AxisY(LanrotecData_ScanHistory fd)
        {
            SetAxisY(chart_convolution.ChartAreas["Convolution"].AxisY, fd.Target / 100d, fd.Alarm * 3 / 100d);
        }

        static void SetAxisY(Axis axis, double center, double range)
        {
            // A zero alarm would give an empty range.
            if (range <= 0)
                range = 1;
            axis.Minimum = center - range;
            axis.Maximum = center + range;
        }

        /// <summary>
        /// Temperature AD (SampleAD[0]) and sample AD (SampleAD[1]) of each scan, thinned by the
        /// same step as the trend so the two plots line up.
        /// </summary>
        private void UpdateSampleAD(List<LanrotecData_ScanHistory> datas)
        {
            Series tempSeries = chart_trend.Series["TempAD"];
            Series sampleSeries = chart_trend.Series["SampleAD"];
            tempSeries.Points.Clear();
            sampleSeries.Points.Clear();
            int step = datas.Count / TotalPointCnt;
            if (step < 1)
                step = 1;
            for (int i = 0; i < datas.Count; i += step)
            {
                tempSeries.Points.AddY(datas[i].SampleAD[0]);
                sampleSeries.Points.AddY(datas[i].SampleAD[1]);
                tempSeries.Points.Last().AxisLabel = datas[i].Time.ToString("HH:mm");
            }
        }
    }
}
