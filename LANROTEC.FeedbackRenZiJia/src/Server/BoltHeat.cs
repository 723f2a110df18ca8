/*
 * Turns bolt thickness deviations into per-channel heating values. HeatCell keeps three channel
 * arrays, where PreHeats is built as Heats plus Offsets plus a shared Base, clamped to 0..100.
 * Auto reads a HeatBuf given through Init and scales thickness percents by a gain. A per-bolt
 * Suggest check may zero each correction; the result is then mapped from bolts to channels,
 * smoothed where gradients are steep, re-centred through Base and copied into Heats by HeatApply.
 * BoltHeat keeps counted records of past heat and thickness changes in a stable and an unstable
 * list, which Suggest consults, and HeatCell saves its tuning values to heatcell.xml.
 */
using LANROTEC.FeedbackRenZiJia.Common;
using Misc;
using System;
using System.Collections.Generic;
using System.Linq;
using MyMath = LANROTEC.FeedbackRenZiJia.Common.MyMath;

namespace LANROTEC.FeedbackRenZiJia.Server
{
    /// <summary>
    /// 一根螺栓对应的供热和厚度的记录表
    /// </summary>
    public class BoltHeat
    {
        /// <summary>
        /// Records judged stable. StableAdd merges a new record into the first existing record that
        /// lies within both ranges below, or appends it if none does. Both lists are created with
        /// 60 as the RList argument.
        /// </summary>
        public RList<BoltHeatRecord> StableList;
        public RList<BoltHeatRecord> UnstableList;
        public bool IsStable=false;
        /// <summary>
        /// These tolerances are used both for merging records and for matching in Suggest.
        /// ThickRange also bounds the averaged thickness change that makes Suggest return 0.
        /// </summary>
        public int ThickRange=5;
        public int HeatRange=5;
        public BoltHeat()
        {
            StableList = new RList<BoltHeatRecord>(60);
            UnstableList = new RList<BoltHeatRecord>(60);
        }
        public void StableAdd(BoltHeatRecord r)
        {
            // A record is a duplicate when HeatDiff, HeatMid, ThickDiff and ThickMid each differ
            // by at most the range, so with HeatRange 5 a HeatDiff of 10 matches 5 to 15. Only the
            // first match's Cnt grows, so Cnt weighs how often similar cases occurred.
            var v = from s in StableList
                    where Math.Abs(s.HeatDiff - r.HeatDiff) <= HeatRange
                    && Math.Abs(s.HeatMid - r.HeatMid) <= HeatRange
                    && Math.Abs(s.ThickDiff - r.ThickDiff) <= ThickRange
                    && Math.Abs(s.ThickMid - r.ThickMid) <= ThickRange
                    select s;
            if (v.Count() > 0)
            {
                v.First().Cnt++;
            }
            else
            {
                StableList.Add(r);
            }
        }
        public void UnstableAdd(BoltHeatRecord r)
        {
            // Uses the same merge rule as StableAdd, applied to UnstableList.
            var v = from s in UnstableList
                    where Math.Abs(s.HeatDiff - r.HeatDiff) <= HeatRange
                   && Math.Abs(s.HeatMid - r.HeatMid) <= HeatRange
                    && Math.Abs(s.ThickDiff - r.ThickDiff) <= ThickRange
                    && Math.Abs(s.ThickMid - r.ThickMid) <= ThickRange
                    select s;
            if (v.Count() > 0)
            {
                v.First().Cnt++;
            }
            else
            {
                UnstableList.Add(r);
            }
        }
        /// <param name="thickpercent">该螺栓上面厚度与其他螺栓的平均厚度值的百分比值，用来计算应加偏移量</param>
        /// <param name="heat">该螺栓正在供热值</param>
        /// <param name="offset">该供热方案计算出的偏移</param>
        /// <returns>是否采纳偏移的建议，返回方案是0</returns>
        public int Suggest(int thickpercent, int heat, int offset)
        {
            // A zero offset, or no history in either list, leaves nothing to judge, so the offset
            // passes through unchanged.
            if (offset == 0) return offset;
            if (StableList.Count() == 0 && UnstableList.Count() == 0)
                return offset;
            // Selects stable records whose thickness matches per IsSameThick and whose past heat
            // change had a similar size, ignoring sign. With offset 12 and HeatRange 5, records
            // with |HeatDiff| from 7 to 17 qualify.
            var v = from r in StableList
                    where r.IsSameThick(thickpercent,ThickRange)
                    && Math.Abs(Math.Abs(offset) - Math.Abs(r.HeatDiff)) <= HeatRange
                    select r;
            var sum = v.Sum(r => {
                return r.Cnt;
            });
            // History overrides the offset only when matches add up to more than three weighted
            // occurrences. A sum of 3 or less goes to the unstable check instead.
            if (sum > 3)
            {
                int ave_thick;
                // Each ThickDiff is signed along the direction of the proposed offset. For a
                // positive offset, a record that heated up keeps its ThickDiff and one that cooled
                // down has it negated; a negative offset reverses this.
                if (offset > 0)
                {
                    ave_thick = (int)v.Average(r => {
                        if (r.HeatDiff > 0) return r.ThickDiff;
                        else return -r.ThickDiff;
                    });
                }
                else
                {
                    ave_thick = (int)v.Average(r => {
                        if (r.HeatDiff > 0) return -r.ThickDiff;
                        else return r.ThickDiff;
                    });
                }
                // When past changes of this size moved thickness by at most ThickRange on average
                // (for example 3 with ThickRange 5), 0 is returned. A larger average returns the
                // offset without consulting UnstableList.
                if (Math.Abs(ave_thick) <= ThickRange)
                {
                    //旧的供热方案中推荐不改变
                    return 0;
                }
            }else
            {
                // Reached only when the stable evidence is too thin. The same filter over
                // UnstableList, with more than three weighted matches, also suppresses the offset.
                var u = from r in UnstableList
                        where r.IsSameThick(thickpercent,ThickRange)
                        && Math.Abs(Math.Abs(offset) - Math.Abs(r.HeatDiff)) <= HeatRange
                        select r;
                sum = u.Sum(r => {
                    return r.Cnt;
                });
                if (sum > 3)
                {
                    //旧的供应方案不推荐
                    return 0;
                }
            }
            return offset;

        }

    }

