/*
 * A customised scan chart derived from GraphScan that re-lays out its chart area, Y axis,
 * reference lines and point colours around a target value. GetActualTargetAlarm is the shared
 * computation: UpdateAxisY, Chart1_PrePaint and UpdateOnePoint each call it to turn Target or
 * AutoTarget, Alarm, CtrlLine and YRangePercent into a scaled target, alarm offset, half-range and
 * control offset. UpdateAxisY sets the axis span and custom labels, and the pre-paint handler then
 * draws horizontal lines with text beside the plot. The size and IsReversed handlers keep a side
 * margin wide enough for that text.
 */
using System;
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;
using System.Drawing;
using System.ComponentModel;

namespace LANROTEC.ControlLibrary
{
    /// <summary>
    /// 客户定制
    /// </summary>
    public class GraphScan_mirabex : GraphScan
    {
        /// <summary>
        /// Handlers are attached after the base constructor has run, because both use chart1 and
        /// the inherited PropertyChanged event.
        /// </summary>
        public GraphScan_mirabex()
            : base()
        {
            chart1.SizeChanged += new EventHandler(chart1_SizeChanged);
            this.PropertyChanged += new PropertyChangedEventHandler(GraphScan_mirabex_PropertyChanged);

        }
        /// <summary>
        /// Mirrors IsReversed onto the X axis and moves the chart area so the label margin stays on
        /// the side where the X maximum lands. Position values are percentages of the chart, so the
        /// area sits at X=0 when not reversed, or is pushed right by the margin (100 - Width) when
        /// reversed. Width itself comes from chart1_SizeChanged.
        /// </summary>
        void GraphScan_mirabex_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsReversed")
            {
                chart1.ChartAreas[0].AxisX.IsReversed = this.IsReversed;
                if(!this.IsReversed)
                    chart1.ChartAreas[0].Position.X =0;
                else
                    chart1.ChartAreas[0].Position.X = 100-chart1.ChartAreas[0].Position.Width;
            }
        }
        /// <summary>
        /// Sizes the chart area as a percentage of the control width, leaving room for the measured
        /// label text plus 10 pixels. Example: a 500 px chart and 40 px text give
        /// 100*(500-40-10)/500 = 90, so Width is 90 and X is 0, or 10 when reversed.
        /// </summary>
        void chart1_SizeChanged(object sender,EventArgs e)
        {
            ChartArea ca = chart1.ChartAreas[0];
            Graphics g = chart1.CreateGraphics();
            SizeF size = g.MeasureString("目标值", ca.AxisY.LabelStyle.Font);
            float newLeftPtWidthPercent = 100 * (chart1.Width - size.Width-10) / (float)chart1.Width;
            // The negated test also catches NaN and negative infinity, so a chart narrower than
            // the text, or of zero width, yields a zero-width area.
            if (!(newLeftPtWidthPercent > 0)) newLeftPtWidthPercent = 0;
            // The cast truncates, so any fraction goes to the margin rather than the plot.
            chart1.ChartAreas[0].Position.Width = (int)newLeftPtWidthPercent;
            chart1.ChartAreas[0].Position.Height = 100;
            chart1.ChartAreas[0].Position.Y = 0;
            if (!this.IsReversed)
                chart1.ChartAreas[0].Position.X =0;
            else
                chart1.ChartAreas[0].Position.X = 100 - chart1.ChartAreas[0].Position.Width;
            g.Dispose();
        }

