/*
 * Keeps the most recent records of type T in a list with a size cap and gives each one a
 * sequential ID. The newest record carries NewestID and each older one is one lower, so GetID and
 * GetIndex convert between an ID and a list position. Add and AddRange append records and drop a
 * block of the oldest ones once Capacity is passed, while Replace, Remove and Reset change records
 * by ID. Every change raises BufferChanged, and changes to NewestID, Count and Capacity raise
 * PropertyChanged. GetRecord answers range queries by ID through a callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.IService;
using FObjBase;
using LANROTEC.Thick.RemoteHistory;

namespace LANROTEC.OBJComponents.Server
{
    /// <summary>
    /// 环形记录缓冲区
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class Buffer<T> : IBuffer<T>
    {
        /// <summary>
        /// Holds the oldest record at index 0 and the newest at the end. It is public and is read
        /// directly by BufferStorage and WarningSystem, and changing it without the methods below
        /// leaves Count and NewestID as they were.
        /// </summary>
        public List<T> list = new List<T>();

        /// <summary>
        /// ID of the record at the end of list. All other IDs are counted back from this value, so
        /// setting it from outside renumbers every stored record.
        /// </summary>
        public int NewestID
        {
            get { return _NewestID; }
            set
            {
                if (_NewestID == value) return;
                _NewestID = value;
                OnPropertyChanged(Property.NewestID);
            }
        }
        int _NewestID = 0;

        public int Count
        {
            get { return _Count; }
            private set
            {
                if (_Count == value) return;
                _Count = value;
                OnPropertyChanged(Property.Count);
            }
        }
        int _Count = 0;

        /// <summary>
        /// Upper bound on stored records. A new value takes effect only at the next Add or
        /// AddRange, because trimming happens there.
        /// </summary>
        public int Capacity
        {
            get { return _Capacity; }
            set
            {
                if (_Capacity == value) return;
                _Capacity = value;
                OnPropertyChanged(Property.Capacity);
            }
        }
        int _Capacity;

        public Buffer(int capacity = 1000)
        {
            this.Capacity = capacity;
        }

        /// <summary>
        /// Counts back from the newest record: with 5 records and NewestID 20, index 0 gives 20 -
        /// (4 - 0) = 16.
        /// </summary>
        public int GetID(int idx)
        {
            return NewestID - ((list.Count() - 1) - idx);
        }

        /// <summary>
        /// Inverse of GetID: with 5 records and NewestID 20, ID 16 gives 4 - (20 - 16) = 0. The
        /// result is not range-checked, so an ID outside the stored span yields a negative index or
        /// one past the end.
        /// </summary>
        public int GetIndex(int id)
        {
            return list.Count() - 1 - (NewestID - id);
        }

        public void Add(T t)
        {
            list.Add(t);
            // Trimming removes at least a tenth of Capacity, so a full buffer is not trimmed on
            // every Add. With Capacity 1000, the 1001st record removes the 100 oldest and leaves
            // 901.
            if (list.Count() > this.Capacity)
            {
                list.RemoveRange(0, Math.Max(this.Capacity / 10, list.Count() - this.Capacity));
            }
            // The ID advances for each record except when the list holds exactly one, so the first
            // record after construction or Reset takes ID 0.
            if (list.Count() != 1) NewestID++;
            this.Count = list.Count();
            // StartingIndex carries the ID of the added record, not a list index.
            if (BufferChanged != null)
                BufferChanged(this, new NotifyBufferChangedEventArgs<T>()
                {
                    Action = NotifyBufferChangedAction.Add,
                    Items = new T[] { t },
                    StartingIndex = NewestID
                });
        }

        /// <summary>
        /// Uses the same trimming as Add. NewestID moves by the batch length, so the event's
        /// StartingIndex is the ID of the batch's last item.
        /// </summary>
        public void AddRange(IList<T> array)
        {
            list.AddRange(array);
            if (list.Count() > this.Capacity)
            {
                list.RemoveRange(0, Math.Max(this.Capacity / 10, list.Count() - this.Capacity));
            }
            if (list.Count() != 1)
                NewestID += array.Count();
            this.Count = list.Count();
            if (BufferChanged != null)
                BufferChanged(this, new NotifyBufferChangedEventArgs<T>()
                {
                    Action = NotifyBufferChangedAction.Add,
                    Items = array,
                    StartingIndex = NewestID
                });
        }

        public override string ToString()
        {
            return string.Format("{{NewestID:{0}, Count:{1}}}", this.NewestID, this.Count);
        }

        /// <summary>
        /// 替换ID指定的值
        /// </summary>
        /// <param name="id"></param>
        /// <param name="t"></param>
        public void Replace(int id, T t)
        {
            // An ID outside the stored span returns without raising BufferChanged.
            int idx = GetIndex(id);
            if (idx < 0) return;
            if (idx >= list.Count()) return;
            list[idx] = t;
            if (BufferChanged != null)
                BufferChanged(this, new NotifyBufferChangedEventArgs<T>()
                {
                    Action = NotifyBufferChangedAction.Replace,
                    Items = new T[] { t },
                    StartingIndex = id
                });
        }

        /// <summary>
        /// 删除指定ID的数据
        /// </summary>
        /// <param name="id"></param>
        public void Remove(int id)
        {
            int idx = GetIndex(id);
            if (idx < 0) return;
            if (idx >= list.Count()) return;
            T t = list[idx];
            list.RemoveAt(idx);
            // Count is decremented rather than reread from the list; the two stay equal because
            // exactly one item was removed.
            Count--;
            if (BufferChanged != null)
                BufferChanged(this, new NotifyBufferChangedEventArgs<T>()
                {
                    Action = NotifyBufferChangedAction.Remove,
                    StartingIndex = id,
                    Items = new T[] { t }
                });
        }

        /// <summary>
        /// 重置
        /// </summary>
        public void Reset()
        {
            // IDs restart from 0 with the next Add, and subscribers receive a Reset event that
            // carries no items.
            list.Clear();
            NewestID = 0;
            Count = 0;
            if (BufferChanged != null)
                BufferChanged(this, new NotifyBufferChangedEventArgs<T>()
                {
                    Action = NotifyBufferChangedAction.Reset,
                });
        }

        /// <summary>
        /// 以指定的ID为结尾获取若干条记录
        /// </summary>
        /// <param name="last_id"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public void GetRecord(int last_id, int count, AsyncCBHandler asyncCB, object asyncContext)
        {
            // The result is handed to asyncCB before this method returns. An empty buffer or a
            // negative count answers with LastID 0 and null Items.
            if (list.Count() == 0)
            {
                asyncCB(asyncContext, new GetRecordReponse<T>() { LastID = 0, Items = null });
                return;
            }
            if (count < 0)
            {
                asyncCB(asyncContext, new GetRecordReponse<T>() { LastID = 0, Items = null });
                return;
            }
            // Kept in long so that last_id - count + 1 cannot overflow for extreme arguments.
            long fromid = (long)last_id - count + 1;
            long toid = last_id;
            int datastart_id = this.NewestID - list.Count() + 1;
            int dataend_id = this.NewestID;
            // Shifts IDs to list indices: with 5 records and NewestID 20, the oldest ID is 16, the
            // offset is -16, and the newest index becomes 4.
            int idoffset = -datastart_id;
            fromid += idoffset;
            toid += idoffset;
            dataend_id += idoffset;

            datastart_id = 0;

            // A range entirely older than the stored span (toid < 0), or entirely newer (fromid
            // past the newest index), answers with LastID 0 and null Items.
            if (toid < 0)
            {
                asyncCB(asyncContext, new GetRecordReponse<T>() { LastID = 0, Items = null });
                return;
            }

            if (fromid > dataend_id)
            {
                asyncCB(asyncContext, new GetRecordReponse<T>() { LastID = 0, Items = null });
                return;
            }

            // A partial overlap is clipped: last_id 18 with count 10 gives indices -7..2, which
            // clip to 0..2, so three records come back.
            if (fromid < 0)
                fromid = 0;

            if (toid > dataend_id)
                toid = dataend_id;

            // A count of 0 inside the span leaves fromid one past toid, giving an empty array
            // rather than null.
            int len = (int)(toid - fromid + 1);

            T[] newarray = new T[len];
            for (int ii = 0; ii < len; ii++)
                newarray[ii] = list[(int)fromid + ii];

            // LastID maps the clipped end back to an ID, here 2 + 16 = 18. A last_id beyond
            // NewestID is therefore reported as NewestID.
            asyncCB(asyncContext, new GetRecordReponse<T>() { LastID = (int)(toid - idoffset), Items = newarray });
            return;
        }

        public void GetRecord(int count, AsyncCBHandler asyncCB, object asyncContext)
        {
            // Returns the newest count records.
            GetRecord(this.NewestID, count, asyncCB, asyncContext);
        }

        public event NotifyBufferChangedEventHandler<T> BufferChanged;

        #region INotifyPropertyChanged 成员

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            var ev = PropertyChanged;
            if (ev != null) ev(this, eventArgs);
        }

        #endregion
    }
}
