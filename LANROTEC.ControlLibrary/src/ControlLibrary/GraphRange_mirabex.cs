/*
 * Draws a range chart on top of the GraphRange base in three modes: averages per point, a 2-sigma
 * band around each average, or the 2-sigma spread alone around zero. GetActualTargetAlarm turns
 * the base settings into display-unit target, specification offset, visible half-range and control
 * offset. The average and all-mode axis, point colouring and paint overlay read those values, so
 * they agree on thresholds; the 2-sigma-only mode computes its own. The UpdateAxisY_ methods fix
 * axis limits and custom labels, the UpdateOnePoint_ methods fill or refresh one point and colour
 * it by band, and Chart1_PrePaint then draws reference lines with text labels right of the plot,
 * in a margin that chart1_SizeChanged reserves.
 */
using System;
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace LANROTEC.ControlLibrary
{
    public class GraphRange_mirabex : GraphRange
    {
        public GraphRange_mirabex()
        {
            // Re-laying out the chart area on each resize keeps a right margin wide enough for the
            // labels that Chart1_PrePaint draws past the X-axis maximum.
            chart1.SizeChanged += chart1_SizeChanged;
        }

        void chart1_SizeChanged(object sender, EventArgs e)
        {
            ChartArea charea = chart1.ChartAreas[0];
            // The Graphics object is created only to measure the label text with the Y-axis label
            // font, and is disposed at the end of the handler.
            Graphics g = chart1.CreateGraphics();
            SizeF size = g.MeasureString("目标值", charea.AxisY.LabelStyle.Font);
            // Position is in percent of the chart: for a 500 px chart and a 40 px label, 100 *
            // (500 - 40 - 10) / 500 = 90, so the area spans 90% and the remaining 10% holds the
            // labels.
            float width = 100f * (chart1.Width - size.Width-10f) / chart1.Width;
            // Written as !(width > 0) so that NaN, as well as the negative or infinite results of
            // a zero-width or very narrow chart, collapses to 0.
            if (!(width > 0f)) width = 0f;

            // Truncating to a whole percent only makes the area narrower, so the margin never
            // drops below the measured label width.
            chart1.ChartAreas[0].Position.Width = (float)((int)width);
            chart1.ChartAreas[0].Position.Height = 100;
            chart1.ChartAreas[0].Position.X = 0;
            chart1.ChartAreas[0].Position.Y = 0;
            g.Dispose();
        }

        /// <summary>
        /// Resolves the thresholds in display units, which are raw values divided by Multi. The
        /// target is AutoTarget when IsAutoTarget is set, otherwise Target. In percent mode the
        /// specification offset keeps the ratio Alarm / Target but is applied to the resolved
        /// target, so it follows an automatic target. For example, Target 200, Alarm 10, Multi 10
        /// and AutoTarget 300 give target 30 and alarm 30 * 10 / 200 = 1.5, against 1 outside
        /// percent mode. yrange is alarm times YRangePercent, and the control offset is only
        /// divided by Multi.
        /// </summary>
        private void GetActualTargetAlarm(out double target, out double alarm, out double yrange, out double ctrlline, out bool ispercent)
        {
            double multi = Multi;
            if (IsAutoTarget) target = AutoTarget / multi; else target = Target / multi;
            ispercent = IsPercent;
            // Percent mode is dropped whenever Target is not positive, Alarm is negative or the
            // resolved target is not positive, so the division below never uses a zero Target.
            if (ispercent && Target <= 0 || Alarm < 0 || target <= 0d) ispercent = false;
            if (ispercent)
            {
                alarm = target * Alarm / Target;
            }
            else
            {
                alarm = Alarm / multi;
            }
            yrange = alarm * YRangePercent;
            // Both values are replaced together by the minimums 0.1 and 0.3, so yrange is always
            // at least 0.3. Alarm can also shrink: alarm 0.2 with YRangePercent 1 gives yrange
            // 0.2, which is below 0.3, so alarm becomes 0.1.
            if (alarm < 0.1 || yrange < 0.3)
            {
                alarm = 0.1;
                yrange = 0.3;
            }

            ctrlline = CtrlLine / multi;
        }

        protected override void Chart1_PrePaint(object sender, ChartPaintEventArgs e)
        {
            if (e.ChartElement is ChartArea)
            {
                ChartArea charea = (ChartArea)e.ChartElement;
                // A NaN minimum means the Y axis is still auto-scaled, and the overlay is skipped
                // until explicit limits are set.
                if (double.IsNaN(charea.AxisY.Minimum)) return;

                double alarm, yrange, target_, cctrlline;
                bool ispercent;
                GetActualTargetAlarm(out target_, out alarm, out yrange, out cctrlline, out ispercent);

                // One pen is reused for every line. Only its colour changes per line, so the dash
                // pattern set for the upper control line also applies to the lower one.
                Pen pen = new Pen(Color.Green, 2f);
                DrawYGridTick(e.ChartGraphics, pen, target_);

                // The specification lines are drawn only when they lie strictly inside target ±
                // yrange, the limits the average axis uses.
                if (alarm < yrange)
                {
                    pen.Color = Color.Red;
                    DrawYGridTick(e.ChartGraphics, pen, target_ + alarm);
                    DrawYGridTick(e.ChartGraphics, pen, target_ - alarm);
                }

                if (HasCtrlLine)
                {
                    if (cctrlline < yrange)
                    {
                        pen.Color = Color.Orange;
                        pen.DashStyle = DashStyle.Custom;
                        pen.DashPattern = new float[] { 5f, 5f };
                        DrawYGridTick(e.ChartGraphics, pen, target_ + cctrlline);

                        if (this.Type == GraphRangeType.All)
                        {
                            pen.Color = Color.Orange;
                            DrawYGridTick(e.ChartGraphics, pen, target_ - cctrlline);
                        }
                        else
                        {
                            pen.Color = Color.Blue;
                            DrawYGridTick(e.ChartGraphics, pen, target_ - cctrlline);
                        }
                    }
                }

                ChartGraphics cg = e.ChartGraphics;
                Graphics g = cg.Graphics;
                RectangleF rect_target = new RectangleF();
                RectangleF rect_alarmlower = new RectangleF();
                RectangleF rect_alarmupper = new RectangleF();
                RectangleF rect_ctrllower = new RectangleF();
                RectangleF rect_ctrlupper = new RectangleF();
                // The label is measured with the same font and text that chart1_SizeChanged uses
                // to size the right margin.
                rect_target.Size = g.MeasureString("目标值", charea.AxisY.LabelStyle.Font);
                // xpos is the relative position of the X-axis maximum, the right edge of the plot.
                // Each label starts 2 px right of it and is centred vertically on its line by
                // subtracting half its height.
                double xpos = cg.GetPositionFromAxis(charea.Name, AxisName.X, charea.AxisX.Maximum);
                cg.GetAbsolutePoint(new PointF((float)xpos, 0f));
                rect_target.Location = cg.GetAbsolutePoint(new PointF((float)xpos, 
                    (float)cg.GetPositionFromAxis(charea.Name, AxisName.Y, target_)));
                rect_target.X += 2;
                rect_target.Y -= rect_target.Height / 2;
                g.DrawString("目标值", charea.AxisY.LabelStyle.Font, new SolidBrush(Color.Green), rect_target);

                // Control labels also need cctrlline < alarm, so they appear only when the control
                // lines lie inside the specification lines and the labels can be stacked outward
                // as target, control, specification.
                if (HasCtrlLine && cctrlline < yrange && cctrlline < alarm)
                {
                    rect_ctrllower.Size = g.MeasureString("控制线", charea.AxisY.LabelStyle.Font);
                    rect_ctrllower.Location = cg.GetAbsolutePoint(new PointF((float)xpos,
                        (float)cg.GetPositionFromAxis(charea.Name, AxisName.Y, target_ - cctrlline)));
                    rect_ctrllower.X += 2;
                    rect_ctrllower.Y -= rect_ctrllower.Height / 2;
                    // Overlaps are resolved by pushing labels away from the target: the lower
                    // control label starts at the target label's bottom and the upper one ends at
                    // its top. Pixel Y grows downward, so lower values sit lower on screen.
                    if (rect_ctrllower.Top < rect_target.Bottom)
                    {
                        rect_ctrllower.Y = rect_target.Bottom;
                    }
                    // The lower control label takes the same Type-dependent colour as its line.
                    if (this.Type == GraphRangeType.All)
                    {
                        g.DrawString("控制线", charea.AxisY.LabelStyle.Font, new SolidBrush(Color.Orange), rect_ctrllower);
                    }
                    else
                    {
                        g.DrawString("控制线", charea.AxisY.LabelStyle.Font, new SolidBrush(Color.Blue), rect_ctrllower);
                    }

                    rect_ctrlupper.Size = g.MeasureString("控制线", charea.AxisY.LabelStyle.Font);
                    rect_ctrlupper.Location = cg.GetAbsolutePoint(new PointF((float)xpos,
                        (float)cg.GetPositionFromAxis(charea.Name, AxisName.Y, target_ + cctrlline)));
                    rect_ctrlupper.X += 2;
                    rect_ctrlupper.Y -= rect_ctrlupper.Height / 2;
                    if (rect_ctrlupper.Bottom > rect_target.Top)
                    {
                        rect_ctrlupper.Y = rect_target.Top - rect_ctrlupper.Height;
                    }
                    g.DrawString("控制线", charea.AxisY.LabelStyle.Font, new SolidBrush(Color.Orange), rect_ctrlupper);
                }

                if (alarm<yrange)
                {
                    rect_alarmlower.Size = g.MeasureString("规格线", charea.AxisY.LabelStyle.Font);
                    rect_alarmlower.Location = cg.GetAbsolutePoint(new PointF((float)xpos,
                        (float)cg.GetPositionFromAxis(charea.Name, AxisName.Y, target_ - alarm)));
                    rect_alarmlower.X += 2;
                    rect_alarmlower.Y -= rect_alarmlower.Height / 2;
                    // When control labels are shown, the specification labels are stacked outside
                    // them instead of outside the target label, so rect_ctrllower and rect_ctrlupper are only read
                    // in that case.
                    if (HasCtrlLine && cctrlline < alarm)
                    {
                        if (rect_alarmlower.Top < rect_ctrllower.Bottom)
                        {
                            rect_alarmlower.Y = rect_ctrllower.Bottom;
                        }
                    }
                    else
                    {
                        if (rect_alarmlower.Top < rect_target.Bottom)
                        {
                            rect_alarmlower.Y = rect_target.Bottom;
                        }
                    }
                    g.DrawString("规格线", charea.AxisY.LabelStyle.Font, new SolidBrush(Color.Red), rect_alarmlower);

                    rect_alarmupper.Size = g.MeasureString("规格线", charea.AxisY.LabelStyle.Font);
                    rect_alarmupper.Location = cg.GetAbsolutePoint(new PointF((float)xpos,
                        (float)cg.GetPositionFromAxis(charea.Name, AxisName.Y, target_ + alarm)));
                    rect_alarmupper.X += 2;
                    rect_alarmupper.Y -= rect_alarmupper.Height / 2;
                    if (HasCtrlLine && cctrlline < alarm)
                    {
                        if (rect_alarmupper.Bottom > rect_ctrlupper.Top)
                        {
                            rect_alarmupper.Y = rect_ctrlupper.Top - rect_alarmupper.Height;
                        }
                    }
                    else
                    {
                        if (rect_alarmupper.Bottom > rect_target.Top)
                        {
                            rect_alarmupper.Y = rect_target.Top - rect_alarmupper.Height;
                        }
                    }
                    g.DrawString("规格线", charea.AxisY.LabelStyle.Font, new SolidBrush(Color.Red), rect_alarmupper);
                }
            }
        }

        /// <summary>
        /// Draws a horizontal line at value y across the whole plot, from the X-axis minimum to its
        /// maximum, converting axis values to relative chart positions and then to pixels. Values
        /// outside the current axis limits are skipped, so a threshold beyond the visible range
        /// draws nothing. It always uses the first chart area.
        /// </summary>
        private void DrawYGridTick(ChartGraphics cg,Pen pen, double y)
        {
            ChartArea charea = chart1.ChartAreas[0]; 

            if (y > charea.AxisY.Maximum || y < charea.AxisY.Minimum)
                return;
            Graphics g = cg.Graphics;

            double ypos = cg.GetPositionFromAxis(charea.Name, AxisName.Y, y);
            double xStartPos= cg.GetPositionFromAxis(charea.Name, AxisName.X, 
                charea.AxisX.Minimum);
            double xEndPos = cg.GetPositionFromAxis(charea.Name, AxisName.X, 
                charea.AxisX.Maximum);
            
            PointF[] relative = new PointF[2];
            relative[0].X=(float)xStartPos;
            relative[1].X = (float)xEndPos;

            relative[0].Y= relative[1].Y = (float)ypos;

            relative[0] = cg.GetAbsolutePoint(relative[0]);
            relative[1] = cg.GetAbsolutePoint(relative[1]);
            g.DrawLine(pen, relative[0], relative[1]);
        }

        /// <summary>
        /// Sets a Y axis symmetric about zero for the spread-only mode. In percent mode the
        /// specification offset is Alarm as a percentage of Target, so Alarm 10 with Target 200
        /// gives 5; a zero Target falls back to Alarm / Multi. The same 0.1 / 0.3 minimums as in
        /// GetActualTargetAlarm apply.
        /// </summary>
        protected override void UpdateAxisY_2sigma()
        {
            double multi = Multi;
            double alarm;
            double yrange;
            if (IsPercent && Target != 0)
            {
                alarm = 100d * Alarm / Target;
                yrange = alarm * YRangePercent;
            }
            else
            {
                alarm = Alarm / multi;
                yrange = alarm * YRangePercent;
            }

            if (alarm < 0.1 || yrange < 0.3)
            {
                alarm = 0.1;
                yrange = 0.3;
            }

            ChartArea charea = chart1.ChartAreas["chartArea1"];
            Axis ay = charea.AxisY;
            ay.Crossing = 0;
            ay.Minimum = -(yrange);
            ay.Maximum = yrange;
            ay.CustomLabels.Clear();

            // 两个红色规格线
            SetCustomLabel_2sigma(ay, alarm, GridTickTypes.All, Color.Red,IsPercent,null);
            SetCustomLabel_2sigma(ay, -alarm, GridTickTypes.All, Color.Red,IsPercent,null);

            // 紫色规格范围
            SetCustomLabel_2sigma(ay, ay.Minimum, GridTickTypes.TickMark, Color.DarkViolet,IsPercent,null);
            SetCustomLabel_2sigma(ay, ay.Maximum, GridTickTypes.TickMark, Color.DarkViolet,IsPercent,null);
            // The black ticks at twice the offset are left out when they would coincide with the
            // violet axis ends, as they do with YRangePercent 2.
            if (yrange != 2 * alarm)
            {
                SetCustomLabel_2sigma(ay, alarm * 2, GridTickTypes.TickMark, Color.Black,IsPercent,null);
                SetCustomLabel_2sigma(ay, -alarm * 2, GridTickTypes.TickMark, Color.Black,IsPercent,null);
            }
            // When yrange <= alarm, the red lines sit on or beyond the axis ends. Two black
            // gridlines a quarter span either side of the midpoint, that is ±yrange/2, are added
            // instead; yrange 2 puts them at ±1.
            if (yrange <= alarm)
            {
                SetCustomLabel_2sigma(ay, (ay.Maximum + ay.Minimum) / 2 - (ay.Maximum - ay.Minimum) / 4, GridTickTypes.All, Color.Black,IsPercent,null);
                SetCustomLabel_2sigma(ay, (ay.Maximum + ay.Minimum) / 2 + (ay.Maximum - ay.Minimum) / 4, GridTickTypes.All, Color.Black,IsPercent,null);
            }
        }

        /// <summary>
        /// Plots point index as a range from +2σ down to -2σ around zero and colours it by the size
        /// of 2σ.
        /// </summary>
        protected override void UpdateOnePoint_2sigma(int index)
        {
            double multi = Multi;
            int emval = EmptyValue;
            DataPoint dp;
            double sigma2 = 2 * DataSource[index].Sigma / multi;
            double avgdata = DataSource[index].Avg / multi;
            // In percent mode 2σ becomes a percentage of the average: Sigma 5, Avg 200 and Multi
            // 10 give 1 and 20, so 5. A non-positive average shows the spread as 0 instead of
            // dividing by it.
            if (IsPercent)
            {
                if (avgdata <= 0d)
                {
                    sigma2 = 0d;
                }
                else
                {
                    sigma2 = sigma2 / avgdata * 100d;
                }
            }

            // A missing point is appended with AddXY, which adds at the end, so Points[index]
            // finds it only when index equals the current count; points must be filled in index
            // order. An existing point is updated in place.
            if (index >= chart1.Series["series_sigma"].Points.Count)
            {
                chart1.Series["series_sigma"].Points.AddXY(index, sigma2, -sigma2);
                dp = chart1.Series["series_sigma"].Points[index];
            }
            else
            {
                dp = chart1.Series["series_sigma"].Points[index];
                dp.YValues[0] = sigma2;
                dp.YValues[1] = -sigma2;
                dp.XValue = index;
            }

            // EmptyValue is compared with the raw average before division by Multi, and matching
            // points are marked empty rather than plotted.
            if (DataSource[index].Avg == emval)
            {
                dp.IsEmpty = true;
            }
            else
            {
                dp.IsEmpty = false;
                double ctrlline;
                double alarm;
                double yrange;
                // In percent mode the offsets are percentages of Target, matching the percent
                // spread above; otherwise they are divided by Multi.
                if (IsPercent)
                {
                    alarm = 100d * Alarm / Target;
                    ctrlline = 100d * CtrlLine / Target;
                    yrange = alarm * YRangePercent;
                }
                else
                {
                    alarm = Alarm / multi;
                    ctrlline = CtrlLine / multi;
                    yrange = alarm * YRangePercent;
                }
                Color c;
                // The colour follows the outermost band exceeded: violet beyond the half-range,
                // red beyond the specification offset, orange beyond the control offset when
                // control lines are on, otherwise green. A value exactly on a boundary takes the
                // inner colour.
                if (sigma2 > yrange)
                    c = Color.Violet;
                else if (sigma2 > alarm)
                    c = Color.Red;
                else if (HasCtrlLine && sigma2 > ctrlline)
                    c = Color.Orange;
                else
                    c = Color.Green;
                dp.BorderColor = c;
                dp.Color = c;
            }
        }

        /// <summary>
        /// Plots point index twice: a range from avg - 2σ to avg + 2σ in series_sigma, and the
        /// average itself in series_avg at the same index. The range is coloured by whichever edge
        /// strays furthest from the target, tested against the half-range, then the specification
        /// offset, then the control offset. For example, target 20, alarm 1, yrange 2, avg 20.5 and
        /// 2σ 0.8 give an upper edge of 21.3, past 21, so the range is red. The average point gets
        /// fixed translucent blue fill and border colours.
        /// </summary>
        protected override void UpdateOnePoint_all(int index)
        {
            double multi = Multi;
            int emval = EmptyValue;
            DataPoint dp, dp2;
            double sigma2 = 2 * DataSource[index].Sigma / multi;
            double avgdata = DataSource[index].Avg / multi;
            
            // Only the series_sigma count decides whether to append, so series_avg must hold the
            // same number of points for Points[index] to find the new average.
            if (index >= chart1.Series["series_sigma"].Points.Count)
            {
                chart1.Series["series_sigma"].Points.AddXY(index, avgdata + sigma2, avgdata - sigma2);
                dp = chart1.Series["series_sigma"].Points[index];
                chart1.Series["series_avg"].Points.AddXY(index, avgdata);
                dp2 = chart1.Series["series_avg"].Points[index];
            }
            else
            {
                dp = chart1.Series["series_sigma"].Points[index];
                dp.YValues[0] = avgdata + sigma2;
                dp.YValues[1] = avgdata - sigma2;
                dp.XValue = index;

                dp2 = chart1.Series["series_avg"].Points[index];
                dp2.YValues[0] = avgdata;
                dp2.XValue = index;
            }

            // As in the other modes, emptiness is tested on the raw average and hides both the
            // band and the average.
            if (DataSource[index].Avg == emval)
            {
                dp.IsEmpty = true;
                dp2.IsEmpty = true;
            }
            else
            {
                dp.IsEmpty = false;
                dp2.IsEmpty = false;
                double target;
                double alarm;
                double yrange;
                double ctrlline;
                bool ispercent;
                GetActualTargetAlarm(out target, out alarm, out yrange, out ctrlline, out ispercent);

                Color newcolor;
                if (avgdata + sigma2 > target + yrange || avgdata + sigma2 < target - yrange)
                {
                    newcolor = Color.Violet;
                }
                else if (avgdata - sigma2 > target + yrange || avgdata - sigma2 < target - yrange)
                {
                    newcolor = Color.Violet;
                }
                else if (avgdata + sigma2 > target + alarm || avgdata + sigma2 < target - alarm)
                {
                    newcolor = Color.Red;
                }
                else if (avgdata - sigma2 > target + alarm || avgdata - sigma2 < target - alarm)
                {
                    newcolor = Color.Red;
                }
                else
                {
                    if (HasCtrlLine && (avgdata + sigma2 > target + ctrlline || avgdata + sigma2 < target - ctrlline))
                    {
                        newcolor = Color.Orange;
                    }
                    else if (HasCtrlLine && (avgdata - sigma2 > target + ctrlline || avgdata - sigma2 < target - ctrlline))
                    {
                        newcolor = Color.Orange;
                    }
                    else
                    {
                        newcolor = Color.Green;
                    }
                }

                dp.BorderColor = newcolor;
                dp.Color = newcolor;

                dp2.Color = Color.FromArgb(220, 65, 140, 240);
                dp2.BorderColor = Color.FromArgb(180, 26, 59, 105);
            }
        }

        /// <summary>
        /// Centres the Y axis on the resolved target, spanning target ± yrange, with the X axis
        /// crossing at the target. The target label gets false for the percent flag, while the
        /// threshold labels get ispercent. As on the spread-only axis, black ticks at ±2·alarm are
        /// left out when they equal the axis ends. When yrange &lt;= alarm, two black gridlines at
        /// target ± yrange/2 are added.
        /// </summary>
        protected override void UpdateAxisY_avg()
        {
            double target;
            double alarm;
            double yrange;
            double ctrlline;
            bool ispercent;
            GetActualTargetAlarm(out target, out alarm, out yrange, out ctrlline,
                out ispercent);
            
            ChartArea charea = chart1.ChartAreas["chartArea1"];
            Axis ay = charea.AxisY;
            ay.Crossing = target;
            ay.Minimum = target - (yrange);
            ay.Maximum = target + (yrange);
            ay.CustomLabels.Clear();

            // 一个绿色目标
            SetCustomLabel(ay, target, GridTickTypes.All, Color.Green,false,null);
            // 两条红色规格线
            SetCustomLabel(ay, target + alarm, GridTickTypes.All, Color.Red,ispercent,null);
            SetCustomLabel(ay, target - alarm, GridTickTypes.All, Color.Red,ispercent,null);

            // 紫色规格范围
            SetCustomLabel(ay, ay.Minimum, GridTickTypes.All, Color.DarkViolet,ispercent,null);
            SetCustomLabel(ay, ay.Maximum, GridTickTypes.All, Color.DarkViolet,ispercent,null);
            if (yrange != 2 * alarm)
            {
                SetCustomLabel(ay, target + alarm * 2, GridTickTypes.TickMark, Color.Black,ispercent,null);
                SetCustomLabel(ay, target - alarm * 2, GridTickTypes.TickMark, Color.Black,ispercent,null);
            }
            if (yrange <= alarm)
            {
                SetCustomLabel(ay, target - yrange / 2, GridTickTypes.All, Color.Black,ispercent,null);
                SetCustomLabel(ay, target + yrange / 2, GridTickTypes.All, Color.Black,ispercent,null);
            }
        }

        /// <summary>
        /// Plots the average for point index in series_avg and colours it by distance from the
        /// target, treating upward and downward deviations separately. Within the control offset it
        /// is green, above it orange, below it a lighter blue; beyond the specification offset it
        /// is red out to the half-range and violet further out. Both edges of the specification
        /// band count as inside. For example, with target 20, alarm 1, ctrlline 0.5 and yrange 2,
        /// the value 20.7 is orange, 19.3 blue, 18.5 red and 17.9 violet. Without control lines the
        /// whole specification band is green.
        /// </summary>
        protected override void UpdateOnePoint_avg(int index)
        {
            double multi = Multi;
            int emval = EmptyValue;
            DataPoint dp;
            double avgdata = DataSource[index].Avg / multi;
           
            if (index >= chart1.Series["series_avg"].Points.Count)
            {
                chart1.Series["series_avg"].Points.AddXY(index, avgdata);
                dp = chart1.Series["series_avg"].Points[index];
            }
            else
            {
                dp = chart1.Series["series_avg"].Points[index];
                dp.YValues[0] = avgdata;
                dp.XValue = index;
            }

            if (DataSource[index].Avg == emval)
            {
                dp.IsEmpty = true;
            }
            else
            {
                dp.IsEmpty = false;
                double target;
                double alarm;
                double yrange;
                double ctrlline;
                bool ispercent;
                GetActualTargetAlarm(out target, out alarm, out yrange, out ctrlline,
                    out ispercent);

                Color newcolor;
                if (avgdata > target + yrange)
                {
                    newcolor = Color.Violet;
                }
                else if (avgdata > target + alarm)
                {
                    newcolor = Color.Red;
                }
                else if (avgdata >= target - alarm)
                {
                    if (HasCtrlLine)
                    {
                        if (avgdata > target + ctrlline)
                        {
                            newcolor = Color.Orange;
                        }
                        else if (avgdata >= target - ctrlline)
                        {
                            newcolor = Color.Green;
                        }
                        else
                        {
                            newcolor = Color.FromArgb(0, 139, 229);
                        }
                    }
                    else
                    {
                        newcolor = Color.Green;
                    }
                }
                else if (avgdata >= target - yrange)
                {
                    newcolor = Color.Red;
                }
                else
                {
                    newcolor = Color.Violet;
                }

                dp.BorderColor = newcolor;
                dp.Color = newcolor;
            }
        }
    }
}