        /// <summary>
        /// Converts the raw settings into chart units by dividing by Multi. In percent mode the
        /// alarm scales with the active target instead of being Alarm/Multi. Example: AutoTarget
        /// 300, Target 200, Alarm 20, Multi 10 gives target 30 and alarm 30*20/200 = 3. Without
        /// percent mode the alarm would be 2. With a fixed target both modes give the same alarm.
        /// </summary>
        private void GetActualTargetAlarm(out double target,out double alarm,out double yrange,out double ctrlline, out bool ispercent)
        {
            double multi = this.Multi;
            if (this.IsAutoTarget)
                target = this.AutoTarget / multi;
            else
                target = this.Target / multi;
            ispercent = this.IsPercent;

            // Percent mode is kept only if Target is positive (it is the divisor below), Alarm is
            // non-negative and the resulting target is positive.
            if (!((!ispercent || this.Target > 0) && this.Alarm >= 0) || target <= 0)
                ispercent = false;
            if (ispercent)
            {
                alarm =target * this.Alarm / (double)this.Target;
            }
           
            else
            {
                alarm =  Alarm/ multi;
            } 
            // yrange is the half-height of the Y axis around the target, as UpdateAxisY uses it.
            yrange = alarm * YRangePercent;

            // Both values are reset together, so an alarm of 0.05 with yrange 1 becomes 0.1 and
            // 0.3. A negative alarm is also caught here.
            if (alarm < 0.1 || yrange < 0.3)
            {
                alarm = 0.1;
                yrange = 0.3;
            }
            // The control offset is only scaled by Multi; it gets neither the percent handling nor
            // the minimum above.
            ctrlline = CtrlLine / multi;
            
        }
        /// <summary>
        /// Runs for every chart element but acts only on the chart area. Reference lines are drawn
        /// first and their text labels after. One pen is reused, and its colour and dash style are
        /// changed between draws.
        /// </summary>
        protected override void Chart1_PrePaint(object sender, ChartPaintEventArgs e)
        {
            if (e.ChartElement is ChartArea)
            {
                ChartArea cArea1 = (ChartArea)e.ChartElement;
                // A NaN minimum means the Y range has not yet been set, for example before
                // UpdateAxisY has run, so there is no scale to draw against.
                if (double.IsNaN(cArea1.AxisY.Minimum))
                   return;
                double alarm,yrange,target,ctrlline;
                bool percent;
                //确定目标值、规格线、及最大值与最小值
                GetActualTargetAlarm(out target, out alarm, out yrange, out ctrlline, out percent);

               
                Pen penGraph = new Pen(Color.Green, 2);
                DrawYGridTick(e.ChartGraphics, penGraph, target);//绘制目标值
                // Spec lines are drawn only when they fall strictly inside the visible half-range.
                if (alarm < yrange)
                {
                    penGraph.Color = Color.Red;
                    DrawYGridTick(e.ChartGraphics, penGraph, target + alarm);//绘制规格线
                    DrawYGridTick(e.ChartGraphics, penGraph, target - alarm);//绘制规格线
                }
                if (HasCtrlLine)
                {
                    // The dashed style set here carries over to the blue lower line, since the
                    // same pen is only recoloured.
                    if (ctrlline < yrange)
                    {
                        penGraph.Color = Color.Orange;
                        penGraph.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
                        penGraph.DashPattern = new float[] { 5, 5 };
                        DrawYGridTick(e.ChartGraphics, penGraph, target + ctrlline);//绘制控制线
                        penGraph.Color = Color.Blue;
                        DrawYGridTick(e.ChartGraphics, penGraph, target - ctrlline);//绘制控制线
                    }
                }

                ChartGraphics chartGraph = e.ChartGraphics;
                Graphics g = chartGraph.Graphics;

                RectangleF rect_target = new RectangleF(), rect_alarmlower = new RectangleF(), rect_ctrllower = new RectangleF(), rect_ctrlupper = new RectangleF(), rect_alarmupper=new RectangleF(); //不要定义为枚举变量，避免周一机闭环运行系统out of memory崩溃
                rect_target.Size = g.MeasureString("目标值", cArea1.AxisY.LabelStyle.Font);
                // Labels are anchored at the X-axis maximum edge. That is the right-hand edge
                // normally and the left-hand edge when the axis is reversed.
                double xpos = chartGraph.GetPositionFromAxis(cArea1.Name, AxisName.X, cArea1.AxisX.Maximum);
                chartGraph.GetAbsolutePoint(new PointF { X = (float)xpos, Y = 0 });
                rect_target.Location = chartGraph.GetAbsolutePoint(new PointF { X = (float)xpos, Y = (float)chartGraph.GetPositionFromAxis(cArea1.Name, AxisName.Y, target) });
                // The text sits 2 px outside the plot. When reversed it is shifted back by its own
                // width so that it ends at the edge.
                if (!this.IsReversed)
                    rect_target.X += 2;
                else
                    rect_target.X -= (rect_target.Width + 2);
                // Centres the text vertically on its line.
                rect_target.Y -= (rect_target.Height / 2);
                g.DrawString("目标值", cArea1.AxisY.LabelStyle.Font, new SolidBrush(Color.Green), rect_target);

                if (HasCtrlLine)
                {
                    // Control labels are drawn only when the control line lies inside both the
                    // visible range and the spec lines. This keeps them stacked between the target
                    // label and the spec labels.
                    if (ctrlline < yrange && ctrlline< alarm)
                    {
                        rect_ctrllower.Size = g.MeasureString("控制线", cArea1.AxisY.LabelStyle.Font);
                        rect_ctrllower.Location = chartGraph.GetAbsolutePoint(new PointF { X = (float)xpos, Y = (float)chartGraph.GetPositionFromAxis(cArea1.Name, AxisName.Y, target - ctrlline) });
                        if (!this.IsReversed)
                            rect_ctrllower.X += 2;
                        else
                            rect_ctrllower.X -= (rect_ctrllower.Width + 2);
                        rect_ctrllower.Y -= (rect_ctrllower.Height / 2);
                        // Screen Y grows downward, so the lower value's label sits below the
                        // target label. If it overlaps, it is pushed down to start at the target
                        // label's bottom.
                        if (rect_ctrllower.Top < rect_target.Bottom)
                        {
                            rect_ctrllower.Y = rect_target.Bottom;
                        }
                        g.DrawString("控制线", cArea1.AxisY.LabelStyle.Font, new SolidBrush(Color.Blue), rect_ctrllower);

                        rect_ctrlupper.Size = g.MeasureString("控制线", cArea1.AxisY.LabelStyle.Font);
                        rect_ctrlupper.Location = chartGraph.GetAbsolutePoint(new PointF { X = (float)xpos, Y = (float)chartGraph.GetPositionFromAxis(cArea1.Name, AxisName.Y, target + ctrlline) });
                        if (!this.IsReversed)
                            rect_ctrlupper.X += 2;
                        else
                            rect_ctrlupper.X -= (rect_ctrlupper.Width + 2);
                        rect_ctrlupper.Y -= (rect_ctrlupper.Height / 2);
                        // The upper label is pushed up so that its bottom meets the target label's
                        // top.
                        if (rect_ctrlupper.Bottom > rect_target.Top)
                        {
                            rect_ctrlupper.Y = rect_target.Top - rect_ctrlupper.Height;
                        }
                        g.DrawString("控制线", cArea1.AxisY.LabelStyle.Font, new SolidBrush(Color.Orange), rect_ctrlupper);
                    }
                }
                // Spec labels are pushed outward past whichever label lies between them and the
                // target.
                if (alarm < yrange)
                {
                    rect_alarmlower.Size = g.MeasureString("规格线", cArea1.AxisY.LabelStyle.Font);
                    rect_alarmlower.Location = chartGraph.GetAbsolutePoint(new PointF { X = (float)xpos, Y = (float)chartGraph.GetPositionFromAxis(cArea1.Name, AxisName.Y, target - alarm) });
                    if (!this.IsReversed)
                        rect_alarmlower.X += 2;
                    else
                        rect_alarmlower.X -= (rect_alarmlower.Width + 2);
                    rect_alarmlower.Y -= (rect_alarmlower.Height / 2);
                    // When this test holds, the control labels were placed: ctrlline < alarm <
                    // yrange satisfies the earlier ctrlline < yrange check. Otherwise the
                    // comparison is against the target label.
                    if (HasCtrlLine && ctrlline <alarm)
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
                    g.DrawString("规格线", cArea1.AxisY.LabelStyle.Font, new SolidBrush(Color.Red), rect_alarmlower);

                    rect_alarmupper.Size = g.MeasureString("规格线", cArea1.AxisY.LabelStyle.Font);
                    rect_alarmupper.Location = chartGraph.GetAbsolutePoint(new PointF { X = (float)xpos, Y = (float)chartGraph.GetPositionFromAxis(cArea1.Name, AxisName.Y, target + alarm) });
                    if (!this.IsReversed)
                        rect_alarmupper.X += 2;
                    else
                        rect_alarmupper.X -= (rect_alarmupper.Width + 2);
                    rect_alarmupper.Y -= (rect_alarmupper.Height / 2);

                    // Same choice as for the lower label, mirrored upward.
                    if (HasCtrlLine && ctrlline < alarm)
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
                    g.DrawString("规格线", cArea1.AxisY.LabelStyle.Font, new SolidBrush(Color.Red), rect_alarmupper);
                }
            }
        }

