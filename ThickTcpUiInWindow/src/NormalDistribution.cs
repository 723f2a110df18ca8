/*
 * Fits a normal curve to sample data and plots it on a WinForms chart. Paint runs the chain:
 * GetMostPrecision finds the most decimal places in the samples, and ZoomMultiple turns that into
 * an X step size and a rounding precision. XBAR and CalculateSigma give the mean and standard
 * deviation, then density points are generated between mean ±6 sigma and the axes are fitted,
 * widened to reach mean ±3 sigma. AddStripLine and ResetAxisBySampleData are separate chart
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;

namespace ThickTcpUiInWindow
{
    class NormalDistribution
    {

        /// <summary>
        /// Returns the most digits after a '.' in any sample's string form. For example, 2.125
        /// gives "2.125", of length 5 with '.' at index 1, so 3. Null or empty input gives 0.
        /// </summary>
        public static int GetMostPrecision(List<double> sampleData)
        {
            if (sampleData == null || sampleData.Count == 0)
            {
                return 0;
            }
            int resultPrecision = 0;
            int sepaPrecision = 0;
           
            foreach (Double item in sampleData)
            {
                string strItem = Math.Abs(item).ToString();
                int strLen = strItem.Length;
                int sepaIndex = strItem.IndexOf(".");
                // A value without '.' keeps the previous item's count in sepaPrecision, which
                // never exceeds the maximum already recorded.
                if (sepaIndex > 0)
                {
                    sepaPrecision = strLen - (sepaIndex + 1);
                }
                if (sepaPrecision > resultPrecision)
                {
                    resultPrecision = sepaPrecision;
                }
            }


            return resultPrecision;
        }

        /// <summary>
        /// return the double vlaue that is used to zoom data
        /// </summary>
        /// <param name="mostPrecision">decimal places, 
        /// if less than 3, replacing it with 4 will get well
        /// </param>
        /// <returns>the multiple that should be used to zoom up</returns>
        public static double ZoomMultiple(ref int mostPrecision)
        {
            // For 3 places this gives 100; more than 4 places, such as the 15 digits of a
            // computed value, count as 4 (1000); at 2 or fewer places the result is forced to 100
            // and precision to 4.
            if (mostPrecision > 4) mostPrecision = 4;
            double multiple = Math.Pow(10, mostPrecision - 1);
            if (mostPrecision <= 2)
            {
                mostPrecision = 4;
                multiple = 100;
            }
            return multiple;
        }

        /// <summary>
        /// Mean of the samples rounded to mostPrecision places. Average throws on an empty list.
        /// </summary>
        public static double XBAR(List<Double> sampleData, int mostPrecision)
        {
            //zoom the x line and get the XBAR
            return Math.Round(
                sampleData.Average(),
                mostPrecision);
        }

        /// <summary>
        /// Sample standard deviation, dividing by count - 1. Lists of two or fewer items give 0.
        /// </summary>
        public static double CalculateSigma(List<double> sampleData, double xbar)
        {
            double sigma = 0;
            int count = sampleData.Count;
            double sumOfsquare = 0;
            if (sampleData == null || count <= 2)
            {
                return sigma;
            }
            foreach (var item in sampleData)
            {
                sumOfsquare += Math.Pow(item - xbar, 2);
            }
            sigma = Math.Sqrt(sumOfsquare / (count - 1));

            return sigma;
        }

        /// <summary>
        /// The limits lie three sigma either side of the mean. Paint widens the X axis to include
        /// both.
        /// </summary>
        public static double USL(double xbar, double sigma)
        {
            return xbar + 3 * sigma;
        }

        public static double LSL(double xbar, double sigma)
        {
            return xbar - 3 * sigma;
        }

        /// <summary>
        /// Paint normal distribution curve
        /// </summary>
        /// <param name="series"></param>
        /// <param name="chartArea"></param>
        /// <param name="sampleData"></param>
        public static void Paint(Series series, ChartArea chartArea, List<Double> sampleData)
        {
            series.Points.Clear();
            //the x,y axis data used to paint dictribution curve
            int mostPrecison = GetMostPrecision(sampleData);
            double multiple = ZoomMultiple(ref mostPrecison);

            double xbar = XBAR(sampleData, mostPrecison);
            double sigma = CalculateSigma(sampleData, xbar);
            double stripLSL = LSL(xbar, sigma);
            double stripUSL = USL(xbar, sigma);

            // 上限值
            int max_sigma = (int)((xbar + 6 * sigma) * multiple);
            // 下限值
            int min_sigma = (int)((xbar - 6 * sigma) * multiple);


            // Peak density 1/(√(2π)σ). Each point scales it by exp(-(x-xbar)²/(2σ²)).
            double yData1 = Math.Round(1 / Math.Sqrt(2 * Math.PI) / sigma, mostPrecison);
            // X轴点
            List<double> xData = new List<double>();
            // Y轴点
            List<double> yData = new List<double>();
            // Walks integer indices so that X advances by 1/multiple. With xbar 10, sigma 0.5 and
            // multiple 100, i runs from 700 to 1300, giving x from 7.00 to 13.00 in steps of 0.01.
            for (int i = min_sigma; i <= max_sigma; i++)
            {

                double xData1 = (Double)i / multiple;
                double yData2 = yData1 * Math.Exp(Math.Pow(xData1 - xbar, 2) / (-2 * Math.Pow(sigma, 2)));
                xData1 = Math.Round(xData1, mostPrecison);
                yData2 = Math.Round(yData2, mostPrecison);

                // Points at or below 0.0001 are dropped, so xData and yData can end up empty.
                if (yData2 > 0.0001)
                {
                    xData.Add(xData1);
                    yData.Add(yData2);
                }
            }

            //绑定数据
            series.Points.DataBindXY(xData, yData);
            // With no points left, the axes keep their previous range.
            if (yData.Count == 0)
            {
                return;
            }

            double max_Y = Math.Round(yData.Max() * 1.1, mostPrecison);
            double min_x = xData.Min();
            double max_x = xData.Max();
            double min_y = yData.Min();
            double max_y = yData.Max();

            // Tail points under the cutoff can make the curve stop short of LSL or USL, so the
            // range is stretched to cover both limits.
            if (min_x > stripLSL)
            {
                min_x = stripLSL;
            }
            if (max_x < stripUSL)
            {
                max_x = stripUSL;
            }

            // Pads each end by 1/multiple of its own value, so 7 with multiple 100 becomes 6.93. Y
            // runs from the lowest point to 10% above the peak.
            chartArea.AxisX.Minimum =
                    Math.Round(min_x - min_x * 1 / multiple, mostPrecison);
            chartArea.AxisX.Maximum =
                    Math.Round(max_x + max_x * 1 / multiple, mostPrecison);
            chartArea.AxisY.Minimum = Math.Round(min_y, mostPrecison);
            chartArea.AxisY.Maximum = Math.Round(max_Y, mostPrecison);
        }

        /// <summary>
        /// Adds a hatched, labelled strip to the Y axis, so lineOffset and lineWidth are in Y-axis
        /// units.
        /// </summary>
        public void AddStripLine(ChartArea chartArea, string lineName, double lineOffset, double lineWidth, System.Drawing.Color lineColor)
        {
            System.Windows.Forms.DataVisualization.Charting.StripLine stripLine = new System.Windows.Forms.DataVisualization.Charting.StripLine()
            {
                BackColor = lineColor,
                StripWidth = lineWidth,
                BackHatchStyle = ChartHatchStyle.DarkVertical,
                Text = lineName,
                TextAlignment = System.Drawing.StringAlignment.Far,
                TextLineAlignment = System.Drawing.StringAlignment.Center,
                IntervalOffset = lineOffset
            };
            chartArea.AxisY.StripLines.Add(stripLine);
        }

        /// <summary>
        /// Resets the X range to the samples' min and max only when the first chart area's X
        /// minimum exceeds its maximum. Max and Min throw on an empty list.
        /// </summary>
        public static void ResetAxisBySampleData(List<Double> sampleData, Chart chart)
        {
            double maX = sampleData.Max();
            double miX = sampleData.Min();
            double old_Xmax = chart.ChartAreas[0].AxisX.Maximum;
            double old_Xmin = chart.ChartAreas[0].AxisX.Minimum;
            if (old_Xmin > old_Xmax)
            {
                chart.ChartAreas[0].AxisX.Minimum = miX;
                chart.ChartAreas[0].AxisX.Maximum = maX;
            }
        }
    }
}
