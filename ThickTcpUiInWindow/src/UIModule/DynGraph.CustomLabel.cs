using System.Drawing;
using System.Windows.Forms.DataVisualization.Charting;

namespace ThickTcpUiInWindow.UIModule
{
    public partial class FixGraph
    {
        /// <summary>
        /// A label at p in the colour c, with its grid tick; in percent mode it shows the offset
        /// from the axis centre (the target) in percent, as GraphScan's labels do.
        /// </summary>
        void SetCustomLabel(Axis axis, double p, GridTickTypes gt, Color c, bool ispercent, string message)
        {
            double d = axis.Maximum - axis.Minimum;
            double c0 = (axis.Maximum + axis.Minimum) / 2;
            string text = ispercent && p != c0 ? ((p - c0) / c0 * 100).ToString("N1") + "%" : p.ToString("N1");
            CustomLabel label = axis.CustomLabels.Add(p + d / 2, p - d / 2, string.IsNullOrEmpty(message) ? text : message + " " + text);
            label.GridTicks = gt;
            label.ForeColor = c;
        }
    }
}
