/*
 * Manages thickness and heat snapshots. After Refresh, the row at index 0 stands for the live
 * difference built from HeatList2, and the other rows are saved snapshots identified by bookmark
 * on mSnapShotBuf. Selecting a row moves the focus flag and updates CurrData: row 0 takes the
 * locally built h2Diff, while other rows are fetched asynchronously. Saving the live row stores it
 * under a new bookmark before sending it, and HeatListHelper recomputes whenever CurrData changes.
 * Init must run before Refresh, and Refresh must fill the list before any selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using LANROTEC.FeedbackRenZiJia.Client;
using LANROTEC.FeedbackRenZiJia.Common;
using FObjBase;

namespace LANROTEC.FeedbackRenZiJia.UI.Client
{
    public class SnapShot : INotifyPropertyChanged
    {
        #region Notify
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
        #endregion

        int bookmark;
        public int Bookmark { get { return bookmark; } set { if (bookmark != value) { bookmark = value; NotifyPropertyChanged("Bookmark"); } } }


        bool isFocusd = false;
        public bool IsFocused { get { return isFocusd; } set { if (isFocusd != value) { isFocusd = value; NotifyPropertyChanged("IsFocused"); } } }
    }

    public class SnapShotList : INotifyPropertyChanged
    {
        #region Notify
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
        #endregion


        public ObservableCollection<SnapShot> mList = new ObservableCollection<SnapShot>();

        SnapShotBufServiceClient mSnapShotBuf;

        HeatList2 h2;

        /// <summary>
        /// Reused live snapshot. Its Thicks and Heats are HeatList2's array references, not copies,
        /// so later writes into those arrays show through here.
        /// </summary>
        LanrotecData_SnapShot h2Diff = null;

        LanrotecData_SnapShot currData = null;
        /// <summary>
        /// object.Equals means reassigning the same instance raises nothing, which is why callers
        /// also raise CurrData explicitly.
        /// </summary>
        public LanrotecData_SnapShot CurrData { get { return currData; } set { if (object.Equals(currData, value)) return; currData = value; NotifyPropertyChanged("CurrData"); } }

        private int curridx = 0;
        public int CurrIdx { get { return curridx; } set { if (curridx != value) { curridx = value; NotifyPropertyChanged("CurrIdx"); } } }

        private bool isIdx0 = false;
        public bool IsIdx0 { get { return isIdx0; } set { if (isIdx0 != value) { isIdx0 = value; NotifyPropertyChanged("IsIdx0"); } } }

        public void Init(HeatList2 h2)
        {
            mSnapShotBuf = TDGage.Current.mSnapShotBuf;
            this.h2 = h2;
            this.h2.PropertyChanged += h2_PropertyChanged;
        }

        /// <summary>
        /// Rewrites h2Diff in place each time DataDiff fires, taking the origin bolt and angle from
        /// the first record. It reaches CurrData only while row 0 is selected.
        /// </summary>
        void h2_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DataDiff")
            {
                if (h2Diff == null) h2Diff = new LanrotecData_SnapShot();
                this.h2Diff.BM1_BeginTime = h2.flydata1.Time;
                this.h2Diff.BM1_EndTime = h2.flydata1.EndTime;
                this.h2Diff.BM1_Direction = h2.flydata1.Direction;
                this.h2Diff.BM2_BeginTime = h2.flydata2.Time;
                this.h2Diff.BM2_EndTime = h2.flydata2.EndTime;
                this.h2Diff.BM2_Direction = h2.flydata2.Direction;
                this.h2Diff.OrgBoltNo = h2.flydata1.OrgBoltNo;
                this.h2Diff.RAngle = h2.flydata1.RAngle;
                this.h2Diff.Thicks = h2.Org_ThickPercentDiff;
                this.h2Diff.Heats = h2.Org_HeatDiff;

                if(CurrIdx == 0)
                {
                    CurrData = h2Diff;
                    NotifyPropertyChanged("CurrData");
                }

            }
        }

        /// <summary>
        /// Rebuilds the list from the server's bookmark list: an empty row 0 for the live diff,
        /// then one row per bookmark. A null or non-list reply leaves only row 0. The previous
        /// CurrIdx is then reselected, falling back to 0 if it is now out of range.
        /// </summary>
        public void Refresh()
        {
            mSnapShotBuf.GetList((s, retData) =>
            {
                var t = retData as List<int>;
                mList.Clear();
                mList.Add(new SnapShot());
                if (t != null)
                {
                    for (int i = 0; i < t.Count(); i++)
                    {
                        mList.Add(new SnapShot() { Bookmark = t[i] });
                    }
                    
                }
                GetSnapShot_Idx(CurrIdx);
            }, this);
        }

        /// <summary>
        /// Every row with a matching bookmark triggers a selection, so with duplicates the last one
        /// ends up selected; an unknown bookmark selects nothing.
        /// </summary>
        public void GetSnapShot(int bookmark)
        {
            for (int i = 0; i < mList.Count(); i++)
            {
                if (mList[i].Bookmark == bookmark)
                {
                    GetSnapShot_Idx(i);
                }
            }
        }

        /// <summary>
        /// An out-of-range index falls back to row 0, and mList must not be empty. The old row is
        /// unfocused before the new one is focused, so a single row stays focused.
        /// </summary>
        private void UpdateIsFocused(int idx)
        {
            if (idx >= mList.Count()) idx = 0;
            else if (idx < 0) idx = 0;
            
            if(CurrIdx >= 0 && CurrIdx < mList.Count())
                mList[CurrIdx].IsFocused = false;

            CurrIdx = idx;

            if (CurrIdx == 0) IsIdx0 = true;
            else IsIdx0 = false;

            mList[CurrIdx].IsFocused = true;
        }

        private void GetSnapShot_Idx(int idx)
        {
            UpdateIsFocused(idx);
                // Saved rows arrive asynchronously, and CurrData keeps the previous data until the
                // reply comes. A reply of another type sets CurrData to null, which HeatListHelper
                // ignores.
                if (CurrIdx != 0)
                {
                    mSnapShotBuf.Get(mList[CurrIdx].Bookmark, (s, retData) =>
                    {
                        CurrData = retData as LanrotecData_SnapShot;
                        NotifyPropertyChanged("CurrData");
                    }, this);
                }
                else
                {
                    CurrData = h2Diff;
                    NotifyPropertyChanged("CurrData");
                }
        }

        /// <summary>
        /// Row 0 cannot be deleted. After removal the same index is reselected, which is the next
        /// row. With rows 0, 1 and 2 and row 2 selected, removing it leaves two rows, and index 2
        /// falls back to 0.
        /// </summary>
        public void DelSnapShot()
        {
            if (CurrIdx != 0)
            {
                mSnapShotBuf.Del(mList[CurrIdx].Bookmark);
                mList.RemoveAt(CurrIdx);
                GetSnapShot_Idx(CurrIdx);
            }
        }

        public void SetSnapShot()
        {
            if (CurrData == null) return;
            // Bookmark 0 marks the live diff. A random unused bookmark from 0 to 999 is chosen,
            // and since row 0 already holds 0 the new one is never 0. A fresh object filled
            // through Copy takes the bookmark, so h2Diff keeps bookmark 0 while h2_PropertyChanged
            // goes on rewriting it. A nonzero bookmark skips all this and saves CurrData again
            // under its own bookmark.
            if (CurrData.Bookmark == 0)
            {
                int bookmark;
                var t = new Random();
                for (; ; )
                {
                    bookmark = t.Next(1000);
                    var x = (from s in mList where s.Bookmark == bookmark select s).Count();
                    if (x > 0) continue;
                    else break;
                }

                LanrotecData_SnapShot t_flydata = new LanrotecData_SnapShot();
                t_flydata.Copy(CurrData);
                CurrData = t_flydata;
                t_flydata.Bookmark = bookmark;
                mList.Add(new SnapShot() { Bookmark = bookmark });
                UpdateIsFocused(mList.Count() - 1);
                
            }
            mSnapShotBuf.Set(CurrData);
        }
    }
}
