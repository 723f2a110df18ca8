/*
 * Rebuilds per-sample detail for a scan pass from timestamped streams. AD batches, motor positions
 * and input-status words are kept in three time-ordered pools, and each AD sample is later given
 * an interpolated position and the input status in force at its time. MarkGrid records one pending
 * pass, and the next AddAD whose batch reaches that pass's time locates where the pass began in
 * the position pool, collects the AD samples in between and hands them to the stored callback.
 * NotifyGridIStatusEvent works at once instead, turning the status pool into position ranges where
 * a subscribed input bit was 0 or 1.
 */
using Misc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BriveNia
{
    partial class QuaviVo7
    {
        
        #region class CreateGridAdv
        /// <summary>
        /// Init must run before a marked grid is served, because the stored owner is the sender
        /// passed to every callback.
        /// </summary>
        class CreateGridAdv
        {
            /// <summary>
            /// The pools are kept in rising time order. AddAD, AddPos and AddIStatus clear them when time
            /// goes backwards.
            /// </summary>
            RList<DataTimeUnit> ADPool = new RList<DataTimeUnit>(60000);
            /// <summary>
            /// Position samples; AddPos skips a sample whose time equals the newest one, so times
            /// here strictly rise.
            /// </summary>
            RList<DataTimeUnit> PosPool = new RList<DataTimeUnit>(60000);
            /// <summary>
            /// Input-status words with the position reported alongside each, searched by GetIStatus
            /// and walked by GetIStatusRange.
            /// </summary>
            RList<DataTimeUnit2> IStatusPool = new RList<DataTimeUnit2>(60000);
            QuaviVo7 quavivo;
            public void Init(QuaviVo7 quavivo)
            {
                this.quavivo = quavivo;
                Clear();
            }

            #region Add
            /// <summary>
            /// last_dt is the time of the final sample in ads, and earlier samples are timed
            /// backwards from it; the batch is stored before any pending mark is checked, so its
            /// samples can be part of the reply.
            /// </summary>
            public void AddAD(int[] ads, DateTime last_dt)
            {
                // Stays MinValue when the pool is empty or was just cleared, which selects the
                // fixed-spacing branch below.
                DateTime adDtLast = DateTime.MinValue;
                if (ADPool.Count > 0)
                {
                    if (last_dt < ADPool.Last().dt)
                    {
                        ADPool.Clear();
                    }
                    else
                    {
                        adDtLast = ADPool.Last().dt;
                    }
                }
                for (int i = 0; i < ads.Count(); i++)
                {
                    DateTime dt;
                    if (adDtLast != DateTime.MinValue)
                    {
                        // Spreads the batch evenly over the gap since the previous batch: 4
                        // samples with an 8 ms gap land 6, 4, 2 and 0 ms before last_dt.
                        dt = last_dt - new TimeSpan((ads.Count() - i - 1) * (last_dt - adDtLast).Ticks / ads.Count());
                    }
                    else
                    {
                        // Fixed spacing of 1.28 ms, i.e. 12800 ticks per step: 3 samples land 2.56
                        // ms, 1.28 ms and 0 ms before last_dt.
                        TimeSpan sp = TimeSpan.FromTicks((long)(10 * 1000L * (ads.Count() - 1 - i) * 1.28));
                        dt = last_dt - sp;
                    }
                    ADPool.RAdd(new DataTimeUnit { data = ads[i], dt = dt });
                }

                if (mGridData != null)
                {
                    // The mark is served only once AD samples reach its time; until then it waits
                    // for later batches.
                    if (last_dt >= mGridData.time)
                    {
                        int start_idx, end_idx;
                        int start_pos;
                        // start_pos is the end of the span where travel begins: the low end going
                        // forward, the high end otherwise.
                        if (mGridData.direction == Misc.DIRECTION.FORWARD)
                        {
                            start_pos = mGridData.pos_start;
                        }
                        else
                        {
                            start_pos = mGridData.pos_start + mGridData.pos_len - 1;
                        }
                        // No position sample at or before the mark's time, so the mark is dropped
                        // without a callback.
                        if (GetIdxFromPosPool(start_pos, mGridData.time, out start_idx, out end_idx) == false)
                        {
                            mGridData = null;
                            return;
                        }

                        // AD samples from the time the pass started up to the mark's time, each
                        // with its position and status.
                        List<GridAdvUnit> dt_data = GetGridAdv(PosPool[start_idx].dt, mGridData.time);

                        mGridData.GridAdvFunc(quavivo, new GridAdvEventArgs()
                        {
                            direction = mGridData.direction,
                            pos_start = mGridData.pos_start,
                            pos_len = mGridData.pos_len,
                            marker = mGridData.marker,
                            dt_data = dt_data
                        });
                        // A mark is served at most once.
                        mGridData = null;
                    }
                }
            }
            public void AddPos(int pos, DateTime time)
            {
                // Going back in time empties the pool; an equal time returns early, which keeps
                // the two entries GetPos interpolates between from sharing a time.
                if (PosPool.Count() > 0)
                {
                    if (time < PosPool.Last().dt)
                    {
                        PosPool.Clear();
                    }
                    else if (time == PosPool.Last().dt)
                    {
                        return;
                    }
                }
                PosPool.RAdd(new DataTimeUnit { data = pos, dt = time });
            }
            public void AddIStatus(ushort istatus, int pos, DateTime time)
            {
                // Unlike AddPos, equal times are kept here, so several status words may share one
                // time.
                if (IStatusPool.Count() > 0)
                {
                    if (time < IStatusPool.Last().dt)
                    {
                        IStatusPool.Clear();
                    }
                }
                IStatusPool.RAdd(new DataTimeUnit2 { istatus = istatus, pos = pos, dt = time });
                
                // Status pushes carry a position too, so they also feed the position pool.
                AddPos(pos, time);
            }
            public void AddPos_Default(int pos, DateTime time)
            {
                // Only seeds an empty pool, so a polled snapshot does not interleave with
                // timestamped pushes.
                if (PosPool.Count() == 0)
                {
                    AddPos(pos, time);
                }
            }
            public void AddIStatus_Default(ushort istatus, int pos, DateTime time)
            {
                // Same seeding rule as AddPos_Default, for the status pool.
                if (IStatusPool.Count() == 0)
                {
                    AddIStatus(istatus, pos, time);
                }
            }
            #endregion
            public void Clear()
            {
                PosPool.Clear();
                ADPool.Clear();
                IStatusPool.Clear();
                // The cursor indexes IStatusPool, so it must be reset whenever the pool is
                // emptied.
                istatus_start_idx = -1;
            }
            #region Gets
            /// <summary>
            /// Finds where the latest pass toward the current position began. end_idx is the newest
            /// sample at or before endtime; from there it walks back while each older distinct
            /// position is strictly closer to start_pos. With start_pos 100 and positions, newest
            /// first, 500, 300, 120, 90, 60, the distances fall 400, 200, 20, 10 and then rise to
            /// 40, so start_idx points at 90. Returns false only when no sample is that old.
            /// </summary>
            bool GetIdxFromPosPool(int start_pos, DateTime endtime, out int start_idx, out int end_idx)
            {
                start_idx = -1;
                end_idx = -1;

                for (int i = 0; i < PosPool.Count; i++)
                {
                    int idx = PosPool.Count - 1 - i;
                    if (PosPool[idx].dt <= endtime)
                    {
                        end_idx = idx;
                        break;
                    }
                }
                if (end_idx == -1) return false;

                int lastdata = int.MinValue;
                int lastdataidx = -1;
                for (int i = end_idx; i >= 0; i--)
                {
                    int data = PosPool[i].data;
                    if (lastdata == int.MinValue)
                    {
                        lastdata = data;
                        lastdataidx = i;
                    }
                    else
                    {
                        // Repeated positions (motor standing still) are skipped, so a pause does
                        // not end the walk.
                        if (lastdata == data) continue;
                        if (Math.Abs(data - start_pos) > Math.Abs(lastdata - start_pos))
                        {
                            start_idx = lastdataidx;
                            return true;
                        }
                        else if (Math.Abs(data - start_pos) == Math.Abs(lastdata - start_pos))
                        {
                            start_idx = lastdataidx;
                            return true;
                        }
                        else
                        {
                            lastdata = data;
                            lastdataidx = i;
                        }
                    }
                }
                // Every older sample kept getting closer, so the pass starts at the oldest sample
                // held.
                start_idx = 0;
                return true;
            }
            #region IStatus


            /// <summary>
            /// Index of the last status entry returned; lets successive lookups scan from near the
            /// previous answer instead of from the newest entry.
            /// </summary>
            int istatus_start_idx = -1;


            /// <summary>
            /// Returns the status of the newest entry whose time is at or before time, and leaves
            /// the cursor on it. From a valid cursor it scans backward, or forward when the cursor
            /// entry already qualifies, so lookups work in either time direction.
            /// </summary>
            ushort GetIStatus(DateTime time)
            {
                int idx = istatus_start_idx;
                if (idx >= 0 && idx < IStatusPool.Count())
                {
                    for (int i = idx; i >= 0; i--)
                    {
                        int idx2 = i;
                        if (time >= IStatusPool[idx2].dt)
                        {
                            if (idx2 == idx)
                            {
                                // Moves forward until an entry is later than time; the one before
                                // it is the answer, so among equal times the newest wins.
                                for (int i2 = idx + 1; i2 < IStatusPool.Count(); i2++)
                                {
                                    idx2 = i2;
                                    if (time < IStatusPool[idx2].dt)
                                    {
                                        istatus_start_idx = idx2 - 1;
                                        return IStatusPool[istatus_start_idx].istatus;
                                    }
                                }
                                // No later entry exceeds time, so the answer is the newest entry.
                                istatus_start_idx = idx2;
                                return IStatusPool[istatus_start_idx].istatus;
                            }
                            else
                            {
                                istatus_start_idx = idx2;
                                return IStatusPool[istatus_start_idx].istatus;
                            }
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < IStatusPool.Count; i++)
                    {
                        int idx2 = IStatusPool.Count - 1 - i;
                        if (time >= IStatusPool[idx2].dt)
                        {
                            istatus_start_idx = idx2;
                            return IStatusPool[istatus_start_idx].istatus;
                        }
                    }
                }


                // Reached only when time is earlier than every entry (the first entry is used) or
                // the pool is empty (0xFF and cursor -1).
                if (IStatusPool.Count() > 0)
                {
                    istatus_start_idx = 0;
                    return IStatusPool[istatus_start_idx].istatus;
                }
                else
                {
                    istatus_start_idx = -1;
                    return 0xFF;
                }
            }
            /// <summary>
            /// Exposes the cursor so a caller can walk on from the matched entry; -1 means the pool
            /// was empty.
            /// </summary>
            ushort GetIStatus(DateTime time, out int istatus_idx)
            {
                ushort istatus = GetIStatus(time);
                istatus_idx = istatus_start_idx;
                return istatus;
            }
            #endregion
            

            /// <summary>
            /// Interpolates, or extrapolates outside the pair, along the line through entries idx
            /// and idx+1. With 100 at 0 ms and 200 at 10 ms, time 4 ms gives -100 × -6 / -10 + 200
            /// = 140. The cast truncates toward zero.
            /// </summary>
            int GetPos(DateTime time, int idx)
            {
                if (PosPool.Count < 0) return int.MinValue;
                if (PosPool.Count == 1) return PosPool[0].data;
                if (idx < 0) idx = 0;
                // An index past the end is pulled back to the last pair.
                if (idx >= PosPool.Count()) idx = PosPool.Count() - 2;
                double spos = PosPool[idx].data - PosPool[idx + 1].data;
                TimeSpan stickspan = (PosPool[idx].dt - PosPool[idx + 1].dt);
                double sposspan = spos * (time - PosPool[idx + 1].dt).Ticks / stickspan.Ticks;
                return (int)(sposspan + PosPool[idx + 1].data);
            }
            /// <summary>
            /// Picks the newest sample at or before dt and interpolates with the sample after it.
            /// </summary>
            int GetPos(DateTime dt)
            {
                int idx = -1;
                for (int i = 0; i < PosPool.Count; i++)
                {
                    int idx2 = PosPool.Count - 1 - i;
                    if (PosPool[idx2].dt <= dt)
                    {
                        idx = idx2;
                        break;
                    }
                }

                // When that sample is the newest, steps back one so the last two samples are used
                // and later times are extrapolated.
                if (idx == (PosPool.Count - 1))
                {
                    idx--;
                }
                else if (idx == -1)
                {
                    // When dt is older than every sample, the first two samples are used.
                    idx = 0;
                }
                return GetPos(dt, idx);
            }
            /// <summary>
            /// Scans AD samples newest first and stops at the first one older than start_dt;
            /// samples newer than end_dt are skipped, not stored.
            /// </summary>
            List<GridAdvUnit> GetGridAdv(DateTime start_dt, DateTime end_dt)
            {
                List<GridAdvUnit> dt_data = new List<GridAdvUnit>();
                for (int i = 0; i < ADPool.Count(); i++)
                {
                    int idx = ADPool.Count() - 1 - i;
                    if (ADPool[idx].dt < start_dt)
                    {
                        break;
                    }
                    if (ADPool[idx].dt <= end_dt)
                    {
                        GridAdvUnit o = new GridAdvUnit();
                        o.dt = ADPool[idx].dt;
                        o.ad = ADPool[idx].data;
                        o.pos = GetPos(o.dt);
                        o.istatus = GetIStatus(o.dt);
                        dt_data.Add(o);
                    }
                }
                // Restores oldest-first order for the callback.
                dt_data.Reverse();
                return dt_data;
            }
            #endregion

            /// <summary>
            /// The single pending mark; AddAD serves it and then clears it.
            /// </summary>
            GridData mGridData = null;
            /// <summary>
            /// Replaces any mark not yet served, so only the latest grid waits for AD data.
            /// </summary>
            public void MarkGrid(Misc.DIRECTION direction, int pos_start, int pos_len, int marker, DateTime dt, GridAdvEventHandler func)
            {
                mGridData = new GridData
                {
                    direction = direction,
                    pos_start = pos_start,
                    pos_len = pos_len,
                    marker = marker,
                    time = dt,
                    GridAdvFunc = func
                };
            }

            #region Grid IStatus Event
            /// <summary>
            /// One subscriber group per input bit number; the event holds every handler registered
            /// for that bit.
            /// </summary>
            class gridistatuspush
            {
                public int istatus_no;
                public event GridIStatusEventHander GridIStatusEvent;
                public void Notify(object sender, GridIStatusEventArgs e)
                {
                    if (GridIStatusEvent != null)
                    {
                        GridIStatusEvent(sender, e);
                    }
                }
                public bool IsNoEvent()
                {
                    if (GridIStatusEvent == null) return true;
                    return false;
                }
            }
            List<gridistatuspush> mGridIStatusEventList = new List<gridistatuspush>();
            /// <summary>
            /// Adds func to the existing group for istatus_no, or creates that group, so each bit
            /// number has at most one group.
            /// </summary>
            public void GridIStatusEventAdd(int istatus_no,GridIStatusEventHander func)
            {
                var _ret = mGridIStatusEventList.Where(_g => _g.istatus_no == istatus_no);
                gridistatuspush _push;
                if (_ret.Count() > 0)
                {
                    _push = _ret.First();
                    _push.GridIStatusEvent += func;
                    return;
                }
                else
                {
                    _push = new gridistatuspush { istatus_no = istatus_no };
                    _push.GridIStatusEvent += func;
                    mGridIStatusEventList.Add(_push);
                }

            }
            /// <summary>
            /// Removes func and drops the group once it has no handlers left; an unknown bit number
            /// is ignored.
            /// </summary>
            public void GridIStatusEventDel(int istatus_no, GridIStatusEventHander func)
            {
                var _ret = mGridIStatusEventList.Where(_g => _g.istatus_no == istatus_no);
                gridistatuspush _push;
                if (_ret.Count() > 0)
                {
                    _push = _ret.First();
                    _push.GridIStatusEvent -= func;
                    if (_push.IsNoEvent())
                    {
                        mGridIStatusEventList.Remove(_push);
                    }
                    return;
                }
            }
            /// <summary>
            /// Runs at once for the pass ending at dt, using the statuses already pooled, and calls
            /// each subscribed group with that bit's 0 and 1 ranges.
            /// </summary>
            public void NotifyGridIStatusEvent(Misc.DIRECTION direction, int pos_start, int pos_len, int marker, DateTime dt)
            {
                if (mGridIStatusEventList.Count() <= 0) return;
                int start_pos;
                int end_pos;
                
                // start_pos is where travel began and end_pos where it finished, so the ranges are
                // built in travel order.
                if (direction == Misc.DIRECTION.FORWARD)
                {
                    start_pos = pos_start;
                    end_pos = pos_start + pos_len - 1;
                }
                else
                {
                    start_pos = pos_start + pos_len - 1;
                    end_pos = pos_start;
                }
                int start_idx, end_idx;
                bool ret = GetIdxFromPosPool(start_pos, dt, out start_idx, out end_idx);
                // Without a position sample at or before dt no group is notified.
                if (!ret) return;
                DateTime dt_start = PosPool[start_idx].dt;
                DateTime dt_end = dt;

                foreach (var _g in mGridIStatusEventList)
                {
                    List<Misc.Range> data0;
                    List<Misc.Range> data1;
                    GetIStatusRange(_g.istatus_no, dt_start, dt_end, direction, start_pos, end_pos, out data0, out data1);

                    _g.Notify(quavivo, new GridIStatusEventArgs
                    {
                        direction = direction,
                        istatus_no = _g.istatus_no,
                        marker = marker,
                        pos_start = pos_start,
                        pos_len = pos_len,
                        data_0 = data0,
                        data_1 = data1,
                    });
                }
            }
            /// <summary>
            /// Splits the travelled span into ranges where input bit istatus_no - 1 was 1 (data1)
            /// or 0 (data0), with each boundary at the position stored with the status entry where
            /// the bit changed. Both lists come out ordered from low to high position.
            /// </summary>
            private void GetIStatusRange(int istatus_no, DateTime start_dt, DateTime end_dt, Misc.DIRECTION direction, int start_pos, int end_pos,
                out List<Misc.Range> data0, out List<Misc.Range> data1)
            {
                data0 = new List<Misc.Range>();
                data1 = new List<Misc.Range>();
                

                // Forces a full lookup from the newest entry, whatever position earlier lookups
                // left the cursor at.
                istatus_start_idx = -1;
                int idx;
                ushort istatus = GetIStatus(start_dt, out idx);
                if (idx == -1)
                {
                    //start_dt istatus 不存在
                    if (direction == Misc.DIRECTION.FORWARD) data1.Add(new Misc.Range { Begin = start_pos, End = end_pos });
                    else data1.Add(new Misc.Range { Begin = end_pos, End = start_pos });
                }
                else
                {
                    // istatus_no is counted from 1, so the bit index is one less.
                    bool last_val = MyBase.CHECKBIT(istatus, istatus_no - 1);

                    Misc.Range r = new Misc.Range();
                    r.Begin = start_pos;

                    for (int i = idx + 1; i < IStatusPool.Count(); i++)
                    {
                        istatus = IStatusPool[i].istatus;
                        int pos = IStatusPool[i].pos;
                        bool new_val = MyBase.CHECKBIT(istatus, istatus_no - 1);

                        // Only status entries after the pass start and before end_dt can split a
                        // range.
                        if (IStatusPool[i].dt >= end_dt) break;

                        if (new_val != last_val)
                        {
                            r.End = pos;
                            if (last_val) data1.Add(r);
                            else data0.Add(r);

                            last_val = new_val;
                            r = new Misc.Range();
                            r.Begin = pos;
                        }
                    }
                    r.End = end_pos;
                    if (last_val) data1.Add(r);
                    else data0.Add(r);

                    if (direction == Misc.DIRECTION.FORWARD)
                    {
                        // Forward ranges lose their last position so neighbours do not share the
                        // change point: a change recorded at 40 gives one range ending at 39 and
                        // the next starting at 40.
                        for (int i = 0; i < data0.Count(); i++)
                        {
                            data0[i].End -= 1;
                        }
                        for (int i = 0; i < data1.Count(); i++)
                        {
                            data1[i].End -= 1;
                        }
                    }
                    else
                    {
                        // Backward ranges are built high to low, so each End moves one toward the
                        // start and the ends are swapped: ranges 99..60 and 60..0 become 61..99
                        // and 1..60, and the list is then reversed.
                        for (int i = 0; i < data0.Count(); i++)
                        {
                            data0[i].End += 1;
                            int t = data0[i].End;
                            data0[i].End = data0[i].Begin;
                            data0[i].Begin = t;
                        }
                        data0.Reverse();
                        for (int i = 0; i < data1.Count(); i++)
                        {
                            data1[i].End += 1;
                            int t = data1[i].End;
                            data1[i].End = data1[i].Begin;
                            data1[i].Begin = t;
                        }
                        data1.Reverse();
                    }
                }
            }
            #endregion

            /// <summary>
            /// One pooled sample: an AD value or a position, with its time.
            /// </summary>
            struct DataTimeUnit
            {
                public int data;
                public DateTime dt;
                public override string ToString()
                {
                    return data.ToString() + " |" + dt.Ticks.ToString();
                }
            }
            /// <summary>
            /// One pooled status word with the position reported with it.
            /// </summary>
            struct DataTimeUnit2
            {
                public ushort istatus;
                public int pos;
                public DateTime dt;
                public override string ToString()
                {
                    return pos.ToString() + "(" + istatus.ToString("X2") + ") |" + dt.ToString();
                }
            }
            
            /// <summary>
            /// The pass waiting for AD data: its span, direction, marker, time and the callback to
            /// call.
            /// </summary>
            class GridData
            {
                public Misc.DIRECTION direction;
                public int pos_start;
                public int pos_len;
                public int marker;
                public DateTime time;
                public GridAdvEventHandler GridAdvFunc;
            }
        }
        #endregion
    }
}
