/*
 * Relates scan positions to bolts: it lists bolt ranges, turns a bolt range into a scan extent,
 * finds the bolt at a position, and maps grid data by scan direction.
 */
using System;
using System.Collections.Generic;
using Misc;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.IService
{
    public interface IBoltMapBase
    {
        int FirstBoltNo { get; }
        int NBolts { get; }
        int Smooth { get; set; }

        BORDER_TYPE BorderType { get; }

        void GetBolts(out int boltno1st, out IEnumerable<Range> bolts);

        void GetScanRange(Range boltno, out int posBegin, out int posEnd);

        int GetBoltIndex_fromPos(int pos);

        //由于功能自动归中的需要，前进扫描和后退扫描的螺栓号要交换一下，用到下面的几个函数
        void InitExChange();
        void CalExChange(DIRECTION direction, Range bolt_r);
        int PositionExchange(DIRECTION direction, int position);
        int BoltExchange(DIRECTION direction, int bolt_pos);

        void InitBoltAD();
        /// <summary>
        /// The bool result comes alongside out values, so the first bolt index and the per-bolt AD
        /// array arrive through out parameters.
        /// </summary>
        bool UpdateBoltAD(int[] data, int start_pos, int posOfGrid, DIRECTION direction, out int start_boltIndex, out int[] boltAD);

        int[] Map(DIRECTION direction, int posBegin, int posOfGrid, int[] dat);
    }
}