    /// <summary>
    /// 反馈模块 供热单元
    /// </summary>
    public class HeatCell : IService.IHeatCell, System.ComponentModel.INotifyPropertyChanged, Misc.ISaveToXml
    {
        /// <summary>
        /// Gain from thickness percent to heat offset, used by the closed-loop Auto path and by
        /// Cal. checkParamErr resets it to 3 when it is outside 1..10.
        /// </summary>
        private double kp = 3;
        //加热比例系数
        public double Kp
        {
            get { return kp; }
            set
            {
                if (kp == value) return;

                kp = value; NotifyPropertyChanged("Kp");
            }
        }
        /// <summary>
        /// Selects the open-loop branch of Auto. Turning it off also clears IsInAutoONo through
        /// HeatCell_PropertyChanged.
        /// </summary>
        private bool isAutoONo = false;
        /// <summary>
        /// 是否启用自动开环操作
        /// </summary>
        public bool IsAutoONo
        {
            get { return isAutoONo; }
            set
            {
                if (isAutoONo == value) return;

                isAutoONo = value; NotifyPropertyChanged("IsAutoONo");
            }
        }
        /// <summary>
        /// Gain used instead of Kp in the open-loop branch. It is reset to 5 when outside 1..10.
        /// </summary>
        private double autoONoKp = 5;
        //在自动开环时的加热比例系数
        public double AutoONoKp
        {
            get { return autoONoKp; }
            set
            {
                if (autoONoKp == value) return;

                autoONoKp = value; NotifyPropertyChanged("AutoONoKp");
            }
        }
        /// <summary>
        /// Gradient limit used by Smooth, compared after scaling by 100 to match the scaled sigmas.
        /// It is reset to 10 when outside 1..50.
        /// </summary>
        private double thresholdHeatSigma = 10;
        //最大热区梯度阈值
        public double ThresholdHeatSigma
        {
            get { return thresholdHeatSigma; }
            set
            {
                if (thresholdHeatSigma == value) return;

                thresholdHeatSigma = value; NotifyPropertyChanged("ThresholdHeatSigma");
            }
        }
        /// <summary>
        /// When true, the closed-loop Auto path skips the automatic Base adjustment; the open-loop
        /// path still performs it.
        /// </summary>
        private bool isForbidUpDown = false;
        //是否禁止热区上下浮动
        public bool IsForbidUpDown
        {
            get { return isForbidUpDown; }
            set
            {
                if (isForbidUpDown == value) return;

                isForbidUpDown = value; NotifyPropertyChanged("IsForbidUpDown");
            }
        }
        /// <summary>
        /// A bolt whose percent magnitude is not above this gets no closed-loop command, and
        /// break-up mode adds it to the magnitude. It is reset to 2 when outside 0..10.
        /// </summary>
        private int ctrlLine = 2;
        //控制线（当螺栓厚度超过这个线时不添加反馈补偿量）
        public int CtrlLine
        {
            get { return ctrlLine; }
            set
            {
                if (ctrlLine == value) return;

                ctrlLine = value; NotifyPropertyChanged("CtrlLine");
            }
        }
        /// <summary>
        /// Enables the extra pass in Auto over the segments returned by MyMath.Break.
        /// </summary>
        private bool isBreakUpMode = false;
        //破裂模式
        public bool IsBreakUpMode
        {
            get { return isBreakUpMode; }
            set
            {
                if (isBreakUpMode == value) return;

                isBreakUpMode = value; NotifyPropertyChanged("IsBreakUpMode");
            }
        }
        private int[] thickpercents;
        //厚度百分比数组，与厚度值数组一一对应，用来计算温度岛
        public int[] ThickPercents
        {
            get { return thickpercents; }
            set
            {
                // The array setters compare references, so they notify only when a new array is
                // assigned. Code that edits elements in place raises the notification itself.
                if (object.Equals(thickpercents, value)) return;

                thickpercents = value; NotifyPropertyChanged("ThickPercents");
            }
        }
        private int[] heats;
        //当前的加热量，与显示值和伴燃对应 0~100
        public int[] Heats
        {
            get { return heats; }
            protected set
            {
                if (object.Equals(heats, value)) return;

                heats = value; NotifyPropertyChanged("Heats");
            }
        }
        /// <summary>
        /// Common shift added to every channel when PreHeats is rebuilt. ModifyBase changes it, and
        /// Init2, ClearOffsets, ModifyPreHeats, ModifyHeats and HeatApply reset it to 0.
        /// </summary>
        private int mbase = 0;
        private int Base
        {
            get { return mbase; }
            set
            {
                if (mbase == value) return;

                mbase = value; NotifyPropertyChanged("Base");
            }
        }
        private int[] offsets;
        //温度偏移量
        public int[] Offsets
        {
            get { return offsets; }
            protected set
            {
                if (object.Equals(offsets, value)) return;

                offsets = value; NotifyPropertyChanged("Offsets");
            }
        }
        /// <summary>
        /// Rebuilt by UpdatePreHeats from Heats, Offsets and Base. Smooth and ModifyPreHeats write
        /// it directly.
        /// </summary>
        private int[] preheats;
        //计算出的供热量数组
        public int[] PreHeats
        {
            get { return preheats; }
            protected set
            {
                if (object.Equals(preheats, value)) return;

                preheats = value; NotifyPropertyChanged("PreHeats");
            }
        }

