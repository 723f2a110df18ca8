/*
 * Holds two arrays of bolt heat records, stable and unstable, and converts them to and from bytes
 * in the machine byte order that BitConverter uses. The layout is a 4-byte count followed by that
 * many 20-byte records, first for the stable list and then for the unstable one. Each record
 * stores thickness and heat as a midpoint and a difference, from which the two side values are
 * derived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LANROTEC.FeedbackRenZiJia.Common
{
    public class LanrotecData_BoltHeatRecord 
    {
        public BoltHeatRecord[] StableList;
        public BoltHeatRecord[] UnstableList;

        /// <summary>
        /// Both lists must be non-null. Example: 2 stable and 1 unstable records give 4 + 40 + 4 +
        /// 20 = 68 bytes.
        /// </summary>
        public byte[] ToBytes()
        {
            List<byte> ret = new List<byte>();

            ret.AddRange(BitConverter.GetBytes(StableList.Count()));
            for (int i = 0; i < StableList.Count(); i++) ret.AddRange(StableList[i].ToBytes());

            ret.AddRange(BitConverter.GetBytes(UnstableList.Count()));
            for (int i = 0; i < UnstableList.Count(); i++) ret.AddRange(UnstableList[i].ToBytes());

            return ret.ToArray();
        }

        public bool TryParse(byte[] value)
        {
            int cnt;
            return TryParse(value, 0, out cnt);
        }

        /// <summary>
        /// Parses from index, adding each part to cnt as it goes, so on success cnt is the byte
        /// length of the whole block and a caller can continue reading after it. A false return can
        /// come after StableList has already been replaced.
        /// </summary>
        public bool TryParse(byte[] value, int index, out int cnt)
        {
            int i = index;
            cnt = 4;
            if (value.Length < index + cnt) return false;

            int size = BitConverter.ToInt32(value, i);
            i = i + 4;

            // A count of zero or less skips reading and sets the list field to an empty array.
            if (size > 0)
            {
                // This check uses long arithmetic before size * 20 is added to the int cnt, so a
                // very large count fails here instead of wrapping around.
                if (value.Length < index + cnt + (long)size * 20) return false;
                cnt = cnt + size * (20);
                if (value.Length < index + cnt) return false;

                StableList = new BoltHeatRecord[size];
                for (int j = 0; j < size; j++)
                {
                    BoltHeatRecord data = new BoltHeatRecord();
                    // The record's own length check passes here, because the full block length was
                    // checked above.
                    data.TryParse(value, i);
                    StableList[j] = data;

                    i = i + 20;
                }
            }
            else StableList = new BoltHeatRecord[0];

            // Adds the 4-byte unstable count to cnt before checking and reading it.
            cnt = cnt + 4;
            if (value.Length < index + cnt) return false;

            size = BitConverter.ToInt32(value, i);
            i = i + 4;
            if (size > 0)
            {
                if (value.Length < index + cnt + (long)size * 20) return false;
                cnt = cnt + size * (20);
                if (value.Length < index + cnt) return false;

                UnstableList = new BoltHeatRecord[size];
                for (int j = 0; j < size; j++)
                {
                    BoltHeatRecord data = new BoltHeatRecord();
                    data.TryParse(value, i);
                    UnstableList[j] = data;

                    i = i + 20;
                }
            }
            else UnstableList = new BoltHeatRecord[0];

            return true;
        }
    }

    /// <summary>
    /// One record, serialized as five int32 values (20 bytes). The constructor sets Cnt to 1.
    /// </summary>
    public class BoltHeatRecord
    {
        public int ThickDiff { get; set; }
        public int ThickMid { get; set; }

        public int HeatDiff { get; set; }
        public int HeatMid { get; set; }

        public int Cnt { get; set; }

        public BoltHeatRecord()
        {
            Cnt = 1;
        }

        /// <summary>
        /// Integer division truncates toward zero. Example: ThickMid 100 and ThickDiff 7 give
        /// Thick0 103 and Thick1 97, so the two sides differ by 6, not 7.
        /// </summary>
        public int Thick0
        {
            get { return ThickMid + ThickDiff/2; }
        }

        public int Thick1
        {
            get { return ThickMid - ThickDiff / 2; }
        }

        public int Heat0
        {
            get { return HeatMid + HeatDiff / 2; }
        }

        public int Heat1
        {
            get { return HeatMid - HeatDiff / 2; }
        }

        /// <summary>
        /// True when thick is within range (inclusive) of either side. Example: with Thick0 103,
        /// Thick1 97 and range 2, thick 99 matches through Thick1, since |99 - 97| = 2.
        /// </summary>
        public bool IsSameThick(int thick, int range)
        {
            if (Math.Abs(thick - this.Thick0) <= range) return true;
            if (Math.Abs(thick - this.Thick1) <= range) return true;

            return false;
        }

        /// <summary>
        /// The field order Cnt, ThickDiff, ThickMid, HeatDiff, HeatMid must match the reads in
        /// TryParse.
        /// </summary>
        public byte[] ToBytes()
        {
            List<byte> ret = new List<byte>();

            ret.AddRange(BitConverter.GetBytes(Cnt));
            ret.AddRange(BitConverter.GetBytes(ThickDiff));
            ret.AddRange(BitConverter.GetBytes(ThickMid));

            ret.AddRange(BitConverter.GetBytes(HeatDiff));
            ret.AddRange(BitConverter.GetBytes(HeatMid));

            return ret.ToArray();
        }

        public bool TryParse(byte[] value)
        {
            return TryParse(value, 0);
        }

        /// <summary>
        /// Returns false, leaving all fields unchanged, when fewer than 20 bytes remain from index.
        /// </summary>
        public bool TryParse(byte[] value,int index)
        {
            int nMin = 20;
            if (value.Length < index + nMin) return false;
            int i = index;
            Cnt = BitConverter.ToInt32(value, i);
            i += 4;
            ThickDiff = BitConverter.ToInt32(value, i);
            i += 4;
            ThickMid = BitConverter.ToInt32(value, i);
            i += 4;
            HeatDiff = BitConverter.ToInt32(value, i);
            i += 4;
            HeatMid = BitConverter.ToInt32(value, i);
            i += 4;
            return true;
        }
    }
}
