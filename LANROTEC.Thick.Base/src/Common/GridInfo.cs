/*
 * Serializes a direction, a flag, a start index and an int array to a flat byte layout, and reads
 * it back in the same order.
 */
using Misc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LANROTEC.Thick.Base.Common
{
    public class GridInfo
    {
        public DIRECTION direction;
        public bool isall;
        public int grid_start;
        public int[] data;

        /// <summary>
        /// Layout: 4-byte direction, 1-byte isall, 4-byte grid_start, 4-byte element count, then
        /// each element as 4 bytes, all in BitConverter byte order.
        /// </summary>
        public byte[] ToBytes()
        {
            List<byte> rst = new List<byte>();

            rst.AddRange(BitConverter.GetBytes((int)this.direction));
            rst.AddRange(BitConverter.GetBytes(this.isall));
            rst.AddRange(BitConverter.GetBytes(this.grid_start));
            rst.AddRange(BitConverter.GetBytes(this.data.Length));
            for (int i = 0; i < this.data.Length; i++) rst.AddRange(BitConverter.GetBytes(this.data[i]));

            return rst.ToArray();
        }

        public bool TryParse(byte[] value)
        {
            if (value.Length < 13) return false;

            int index = 0;

            this.direction = (DIRECTION)BitConverter.ToInt32(value, index); index += 4;
            this.isall = BitConverter.ToBoolean(value, index); index += 1;
            this.grid_start = BitConverter.ToInt32(value, index); index += 4;
            int cnt = BitConverter.ToInt32(value, index); index += 4;

            // The 13-byte header is followed by at most (Length - 13) / 4 whole ints, so the loop
            // never reads past the end. For example, a 21-byte buffer allows cnt up to 2. Extra
            // bytes are ignored.
            if (cnt < 0 || cnt > (value.Length - 13) / 4) return false;

            this.data = new int[cnt];
            for (int i = 0; i < cnt; i++)
            {
                this.data[i] = BitConverter.ToInt32(value, index); index += 4;
            }

            return true;
        }
    }
}