        /// <summary>
        /// Largest local gradient across PreHeats, converted back from the x100 scaling to heat
        /// units.
        /// </summary>
        private double maxHeatSigma = 0;
        public double MaxHeatSigma
        {
            get { return maxHeatSigma; }
            set
            {
                if (maxHeatSigma == value) return;

                maxHeatSigma = value; NotifyPropertyChanged("MaxHeatSigma");
            }
        }
        /// <summary>
        /// Set true by the open-loop branch of Auto and cleared only when IsAutoONo is turned off.
        /// </summary>
        private bool isInAutoONo = false;
        //是否自动开环中
        public bool IsInAutoONo
        {
            get { return isInAutoONo; }
            protected set
            {
                if (isInAutoONo == value) return;

                isInAutoONo = value; NotifyPropertyChanged("IsInAutoONo");
            }
        }
        /// <summary>
        /// BoltCnt / ChannelCnt, using integer division, is the factor passed to ZoomIn and
        /// ZoomOut. For example, 88 bolts and 44 channels give 2.
        /// </summary>
        private int channelCnt = 0;
        //压膜的数量
        public int ChannelCnt
        {
            get { return channelCnt; }
            set
            {
                if (channelCnt == value) return;

                channelCnt = value; NotifyPropertyChanged("ChannelCnt");
            }
        }
        /// <summary>
        /// Set only by Init2. It sizes ThickPercents and bounds the per-bolt loops, so arrays given
        /// to SetThickPercents need at least this many entries.
        /// </summary>
        private int BoltCnt;
        /// <summary>
        /// Source of stability state and per-bolt data. Auto dereferences it without a null check,
        /// so Init must run before Auto.
        /// </summary>
        HeatBuf mHeatBuf;
        /// <summary>
        /// 供热预设值的调用函数
        /// 参数object类型为HeatCell 
        /// </summary>
        public Func<Object, bool> PreHeatApplyEvent;
        /// <summary>
        /// 供热预设值调用后执行的函数
        /// 参数object类型为HeatCell 
        /// </summary>
        public event Action<Object> AfterHeatApplyEvent;
        /// <summary>
        /// 清除偏移量之后执行的函数
        /// 参数object类型为HeatCell 
        /// </summary>
        public event Action<Object> AfterClearOffsetsEvent;
        /// <summary>
        /// Order matters here. Load restores saved tuning, checkParamErr replaces out-of-range
        /// values, and Init2 sizes the arrays for 88 bolts and 88 channels. The handler is attached
        /// last, so these setup notifications do not reach it.
        /// </summary>
        public HeatCell()
        {
            Load();
            checkParamErr();
            Init2(88,88);
            PropertyChanged += HeatCell_PropertyChanged;

        }
        private void checkParamErr()
        {
            if (Kp < 1 || Kp > 10)
            {
                Kp = 3;
            }
            if (AutoONoKp < 1 || AutoONoKp > 10)
            {
                AutoONoKp = 5;
            }
            if (ThresholdHeatSigma < 1 || ThresholdHeatSigma > 50)
            {
                ThresholdHeatSigma = 10;
            }
            if (CtrlLine < 0 || CtrlLine > 10)
            {
                CtrlLine = 2;
            }
        }
        public void Init(HeatBuf heatBuf)
        {
            mHeatBuf = heatBuf;
        }
        /// <summary>
        /// Allocates fresh zeroed arrays, so calling it again discards all heats, offsets and
        /// thickness percents.
        /// </summary>
        public void Init2(int boltCnt, int channelCnt)
        {
            ChannelCnt = channelCnt;
            BoltCnt = boltCnt;
            Base = 0;
            MaxHeatSigma = 0;
            ThickPercents = new int[BoltCnt];
            Heats = new int[ChannelCnt];
            PreHeats = new int[ChannelCnt];
            Offsets = new int[ChannelCnt];
        }

