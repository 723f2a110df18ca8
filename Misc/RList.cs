using System.Collections.Generic;

namespace Misc
{
    /// <summary>
    /// A rolling list holding at most capacity items. Every item gets a running number ("No");
    /// when the oldest item is dropped, the numbers of the rest stay the same.
    /// </summary>
    public class RList<T> : List<T>
    {
        readonly int capacity;
        int firstNo;

        public RList(int capacity)
        {
            this.capacity = capacity;
        }

        /// <summary>
        /// Appends; past the capacity the oldest item (index 0) is dropped.
        /// </summary>
        public void RAdd(T item)
        {
            base.Add(item);
            if (Count > capacity)
            {
                RemoveAt(0);
                firstNo++;
            }
        }

        /// <summary>
        /// Same as RAdd, so the capacity also holds for Add.
        /// </summary>
        public new void Add(T item)
        {
            RAdd(item);
        }

        public int Index2No(int index)
        {
            return index + firstNo;
        }

        /// <summary>
        /// May be below 0 (already dropped) or at least Count (not yet added).
        /// </summary>
        public int No2Index(int no)
        {
            return no - firstNo;
        }

        public int GetLastNo()
        {
            return Index2No(Count - 1);
        }
    }
}
