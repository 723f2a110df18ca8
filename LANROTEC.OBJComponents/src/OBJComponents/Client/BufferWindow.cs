/*
 * Keeps an observable, page-sized slice of an IBuffer<T> in Record, where items carry consecutive
 * integer IDs and the slice is the Size IDs ending at WindowID. The window either follows the
 * buffer's newest entries (IsKeepNewest) or stays on a page the caller moved to. GetWindow asks
 * the buffer for records asynchronously, and push merges each reply into Record before FitWindow
 * trims it back to the window. Buffer events feed the same push/remove path. WindowID, Count and
 * NewestID changes recompute the page counters through updatePageInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using LANROTEC.OBJComponents.IService;
using System.Collections.ObjectModel;
using LANROTEC.OBJComponents.Common;
using FObjBase;

namespace LANROTEC.OBJComponents.Client
{
    /// <summary>
    /// Record is kept as a run of consecutive IDs ending at RecordLastID, so its first ID is
    /// RecordLastID - Record.Count + 1; push, remove and FitWindow all rely on that.
    /// </summary>
    public class BufferWindow<T>
        : INotifyPropertyChanged
        , IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// ID of the last item in Record, reset to 0 whenever Record is cleared; like every
        /// property here, the setter returns early on an equal value, so PropertyChanged fires only
        /// on real changes.
        /// </summary>
        public Int32 RecordLastID
        {
            get { return this._RecordLastID; }
            private set { if (_RecordLastID == value) return; _RecordLastID = value; this.OnChanged(new PropertyChangedEventArgs("RecordLastID")); }
        }
        #region
        public ObservableCollection<T> Record
        {
            get;
        } = new ObservableCollection<T>();
        Int32 _RecordLastID = 0;

        /// <summary>
        /// Last ID covered by the window, which spans WindowID - Size + 1 through WindowID; a
        /// change reruns updatePageInfo through the class's own PropertyChanged handler.
        /// </summary>
        public Int32 WindowID
        {
            get { return this._WindowID; }
            private set { if (_WindowID == value) return; _WindowID = value; this.OnChanged(new PropertyChangedEventArgs("WindowID")); }
        }
        /// <summary>
        /// Items per page; after construction, values below 10 are raised to 10 and the window is
        /// fetched again.
        /// </summary>
        public Int32 Size
        {
            get { return this._Size; }
            set { if (_Size == value) return; _Size = value; this.OnChanged(new PropertyChangedEventArgs("Size")); }
        }
        Int32 _WindowID;
        Int32 _Size = 30;

        public Int32 TotalPages
        {
            get { return this._TotalPages; }
            private set { if (_TotalPages == value) return; _TotalPages = value; this.OnChanged(new PropertyChangedEventArgs("TotalPages")); }
        }

        public Int32 CurrentPage
        {
            get { return this._CurrentPage; }
            private set { if (_CurrentPage == value) return; _CurrentPage = value; this.OnChanged(new PropertyChangedEventArgs("CurrentPage")); }
        }
        /// <summary>
        /// Cleared by the page-moving methods and set by MoveNewest; while true, GetWindow fetches
        /// the newest records and Add events move the window to them.
        /// </summary>
        public Boolean IsKeepNewest
        {
            get { return this._IsKeepNewest; }
            private set { if (_IsKeepNewest == value) return; _IsKeepNewest = value; this.OnChanged(new PropertyChangedEventArgs("IsKeepNewest")); }
        }

        public Boolean IsLastPage
        {
            get { return this._IsLastPage; }
            private set { if (_IsLastPage == value) return; _IsLastPage = value; this.OnChanged(new PropertyChangedEventArgs("IsLastPage")); }
        }
        public Boolean IsFirstPage
        {
            get { return this._IsFirstPage; }
            private set { if (_IsFirstPage == value) return; _IsFirstPage = value; this.OnChanged(new PropertyChangedEventArgs("IsFirstPage")); }
        }
        Int32 _TotalPages;
        Int32 _CurrentPage;
        Boolean _IsKeepNewest;
        Boolean _IsLastPage;
        Boolean _IsFirstPage;
        #endregion

        /// <summary>
        /// Source of the records; GetWindow reads through it and its events drive the updates
        /// below.
        /// </summary>
        public IBuffer<T> Buffer;

        public BufferWindow(IBuffer<T> buffer, Int32 size = 30)
        {
            // Size is assigned before the self-subscription at the end of the constructor, so the
            // minimum of 10 is not applied to the value passed here.
            this.Size = size;
            this.Buffer = buffer;
            this.IsKeepNewest = true;
            // Starting at the newest buffer ID lets updatePageInfo compute page counts before any
            // data has arrived.
            this.WindowID = this.Buffer.NewestID;
            this.updatePageInfo();

            this.GetWindow();

            // Handlers are attached only after the first GetWindow call, so changes made earlier
            // in the constructor do not reach them.
            this.Buffer.BufferChanged += Buffer_BufferChanged;
            this.Buffer.PropertyChanged += this.Buffer_PropertyChanged;
            this.PropertyChanged += BufferWindow_PropertyChanged;
        }

        void BufferWindow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Setting Size to 10 raises this handler again for the new value before the outer call
            // continues, so both calls recompute pages and fetch the window.
            if (e.PropertyName == "Size")
            {
                if (Size < 10) this.Size = 10;
                this.updatePageInfo();
                this.GetWindow();
            }
            else if (e.PropertyName == "WindowID")
            {
                updatePageInfo();
            }
            else if (e.PropertyName == "IsKeepNewest")
            {
            }
        }
        /// <summary>
        /// In keep-newest mode only a count is sent and the window adopts the reply's LastID;
        /// otherwise the request is anchored at WindowID. A reply with null Items leaves Record
        /// untouched.
        /// </summary>
        private void GetWindow()
        {
            if (IsKeepNewest)
            {
                this.Buffer.GetRecord(Size, (object asyncContext, object retData) =>
                    {
                        var backData = retData as GetRecordReponse<T>;
                        if (backData.Items != null)
                        {
                            // WindowID is set before push because FitWindow, at the end of push,
                            // trims Record against the new window.
                            this.WindowID = backData.LastID;
                            push(backData.LastID, backData.Items);
                        }
                        else
                        {
                            return;
                        }
                    }
                    , null);
            }
            else
            {
                this.Buffer.GetRecord(WindowID, Size, (object asyncContext, object retData) =>
                    {
                        var backData = retData as GetRecordReponse<T>;
                        if (backData.Items != null)
                            push(backData.LastID, backData.Items);
                        else
                        {
                            return;
                        }
                    }
                    , null);
            }
        }
        /// <summary>
        /// Page counters depend only on the buffer's Count and NewestID, so only those names
        /// trigger a recompute.
        /// </summary>
        void Buffer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Count"
                || e.PropertyName == "NewestID")
            {
                this.updatePageInfo();
            }
        }
        /// <summary>
        /// StartingIndex is treated as the ID of the last item in e.Items for every action.
        /// </summary>
        void Buffer_BufferChanged(object sender, NotifyBufferChangedEventArgs<T> e)
        {
            switch(e.Action)
            {
                case NotifyBufferChangedAction.Add:
                    {
                        //item[0].lastid
                        var wl = e.StartingIndex - 1 + 1;
                        //buf[0].lastid
                        var bl = e.StartingIndex;
                        if (IsKeepNewest)
                        {
                            this.WindowID = wl;
                        }
                        // Items whose last ID is more than one above WindowID are ignored; for
                        // example, WindowID 50 with StartingIndex 52 gives -2 and returns.
                        var bright = this.WindowID;
                        bright -= bl;
                        if (bright < -1)
                        {
                            return;
                        }
                        this.push(wl, e.Items);
                        return;
                    }
                case NotifyBufferChangedAction.Replace:
                    {
                        //item[0].lastid
                        var wl = e.StartingIndex - 1 + 1;
                        this.push(wl, e.Items);
                        return;
                    }
                case NotifyBufferChangedAction.Remove:
                    {
                        //item[0].lastid
                        var wl = e.StartingIndex - 1 + 1;
                        // A removal is handled as a single item ending at StartingIndex.
                        this.remove(wl, 1);
                        return;
                    }
                case NotifyBufferChangedAction.Reset:
                    {
                        this.Record.Clear();
                        this.RecordLastID = 0;
                        // After a reset, the window points at the first page, whose last ID is
                        // Size - 1.
                        this.WindowID = Size - 1;
                        return;
                    }
                case NotifyBufferChangedAction.IsConnected:
                    {
                        // On IsConnected the current window is fetched again.
                        this.GetWindow();
                        return;
                    }
            }
        }
        /// <summary>假设item的id是递增的
        /// </summary>
        /// <param name="items_lastID"></param>
        /// <param name="items"></param>
        private void push(Int32 items_lastID, IList<T> items)
        {
            // An empty Record simply takes the items; otherwise they are merged by ID.
            if (this.Record.Count() == 0)
            {
                foreach (var n in items)
                {
                    this.Record.Add(n);
                }
                this.RecordLastID = items_lastID;
            }
            else
            {
                // The IDs are then shifted so Record's first item is 0, making a shifted ID equal
                // to its Record index.
                var items_firstID = items_lastID - items.Count + 1;
                var record_firstID = this.RecordLastID - this.Record.Count() + 1;
                //
                var items_lid = items_lastID;
                var items_fid = items_firstID;
                var record_lid = this.RecordLastID;
                var record_fid = record_firstID;

                //变换坐标系基准
                var move = -record_fid;
                items_fid += move;
                items_lid += move;
                record_lid += move;
                /////////////明显不用变的
                if (items_lid < -1)
                {
                    // Items that end more than one position before Record, or (in the next branch)
                    // start more than one past its end, cannot be joined, so Record is replaced by
                    // them.
                    this.Record.Clear();
                    foreach (var n in items)
                    {
                        this.Record.Add(n);
                    }
                    this.RecordLastID = items_lastID;
                }
                else if (items_fid > this.Record.Count())
                {
                    this.Record.Clear();
                    foreach (var n in items)
                    {
                        this.Record.Add(n);
                    }
                    this.RecordLastID = items_lastID;
                }
                else
                {
                    // Walking from the highest ID down keeps the indices valid: each item past the
                    // old end is inserted ahead of higher ones already placed, and the overwrites
                    // happen before any Insert(0) shifts the slots. Example: Record 10..14 and
                    // items 13..16 give shifted items 3..6; 6 is added, 5 is inserted at 5, and 4
                    // and 3 overwrite, leaving 10..16.
                    for (Int32 i = items_lid; i >= items_fid; i--)
                    {
                        var read_index = i - items_fid;
                        var item = items[read_index];

                        if (i > record_lid)
                        {
                            if (Record.Count > record_lid + 1) Record.Insert(record_lid + 1, item); else Record.Add(item);
                        }
                        else if (i >= 0)
                        {
                            this.Record[i] = item;
                        }
                        else
                        {
                            this.Record.Insert(0, item);
                        }
                    }
                    // RecordLastID moves only when the items extended past the old end.
                    if (items_lid > record_lid)
                        RecordLastID = items_lastID;
                }
            }
            // Merged data may reach beyond the window, so it is trimmed after every push.
            this.FitWindow();
        }

        /// <summary>
        /// Any removal at or after Record's first ID clears Record and fetches the window again; a
        /// removal wholly before it is ignored.
        /// </summary>
        void remove(Int32 items_lastID , Int32 cnt)
        {
            if (this.Record.Count() == 0)
            {
                return;
            }
            //
            var record_firstID = this.RecordLastID - this.Record.Count() + 1;
            //
            var items_lid = items_lastID;
            var record_fid = record_firstID;

            //变换坐标系基准
            var move = -record_fid;
            items_lid += move;
            /////////////明显不用变的
            if (items_lid < 0 /*删除的区域都比记录区小*/)
                return;

            //因为是最裸的容器，为了简单就全删掉，然后重新申请
            this.Record.Clear();
            this.RecordLastID = 0;
            // GetWindow refills Record asynchronously, so Record stays empty until the reply
            // arrives.
            GetWindow();
        }
        /// <summary>
        /// Trims Record to the window WindowID - Size + 1 .. WindowID, working in the same shifted
        /// frame where Record's first ID is 0.
        /// </summary>
        private void FitWindow()
        {
            var numC = this.Record.Count();

            var wl = WindowID;
            var wf = WindowID - Size + 1;
            var rl = this.RecordLastID;
            var rf = this.RecordLastID - Record.Count + 1;

            var move = -rf;
            wf += move;
            wl += move;
            rl += move;
            rf += move;
            // If the window and Record do not overlap, Record is emptied.
            if (wl < 0
                || wf > numC - 1)
            {
                this.Record.Clear();
                this.RecordLastID = 0;
            }
            else if (wl >= rl
                && wf <= rf
                )
            {
                //未改变
            }
            else
            {
                // On partial overlap, items past the window end are dropped first, then items
                // before its start; a negative count skips its loop. Example: Record 0..39,
                // WindowID 34 and Size 30 remove 5 from the end (RecordLastID 34) and 5 from the
                // front, leaving 5..34.
                var ndel = (rl - wl);
                for (Int32 i = 0; i < ndel; i++)
                {
                    this.Record.RemoveAt(this.Record.Count - 1);
                }
                if (ndel>=0)
                {
                    this.RecordLastID -= ndel;
                }
                //
                ndel = (wf - rf);
                for (Int32 i = 0; i < ndel; i++)
                {
                    this.Record.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Pages are counted over the buffer's whole ID range of Count items ending at NewestID:
        /// the pages up to and including the window, plus the pages after it. Example: Count 100,
        /// NewestID 99, WindowID 69 and Size 30 give ceil(70/30) = 3 and ceil(30/30) = 1, so this
        /// is page 3 of 4, neither first nor last.
        /// </summary>
        private void updatePageInfo()
        {
            var Length = Buffer.Count;

            var rf = Buffer.NewestID - Length + 1;
            var rl = Buffer.NewestID;
            var wl = this.WindowID;

            var move = -rf;
            rl += move;
            wl += move;

            var TotalPages1 = ((int)Math.Ceiling(1.0 * (wl + 1) / Size));
            this.TotalPages = (TotalPages1 + ((int)Math.Ceiling(1.0 * (rl - wl) / Size)));
            this.CurrentPage = TotalPages1;

            if (!(CurrentPage > 1)) IsFirstPage = true; else IsFirstPage = false;
            if (!(CurrentPage < TotalPages)) IsLastPage = true; else IsLastPage = false;
        }

        public void MoveNextPage()
        {
            this.IsKeepNewest = false;
            MovePage(CurrentPage + 1);
        }

        public void MovePrePage()
        {
            this.IsKeepNewest = false;
            MovePage(CurrentPage - 1);
        }

        public void MoveNewest()
        {
            this.IsKeepNewest = true;
            this.GetWindow();
        }

        /// <summary>
        /// Ignores the current page and any page outside 1..TotalPages. WindowID moves by whole
        /// pages, which reruns updatePageInfo before GetWindow fetches. Called directly, it leaves
        /// IsKeepNewest as it is, so while that flag is set GetWindow still fetches the newest
        /// records.
        /// </summary>
        public void MovePage(Int32 page)
        {
            if (CurrentPage == page) return;
            if (page > TotalPages || page <= 0) return;
            {
                WindowID = WindowID + Size * (page - CurrentPage);
                GetWindow();
            }
        }

        /// <summary>
        /// Places the window so that it ends at lastID and stops following the newest entries.
        /// </summary>
        public void Move( Int32 lastID )
        {
            this.IsKeepNewest = false;
            WindowID = lastID;
            GetWindow();
        }

        public void Dispose()
        {

        }

        /// <summary>
        /// Copying the delegate first means a handler removed between the check and the call cannot
        /// cause a null invocation.
        /// </summary>
        protected void OnChanged(PropertyChangedEventArgs eventArgs)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
                handler(this, eventArgs);
        }
    }
}