        /// <summary>
        /// Values outside the current Y range are skipped, so nothing is drawn beyond the plot. The
        /// value is turned into relative chart positions and then into pixels, and the line spans
        /// from the X minimum to the X maximum.
        /// </summary>
        private void DrawYGridTick(ChartGraphics cg, Pen pen, double y)
        {
            ChartArea area = chart1.ChartAreas[0];
            if(y> area.AxisY.Maximum || y< area.AxisY.Minimum)
                return;
            Graphics g = cg.Graphics;
            double yPos = cg.GetPositionFromAxis(area.Name, AxisName.Y, y);
            double xMinPos = cg.GetPositionFromAxis(area.Name, AxisName.X, area.AxisX.Minimum);
            double xMaxPos = cg.GetPositionFromAxis(area.Name, AxisName.X, area.AxisX.Maximum);

            PointF[] pointL = new PointF[2]; // 分解绝对坐标点 
            pointL[0].X = (float)xMinPos;
            pointL[1].X = (float)xMaxPos;
            pointL[0].Y = pointL[1].Y = (float)yPos;
            pointL[0] = cg.GetAbsolutePoint(pointL[0]);
            pointL[1] = cg.GetAbsolutePoint(pointL[1]);
            g.DrawLine(pen, pointL[0], pointL[1]);
        }
        /// <summary>
        /// Draws text whose top-left corner is at value y on the X-maximum edge, skipping values
        /// outside the Y range.
        /// </summary>
        private void DrawYLabel(ChartGraphics cg,Brush brush, Font font,double y,string msg)
        {
            ChartArea area = chart1.ChartAreas[0];
            if(y> area.AxisY.Maximum || y< area.AxisY.Minimum)
                return;
            Graphics g = cg.Graphics;
            double yPos = cg.GetPositionFromAxis(area.Name, AxisName.Y, y);
            double xMaxPos = cg.GetPositionFromAxis(area.Name, AxisName.X, area.AxisX.Maximum);
            PointF labelPos = new PointF { X = (float)xMaxPos, Y = (float)yPos };
            labelPos = cg.GetAbsolutePoint(labelPos);
            g.DrawString(msg, font, brush, labelPos);
        }
        /// <summary>
        /// Centres the Y axis on the target with a span of ±yrange. Setting Crossing to the target
        /// puts the X axis on the target line. Custom labels are rebuilt from scratch each time,
        /// and each one gets the effective percent flag.
        /// </summary>
        public override void UpdateAxisY()
        {
            double alarm, yrange, target,ctrlline;
            bool percent;
            GetActualTargetAlarm(out target, out alarm, out yrange, out ctrlline, out percent);
            Axis axisY = chart1.ChartAreas["Default"].AxisY;
            axisY.Crossing = target;
            axisY.Minimum = target - yrange;
            axisY.Maximum = target + yrange;

            //清除旧的AxisLabel
            axisY.CustomLabels.Clear();

            //目标值
            SetCustomLabel(axisY, target, GridTickTypes.All, Color.Green, false);
            //规格线
            SetCustomLabel(axisY, target + alarm, GridTickTypes.All, Color.Red, percent);
            SetCustomLabel(axisY,target- alarm, GridTickTypes.All, Color.Red, percent);
            //最小值与最大值
            SetCustomLabel(axisY, axisY.Minimum, GridTickTypes.All, Color.DarkViolet, percent);
            SetCustomLabel(axisY, axisY.Maximum, GridTickTypes.All, Color.DarkViolet, percent);
            // The comparison is exact. Example: alarm 2 and yrange 6 add tick marks at target±4,
            // inside the range.
            if (yrange != 2 * alarm)//对称scale高度为2倍alarm 
            {
                SetCustomLabel(axisY, target + alarm *2, GridTickTypes.TickMark, Color.Black, percent);
                SetCustomLabel(axisY, target- alarm * 2, GridTickTypes.TickMark, Color.Black, percent);
            }

                // Example: alarm 2 and yrange 2 put the spec values on the axis limits, so
                // gridlines are added at target±1.
                if (yrange <= alarm)//规格线中间断，需要补线
                {
                    SetCustomLabel(axisY, target - yrange / 2, GridTickTypes.All, Color.Black, percent);

                    SetCustomLabel(axisY, target + yrange / 2, GridTickTypes.All, Color.Black, percent);

                }
        }
        /// <summary>
        /// Writes one value into "Series 1" at X = FirstBoltNo + index and Y = raw / Multi, then
        /// colours it by band. A new point is appended and read back at index, so index may be at
        /// most the current point count.
        /// </summary>
        protected override void UpdateOnePoint(int index)
        {
            double multi = this.Multi;
            int emptyvalue = this.EmptyValue;

            DataPoint dataPoint;
            if (index >= chart1.Series["Series 1"].Points.Count)
            {
                chart1.Series["Series 1"].Points.AddXY(this.FirstBoltNo + index, this.DataSource[index] / multi);
                dataPoint = chart1.Series["Series 1"].Points[index];
            }
            else
            {
                dataPoint = chart1.Series["Series 1"].Points[index];
                dataPoint.YValues[0] = this.DataSource[index] / multi;
                dataPoint.XValue = this.FirstBoltNo + index;
            }
            // Empty detection compares the raw value, before scaling, with EmptyValue.
            if (this.DataSource[index] == emptyvalue)
            {
                dataPoint.IsEmpty = true;
            }
            else
            {
                dataPoint.IsEmpty = false;
            }
            

            Color color;
            double alarm, yrange,target,ctrlline;
            bool percent;
            //确定目标值、规格线、及最大值与最小值
            GetActualTargetAlarm(out target, out alarm, out yrange, out ctrlline, out percent);

            // Bands run outward from the target. Example: with target 20, alarm 2, yrange 4 and
            // ctrlline 1, these values map as follows: 25 violet, 23 red, 21.5 orange, 20.5 green,
            // 18.5 light blue, 17 red and 15 violet. Points marked empty are still coloured from
            // their raw value.
            double val = DataSource[index] / multi;
            if (val > target + yrange)
            {
                color = Color.Violet;
            }
            else if (val > target + alarm)
            {
                color = Color.Red;
            }
            else if (val >= target - alarm)
            {
                if (HasCtrlLine)
                {
                    if (val > target + ctrlline)
                    {
                        color = Color.Orange;
                    }
                    else if (val >= target - ctrlline)
                    {
                        color = Color.Green;
                    }
                    else
                    {
                        color =Color.FromArgb(0, 139, 229);
                    }
                }
                else
                {
                    color = Color.Green;
                }
            }
            else if (val >= target - yrange)
            {
                color = Color.Red;
            }
            else
            {
                color = Color.Violet;
            }

            // For line charts only the marker shows the band colour, and the line keeps the series
            // colours. Other chart types fill and outline the whole point with the band colour.
            if (this.ChartType == SeriesChartType.Line)
            {
                dataPoint.MarkerColor = color;
                dataPoint.BorderColor = chart1.Series["Series 1"].BorderColor;

                dataPoint.Color = chart1.Series["Series 1"].Color;
            }
            else
            {
                dataPoint.MarkerColor = color;
                dataPoint.BorderColor = color;
                dataPoint.Color = color;
            }
        }
    }
}