        private void HeatCell_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsAutoONo")
            {
                if (!IsAutoONo)
                {
                    IsInAutoONo = false;
                }
            }
        }
        /// <summary>
        /// 自动计算供热
        /// </summary>
        public void Auto()
        {
            // Nothing is done until the buffer holds data.
            if (mHeatBuf.mData.Count() == 0) return;
            if (IsAutoONo)
            {
                //当厚度反馈模式为正常模式的时候，才开始工作
                if(mHeatBuf.Stability== STABILITY.OK_CORREL)
                {
                    //自动开环
                    int[] heatcmd = new int[BoltCnt];
                    // Open loop: every bolt gets round(percent × AutoONoKp), for example -3 × 5 =
                    // -15. Per-bolt stability, CtrlLine and Suggest are not consulted.
                    for (int i = 0; i < BoltCnt; i++)
                    {
                        int delt = ThickPercents[i];
                        heatcmd[i] = (int)Math.Round(delt * AutoONoKp);
                    }
                    Offsets = MyMath.ZoomOut(heatcmd, (BoltCnt / ChannelCnt));
                    // Unlike the closed-loop branch, no smoothing is applied, and Base is always
                    // re-centred before applying.
                    UpdatePreHeats();
                    ModifyBase();
                    HeatApply();
                    IsInAutoONo = true;
                }
            }
            else
            {
                // Closed-loop branch, skipped while the buffer reports instability.
                if (!mHeatBuf.IsUnstable())
                {
                    // Current channel heats are expanded to bolts and shifted by OffsetAvgBe0 so
                    // each bolt's value can be handed to Suggest.
                    int[] HeatsInBolt = MyMath.ZoomIn(Heats, BoltCnt / ChannelCnt);
                    //把供热的平均值记录下来
                    int avgheat = (int)Misc.MyMath.Avg(HeatsInBolt);
                    HeatsInBolt = MyMath.OffsetAvgBe0(HeatsInBolt);
                    int[] heatcmd = new int[BoltCnt];
                    for (int i = 0; i < BoltCnt; i++)
                    {
                        // A bolt needs stable data, a valid percent and a magnitude above CtrlLine
                        // to get a command. With CtrlLine 2 and Kp 3, a percent of 4 gives 12
                        // while 2 stays 0; Suggest may then return 0 instead.
                        if (mHeatBuf.mBoltData[i].IsStable && MyBase.ISVALIDATA(ThickPercents[i]) && Math.Abs(ThickPercents[i]) > CtrlLine)
                        {
                            heatcmd[i] = (int)Math.Round(ThickPercents[i] * Kp);
                            heatcmd[i] = mHeatBuf.mBoltData[i].Suggest(ThickPercents[i], HeatsInBolt[i], heatcmd[i]);
                        }
                    }
                    if (IsBreakUpMode)
                    {
                        var lists = MyMath.Break(ThickPercents);
                        if (lists != null)
                        {
                            for (int i = 0; i < lists.Count(); i++)
                            {
                                // Segments narrower than 5 are ignored. A negative Mid is wrapped
                                // by adding BoltCnt, treating the bolts as a ring.
                                if (lists[i].Width < 5) continue;
                                int idx = lists[i].Mid;
                                if (idx < 0) idx += BoltCnt;
                                if (mHeatBuf.mBoltData[idx].IsStable && MyBase.ISVALIDATA(ThickPercents[idx]))
                                {
                                    // The command is pushed further by CtrlLine in the direction
                                    // of the percent: percent 3, CtrlLine 2 and Kp 3 give 15
                                    // instead of 9. It replaces any command set above, even when
                                    // the percent is within CtrlLine.
                                    if (ThickPercents[idx] > 0)
                                        heatcmd[idx] = (int)Math.Round((ThickPercents[idx] + CtrlLine) * Kp);
                                    else
                                        heatcmd[idx] = (int)Math.Round((ThickPercents[idx] - CtrlLine) * Kp);
                                    heatcmd[idx]=mHeatBuf.mBoltData[idx].Suggest(ThickPercents[idx], HeatsInBolt[idx], heatcmd[idx]);
                                }

                            }
                        }
                    }
                    // The new channel offsets replace the old ones entirely before PreHeats is
                    // rebuilt, smoothed, re-centred and applied.
                    Offsets = MyMath.ZoomOut(heatcmd, (BoltCnt / ChannelCnt));
                    UpdatePreHeats();
                    Smooth();
                    if (!IsForbidUpDown) ModifyBase();
                    HeatApply();
                }
            }

        }
        /// <summary>
        /// 设置厚度值
        /// </summary>
        /// <param name="thicks"></param>
        public void SetThickPercents(int[] thicks)
        {
           // MakeThicksFull repairs the caller's array in place before percentages are taken, so
           // the passed array is modified.
           int[] tmp=thicks.Clone() as int[];
            //处理不合格的值
            MakeThicksFull(thicks);
            //求出百分比，由于调节通过百分比进行计算
            ThickPercents = MyMath.GetPercent(thicks);
        }
        /// <summary>
        /// 处理不合格的版坯厚度，补充不连续的点
        /// </summary>
        /// <param name="thicks"></param>
        private void MakeThicksFull(int[] thicks)
        {
            // Collects each run of consecutive invalid entries as a Begin..End index pair.
            List<Range> lists = new List<Range>();
            //处理不合格的值
            int head = -1;
            int end = -1;
            for (int i = 0; i <  BoltCnt; i++)
            {
                if (!MyBase.ISVALIDATA(thicks[i]))
                {
                    if (head == -1)
                    {
                        head = i;
                    }
                    end = i;
                }
                else
                {
                    if (head != -1)
                    {
                        lists.Add(new Range() { Begin = head, End = end });
                        head = -1;
                    }
                }
            }
            // Closes a run that is still open at the last bolt.
            if (head != -1)
            {
                lists.Add(new Range() { Begin = head, End = end });
            }
            if (lists.Count() > 0)
            {
                int lastend = lists.Last().End;
                int firstbegin = lists.First().Begin;
                // Because the bolts form a ring, a run ending at the last bolt and one starting at
                // bolt 0 are joined into the last run. If a single run covers every bolt, it is
                // both first and last, so it is removed and nothing is filled.
                if (firstbegin == 0 && lastend == BoltCnt - 1)
                {
                    //如果最后一段的结束为最后一根,和第一段的开始为第一根，
                    //说明这是完整的一段连续的段误采样
                    //从前向后加
                    lists.Last().End = lists.First().End;
                    lists.RemoveAt(0);
                }
                for (int i = 0; i < lists.Count(); i++)
                {
                    var one = lists[i];
                    //处理值，求出begin 的值
                    int idx = one.Begin - 1;
                    if (idx < 0) idx += BoltCnt;
                    int begin = thicks[idx];
                    //求出end的值
                    idx = one.End + 1;
                    if (idx >= BoltCnt) idx -= BoltCnt;
                    int end2 = thicks[idx];

                    int width = one.Width;
                    // A wrapped run can report a negative Width, which is corrected by adding
                    // BoltCnt.
                    if (width < 0) width += BoltCnt;
                    for (int j = 0; j < width; j++)
                    {
                        idx = one.Begin + j;
                        if (idx >= BoltCnt) idx -= BoltCnt;
                        // Linear interpolation with integer division: between neighbours 100 and
                        // 112, a run of width 3 becomes 103, 106 and 109.
                        thicks[idx] = begin + (j + 1) * (end2 - begin) / (width + 1);

                    }
                }

            }
        }
        /// <summary>
        /// 修改偏移量
        /// </summary>
        /// <param name="idx">需要修改的索引</param>
        /// <param name="change">需要修改的量</param>
        public void ModifyOffset(int idx, int change)
        {
            // An out-of-range index changes nothing but still raises the Offsets notification,
            // which the in-place edit needs.
            if (idx < ChannelCnt && idx >= 0)
            {
                Offsets[idx] += change;
                UpdatePreHeats();
            }
            NotifyPropertyChanged("Offsets");
        }
        /// <summary>
        /// 修改基准线
        /// </summary>
        /// <param name="change"></param>
        public void ModifyBase(int change)
        {
            // Shifts every channel, and rebuilding PreHeats reapplies the 0..100 clamp.
            Base += change;
            UpdatePreHeats();
        }
        /// <summary>
        /// Picks an amount to subtract from Base, using the unclamped sums Heats + Offsets + Base.
        /// The aim is to bring channels back toward 0..100 while holding the average near 50.
        /// </summary>
        private void ModifyBase()
        {
            int[] tmp = new int[ChannelCnt];
            for (int i = 0; i < ChannelCnt; i++)
                tmp[i] = Heats[i] + Offsets[i] + Base;
            int min = tmp.Min();
            int max = tmp.Max();
            int avg = (int)tmp.Average();
            int tmpbase;
            // When both ends are out of range, the average moves to 50. For example, min -10, max
            // 110 and average 60 shift everything down by 10.
            if (min < 0 && max > 100)
            {
                tmpbase = avg - 50;
            }
            else if (max > 100)
            {
                // When only the top overflows, values shift down by the overflow, but not past an
                // average of 50. For example, max 120 and average 60 give 20, capped to 10.
                tmpbase = max - 100;
                if (tmpbase > avg - 50) tmpbase = avg - 50;
            }
            else
            {
                // When nothing exceeds 100, a minimum of 0 or more is also subtracted, which
                // lowers the lowest channel toward 0 without taking the average below 50.
                tmpbase = min;
                if (tmpbase < 0)
                {
                    // A negative minimum is raised, but the average is not taken above 50. For
                    // example, min -20 and average 40 give -10, lifting every channel by 10.
                    if (tmpbase < avg - 50) tmpbase = avg - 50;
                }
                else if (tmpbase > avg - 50)
                {
                    // For example, min 30 with average 70 lowers every channel by 20, while min 30
                    // with average 40 changes nothing.
                    tmpbase = Math.Max(avg - 50, 0);
                }


            }
            Base -=tmpbase;
            UpdatePreHeats();
        }
        /// <summary>
        /// 清除偏移量
        /// </summary>
        public void ClearOffsets()
        {
            // Offsets are zeroed in place, hence the explicit notification. After the rebuild,
            // PreHeats is Heats clamped to 0..100, and AfterClearOffsetsEvent listeners run last.
            Base = 0;
            for (int i = 0; i < ChannelCnt; i++)
            {
                Offsets[i] = 0;
            }
            NotifyPropertyChanged("Offsets");
            UpdatePreHeats();
            AfterClearOffsetsEvent?.Invoke(this);
        }
        /// <summary>
        /// 将预留发热量全部清空，用于回到光油状态时
        /// </summary>
        public void ClearPreHeats()
        {
            // Zero pre-heats make every offset the negative of the current heat.
            int[] heats = new int[ChannelCnt];
            Array.Clear(heats, 0, ChannelCnt);
            ModifyPreHeats(heats);
        }
        /// <summary>
        /// 修改预留发热量
        /// </summary>
        /// <param name="heats">PLC 反馈回来的预留发热量</param>
        public void ModifyPreHeats(int[] heats)
        {
            // An array of the wrong length is ignored. Base is reset, and each offset is set so
            // that Heats + Offsets reproduces the given value, which is stored unclamped; only the
            // gradient maximum is refreshed.
            if (heats.Count() != ChannelCnt) return;
            Base = 0;
            for (int i = 0; i < ChannelCnt; i++)
            {
                PreHeats[i] = heats[i];
                Offsets[i] = PreHeats[i] - Heats[i];
            }
            NotifyPropertyChanged("Offsets");
            NotifyPropertyChanged("PreHeats");
            UpdateHeatSigmas();

        }
        /// <summary>
        /// 修改实时发热量
        /// </summary>
        /// <param name="heats">PLC 反馈回来的实时发热量</param>
        public void ModifyHeats(int[] heats)
        {
            // Only channels whose heat changed get a new offset, so PreHeats stays fixed and the
            // offset absorbs the change. Base is reset even when nothing changed, and
            // notifications fire only if some channel changed.
            if (heats.Count() != ChannelCnt) return;
            bool isOffsetChanged = false;
            Base = 0;
            for (int i = 0; i < ChannelCnt; i++)
            {
                if (Heats[i] != heats[i])
                {
                    isOffsetChanged = true;
                    Heats[i] = heats[i];
                    Offsets[i] = PreHeats[i] - Heats[i];
                }
            }
            if (isOffsetChanged)
            {
                NotifyPropertyChanged("Offsets");
                NotifyPropertyChanged("Heats");
            }
        }
        /// <summary>
        /// 计算供热量
        /// </summary>
        public void Cal()
        {
            // Every bolt gets round(percent × Kp), with no stability, CtrlLine or Suggest
            // filtering. The result is neither smoothed nor applied.
            int[] heatcmd = new int[BoltCnt];
            for (int i = 0; i < BoltCnt; i++)
            {
                double change = ThickPercents[i] * Kp;
                heatcmd[i] = (int)Math.Round(ThickPercents[i] * Kp);
            }
            Offsets = MyMath.ZoomOut(heatcmd, (BoltCnt / ChannelCnt));
            UpdatePreHeats();
        }
        /// <summary>
        /// 预留供热量 梯度平滑算法
        /// </summary>
        /// <param name="heats">预留供热量</param>
        /// <param name="heatsigmas">输出的热量梯度列表</param>
        private void UpdateHeatSigmas(int[] heats, out int[] heatsigmas)
        {
            // Each channel is taken with its two neighbours, wrapping so that channel 0 pairs with
            // the last one. Values are multiplied by 100 before Misc.MyMath.Sigma, and callers
            // divide the integer result by 100 to return to heat units.
            heatsigmas = new int[ChannelCnt];
            for (int i = 0; i < ChannelCnt; i++)
            {
                int[] datas = new int[3];
                int j;
                for (j = 0; j < 3; j++)
                {
                    int k = i - 1 + j;
                    if (k < 0) k = k + ChannelCnt;
                    else if (k >= ChannelCnt) k = k - ChannelCnt;
                    datas[j] = heats[k] * 100;
                }
                heatsigmas[i] = Misc.MyMath.Sigma(datas);
            }
        }
        private void UpdateHeatSigmas()
        {
            int[] heatsigmas;
            UpdateHeatSigmas(PreHeats.ToArray(), out  heatsigmas);
            MaxHeatSigma = heatsigmas.Max() / 100d;
        }
        /// <summary>
        /// 供热量平滑
        /// </summary>
        public void Smooth()
        {
            // Works on a copy. Each pass recomputes gradients and replaces every channel above
            // ThresholdHeatSigma with a weighted mean of itself and its neighbours, reading only
            // the previous pass's values. Passes repeat until one changes nothing.
            int[] heats = PreHeats.ToArray();
            int[] newheats=new int[ChannelCnt];
            int[] heatsigmas;
            bool ischanged = false;
            bool isSmooth = false;
            do
            {
                UpdateHeatSigmas(heats, out heatsigmas);
                ischanged = false;
                for (int i = 0; i < heats.Count(); i++)
                {
                    if (heatsigmas[i] > ThresholdHeatSigma * 100)
                    {
                        int[] datas = new int[3];
                        int j;
                        for (j = 0; j < 3; j++)
                        {
                            int k = i - 1 + j;
                            if (k < 0) k = k + ChannelCnt;
                            else if (k >= ChannelCnt) k = k - ChannelCnt;
                            datas[j] = heats[k];
                        }
                        // For example, 80 between neighbours 40 and 60 gives 13.2 + 27.2 + 19.8 =
                        // 60.2, which rounds to 60.
                        newheats[i] = (int)Math.Round(datas[0] * 0.33 + datas[1] * 0.34 + datas[2] * 0.33);

                        if (newheats[i] != heats[i]) ischanged = true;
                    }else
                    {
                        newheats[i] = heats[i];
                    }
                }
               if(ischanged)
                {
                    for (int i = 0; i < ChannelCnt; i++)
                    {
                        heats[i] = newheats[i];
                    }
                    isSmooth = true;
                }
            } while (ischanged);
            if(isSmooth) {
                //平滑后刷新预供热
                for (int i = 0; i < ChannelCnt; i++)
                {
                    PreHeats[i] = heats[i];
                    // Base is subtracted so that Heats + Offsets + Base still equals the smoothed
                    // value.
                    Offsets[i]=PreHeats[i]-Heats[i]-Base;
                }
                NotifyPropertyChanged("PreHeats");
                NotifyPropertyChanged("Offsets");
                // heatsigmas comes from the last pass, which ran on the final values, so this
                // maximum describes the smoothed result.
                MaxHeatSigma = heatsigmas.Max() /100d;
            }
        }
        /// <summary>
        /// 直接将预留供热赋值到供热
        /// </summary>
        public void HeatApply()
        {
            // A PreHeatApplyEvent handler returning false vetoes the whole apply and leaves every
            // array unchanged.
            if (PreHeatApplyEvent != null)
            {
                if (!PreHeatApplyEvent(this)) return;
            }
            // Heats take the clamped PreHeats while offsets and Base return to 0, so PreHeats
            // still equals Heats + Offsets + Base afterwards.
            for (int i = 0; i < ChannelCnt; i++)
            {
                Offsets[i] = 0;
                int temp = PreHeats[i];
                if (temp < 0)
                {
                    temp = 0;
                }
                else if (temp > 100)
                {
                    temp = 100;
                }
                Heats[i] = temp;

            }
            NotifyPropertyChanged("Offsets");
            NotifyPropertyChanged("Heats");
            Base = 0;
            AfterHeatApplyEvent?.Invoke(this);
        }
        /// <summary>
        /// 预留供热量刷新
        /// 执行时机：1.供热量修改后，
        ///           2.温度岛参数修改之后
        ///           3.偏移量修改后
        /// </summary>
        private void UpdatePreHeats()
        {
            for (int i = 0; i < ChannelCnt; i++)
            {
                // Because of this clamp, PreHeats can differ from Heats + Offsets + Base near the
                // ends of the range, and ModifyBase reads the unclamped sums instead.
                int temp = Heats[i] + Offsets[i] + Base;
                if (temp > 100) temp = 100;
                else if (temp < 0) temp = 0;
                PreHeats[i] = temp;
            }
            UpdateHeatSigmas();
            NotifyPropertyChanged("PreHeats");
        }
        /// <summary>
        /// 应用保存
        /// </summary>
        public void Apply()
        {
          
            // Writes to heatcell.xml only the properties named in GetSavePropertyNames.
            Save();
        }
        private bool Load()
        {
            
            // The constructor ignores this result, and checkParamErr then replaces any
            // out-of-range values.
            return  SaveToXmlHepler.Load("heatcell.xml",this);
        }
        private void Save()
        {
            SaveToXmlHepler.Save("heatcell.xml", this);
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;


        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyname));
            }
        }
        /// <summary>
        /// 实现Misc.SaveToXml接口，用来指定需要存储的参数
        /// 由SaveToXmlHelper辅助函数调用
        /// </summary>
        /// <returns>返回需要存储系统属性的名字数组</returns>
        public string[] GetSavePropertyNames()
        {
                // IsAutoONo and the array properties are not among the stored names.
                return new string[] {
                "Kp","AutoONoKp","ThresholdHeatSigma","IsForbidUpDown","CtrlLine","IsBreakUpMode"
                };
           
        }
    }

}
