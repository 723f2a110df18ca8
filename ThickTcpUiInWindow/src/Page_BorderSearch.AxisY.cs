using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;
using Misc;

namespace ThickTcpUiInWindow
{
    public partial class Page_BorderSearch
    {
        /// <summary>
        /// The Y axis spans the valid samples with a tenth of their spread above and below; with
        /// no valid sample it is left as it is.
        /// </summary>
        private void UpdateY()
        {
            int[] valid = mBorderSearchService.Datas.Where(d => MyBase.ISVALIDATA(d)).ToArray();
            if (valid.Length == 0)
                return;
            int min = valid.Min();
            int max = valid.Max();
            int margin = (max - min) / 10 + 1;
            Axis axis = chart1.ChartAreas[0].AxisY;
            axis.Minimum = min - margin;
            axis.Maximum = max + margin;
        }
    }
}
