/*
 * Records the positions reported by status-changed events, grouped by the scan number that is
 * current when each one arrives, and estimates when a given position was passed in a given scan.
 * Init subscribes the handler, and ScanNo must be set before a scan's samples arrive, because a
 * new list starts only when ScanNo differs from the newest list's number. GetTime picks the list
 * for the requested scan and interpolates between two of its samples. Each change of requested
 * scan also prunes older lists through Clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BriveNia;

namespace LANROTEC.Thick.BlowingScan.Server
{
    public class ScanPosDetect
    {
        public int ScanNo
        {
            get { return scanNo; }
            set { if (this.scanNo != value) this.scanNo = value; }
        }
        private int scanNo = 0;

        /// <summary>
        /// Removes every list from the front up to and including the one offset places from
        /// scanNo's list. For example, with offset -8 and that list at index 10, indexes 0 to 2 go
        /// and eight lists stay before it. Nothing is removed if scanNo is absent or the shifted
        /// index is negative.
        /// </summary>
        public void Clear(int scanNo, int offset)
        {
            if (mPosLists.Count == 0) return;

            int idx = mPosLists.FindIndex(pl => pl.scanNo == scanNo);
            if (idx == -1) return;

            idx += offset;
            if (idx < 0) return;

            mPosLists.RemoveRange(0, idx + 1);
        }

        public void Clear()
        {
            mPosLists.Clear();
        }

        class PosCell
        {
            public DateTime dt;
            public int position;

            public override string ToString()
            {
                return dt.ToString() + " pos=" + position.ToString();
            }
        }

        class PosCellList
        {
            public int scanNo;
            /// <summary>
            /// A repeated position only refreshes the last cell's time, so adjacent cells never
            /// share a position and the interpolation below never divides by zero.
            /// </summary>
            public void Add(int position, DateTime dt)
            {
                if (mPosList.Count() > 0)
                {
                    if (mPosList.Last().position == position)
                    {
                        mPosList.Last().dt = dt;
                        return;
                    }
                }

                mPosList.Add(new PosCell() { position = position, dt = dt });
            }

            private List<PosCell> mPosList = new List<PosCell>();

            /// <summary>
            /// Fits a line through cells idx and idx+1 and reads off the time for position. With
            /// 100 at t and 200 at t+1s, position 150 gives t+0.5s, and 250 extrapolates to t+1.5s.
            /// </summary>
            private DateTime GetTime(int position, int idx)
            {
                double sp = (mPosList[idx].position - mPosList[idx + 1].position);
                TimeSpan tsp = (mPosList[idx].dt - mPosList[idx + 1].dt);
                long dsp = (long)((position - mPosList[idx + 1].position) / sp * tsp.Ticks);
                return mPosList[idx + 1].dt + new TimeSpan(dsp);
            }

            /// <summary>
            /// Returns 0 inside the recorded span, -1 at or before the first sample and 1 past the
            /// last, extrapolating in those two cases. It returns -1 with MinValue when fewer than
            /// two samples exist.
            /// </summary>
            public int GetTime(int position, out DateTime dt)
            {
                dt = DateTime.MinValue;

                if (mPosList.Count < 2) return -1;

                Misc.DIRECTION dir;
                if (mPosList.First().position < mPosList.Last().position) dir = Misc.DIRECTION.POSITIVE;
                else dir = Misc.DIRECTION.NEGATIVE;

                int idx;
                if (dir == Misc.DIRECTION.POSITIVE)
                {
                    idx = mPosList.FindIndex(p => position <= p.position);
                }
                else
                {
                    idx = mPosList.FindIndex(p => position >= p.position);
                }

                if (idx == -1)
                {
                    dt = GetTime(position, mPosList.Count - 2);
                    return 1;
                }
                else if (idx == 0)
                {
                    dt = GetTime(position, 0);
                    return -1;
                }
                else
                {
                    dt = GetTime(position, idx - 1);
                    return 0;
                }
            }
        }

        private List<PosCellList> mPosLists = new List<PosCellList>();

        private int lastGetTimeScanNo = -1;


        public ScanPosDetect()
        {
        }

        public void Init(IQuaviVo quavivo)
        {
            quavivo.IStatusChangedEvent += new IStatusChangedEventHandler(quavivo_IStatusChangedEvent);
        }

        /// <summary>
        /// The event's position and time are stored in the newest list, which is replaced by a new
        /// one whenever ScanNo has changed.
        /// </summary>
        void quavivo_IStatusChangedEvent(object sender, IStatusChangedEventArgs e)
        {
            if (mPosLists.Count == 0)
                mPosLists.Add(new PosCellList() { scanNo = this.ScanNo });
            else
            {
                var last = mPosLists.Last();
                if (last.scanNo != this.ScanNo)
                {
                    mPosLists.Add(new PosCellList() { scanNo = this.ScanNo });
                }
            }

            var last_one = mPosLists.Last();
            last_one.Add(e.Position, e.Time);
        }

        public int GetTime(int position, int scanNo, out DateTime dt)
        {
            if (this.lastGetTimeScanNo != scanNo)
            {
                // Keeps the previously requested scan's list and the eight before it, dropping
                // older lists.
                Clear(this.lastGetTimeScanNo, -8);
                this.lastGetTimeScanNo = scanNo;
            }

            dt = DateTime.MinValue;

            // 1 also covers nothing recorded yet, or no list for this scan.
            if (mPosLists.Count == 0) return 1;

            int ideta = scanNo - mPosLists[0].scanNo;
            // -2: the scan is older than the oldest retained list.
            if (ideta < 0)
            {
                return -2;
            }

            var plstidx = mPosLists.FindIndex(pl => pl.scanNo == scanNo);

            if (plstidx == -1) return 1;

            var plst = mPosLists[plstidx];

            var code = plst.GetTime(position, out dt);
            // An out-of-range answer is accepted as 0 when a later list exists (for 1) or an
            // earlier one exists (for -1).
            if (code == 1 && plstidx != (mPosLists.Count - 1)) return 0;
            else if (code == -1 && plstidx != 0) return 0;
            else
                return code;

        }
    }
}
