/*
 * Keeps a timestamped history of heater output arrays and raises PropertyChanged for Last whenever
 * a snapshot is stored. Add(heats) stores a snapshot only when the array differs from the newest
 * one, and each stored array is a copy. The constructor and Init seed an all-zero snapshot, so
 * Get() and the comparison in Add start with an entry. Get(dt) looks up the snapshot that was in
 * force before a given time.
 */
using System;
using System.Linq;
using System.ComponentModel;
using LANROTEC.FeedbackRenZiJia.Common;
using Misc;

namespace LANROTEC.FeedbackRenZiJia.Server
{
    public class HeatChanged : INotifyPropertyChanged
    {
        /// <summary>
        /// Length of the all-zero seed snapshot; Init replaces it and reseeds the history only when
        /// the count changes.
        /// </summary>
        int channelcnt = 44;
        DateTime last = DateTime.MinValue;
        public RList<ITEM> mItem;
        public DateTime Last
        {
            get { return last; }
            set
            {
                if (last != value)
                {
                    last = value;
                    NotifyPropertyChanged("Last");
                }
            }
        }

        public class ITEM
        {
            public DateTime Time;
            public int No;
            public int[] Heats;
        }
        public HeatChanged()
        {
            mItem = new RList<ITEM>(30);
            Add(new int[channelcnt], DateTime.Now);
        }

        public bool Add(int[] heats)
        {
            // Skips storing when the new array equals the newest snapshot, so repeated identical
            // readings add no entries.
            if (mItem.Count() == 0 || !IsSame(mItem.Last().Heats, heats))
            {
                return Add(heats, DateTime.Now);
            }
            return false;
        }

        public bool Add(int[] heats, DateTime time)
        {
            ITEM item = new ITEM();
            item.Heats = heats.Clone() as int[];
            item.Time = time;

            mItem.RAdd(item);
            item.No = mItem.GetLastNo();
            // Last raises PropertyChanged only when the time differs, so two adds with the same
            // DateTime.Now notify once.
            Last = item.Time;
            return true;
        }
        bool IsSame(int[] heats1, int[] heats2)
        {
            // Compares only heats1.Length elements, so heats2 must be at least that long or
            // indexing throws.
            int cnt = heats1.Count();
            for (int i = 0; i < cnt; i++)
            {
                if (heats1[i] != heats2[i]) return false;
            }
            return true;
        }
        public ITEM Get(DateTime dt)
        {
            // Scans from newest to oldest for the first snapshot strictly before dt: with times
            // 10:00, 10:05, 10:10 and dt 10:07 it returns 10:05; with dt 10:00 nothing matches and
            // it falls back to the oldest entry.
            for (int i = 0; i < mItem.Count(); i++)
            {
                int idx = mItem.Count() - i - 1;
                if (mItem[idx].Time < dt)
                {
                    return mItem[idx];
                }
            }
            return mItem.First();
        }
        public ITEM Get()
        {
            return mItem.Last();
        }
        public void Init(int channelcnt)
        {
            if (this.channelcnt != channelcnt)
            {
                this.channelcnt = channelcnt;
                mItem.Clear();
                Add(new int[channelcnt], DateTime.Now);
            }
        }
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
        #endregion
    }
}
