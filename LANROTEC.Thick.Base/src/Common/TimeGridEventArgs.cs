/*
 * Carries a timed frame of integer samples and converts it to and from bytes. The layout is the
 * Ticks of time and of ts at 8 bytes each, a 4-byte count, then 4 bytes per value, all in
 * BitConverter's machine byte order.
 */
using System;
using System.Collections.Generic;

namespace LANROTEC.Thick.Base.Common
{
    public class TimeGridEventArgs : EventArgs
    {
        public int[] data;
        public TimeSpan ts;
        public DateTime time;
        public byte[] ToBytes()
        {
            List<byte> list = new List<byte>();
            list.AddRange(BitConverter.GetBytes(time.Ticks));
            list.AddRange(BitConverter.GetBytes(ts.Ticks));
            list.AddRange(BitConverter.GetBytes(data.Length));//cnt
            for (int i = 0; i < data.Length; i++)
                list.AddRange(BitConverter.GetBytes(data[i]));
            return list.ToArray();
        }
        public bool TryParse(byte[] value)
        {
            // The 20-byte header must be present before the count is read, and the total must then
            // reach 20 + 4×count, which is 32 bytes for 3 values. A short buffer returns false and
            // keeps the old data array, but time and ts may already have been overwritten.
            int mi = 20;
            if (value.Length < mi) return false;
            int o = 0;
            this.time = new DateTime(BitConverter.ToInt64(value, o)); o += 8;
            this.ts = TimeSpan.FromTicks(BitConverter.ToInt64(value, o)); o += 8;
            int ncnt = BitConverter.ToInt32(value, o); o += 4;
            mi += ncnt * 4;
            if (value.Length < mi) return false;
            this.data = new int[ncnt];
            for (int i = 0; i < ncnt; i++)
            {
                this.data[i] = BitConverter.ToInt32(value, o); o += 4;
            }
            return true;
        }
    }
}
