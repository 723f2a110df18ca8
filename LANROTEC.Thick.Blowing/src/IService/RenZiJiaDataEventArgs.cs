/*
 * Carries a frame of int values together with start and end times, direction, rotation period and
 * rotation count, and turns it to and from a flat byte array. ToBytes and TryParse share one
 * layout in BitConverter's native byte order: a fixed 36-byte header, then 4 bytes per frame
 * value, so the two must change together.
 */
using FObjBase;
using Misc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LANROTEC.Thick.Blowing.IService
{
    public class RenZiJiaDataEventArgs : EventArgs
    {
        public DateTime Time;
        public DateTime EndTime;
        public DIRECTION Direction;
        public TimeSpan RotatePeriod;
        public int RotationCnt;
        public int[] Frame;

        /// <summary>
        /// Layout is Time ticks (8), EndTime ticks (8), Direction as int (4), RotatePeriod ticks
        /// (8), RotationCnt (4), frame count (4), then the frames; a null Frame is written as count
        /// 0.
        /// </summary>
        public byte[] ToBytes()
        {
            List<byte> retbylist = new List<byte>();
            retbylist.AddRange(BitConverter.GetBytes(Time.Ticks));
            retbylist.AddRange(BitConverter.GetBytes(EndTime.Ticks));
            retbylist.AddRange(BitConverter.GetBytes((int)Direction));
            retbylist.AddRange(BitConverter.GetBytes(RotatePeriod.Ticks));
            retbylist.AddRange(BitConverter.GetBytes(RotationCnt));

            int framelen = (Frame == null) ? 0 : Frame.Length;
            retbylist.AddRange(BitConverter.GetBytes(framelen));
            for (int i = 0; i < framelen; i++)
            {
                retbylist.AddRange(BitConverter.GetBytes(Frame[i]));
            }

            return retbylist.ToArray();
        }

        public bool TryParse(byte[] value)
        {
            int cnt;
            return TryParse(value, 0, out cnt);
        }

        public bool TryParse(byte[] value, int index, out int cnt)
        {
            // cnt starts as the 36-byte header and grows to the full record length, so a caller
            // reading records one after another can advance index by it.
            cnt = 36;
            if (value.Length < index + cnt)
                return false;
            int si = index;

            try
            {
                // DateTime throws for ticks outside its range and the catch turns that into false,
                // but fields assigned before a failing step keep their new values.
                Time = new DateTime(BitConverter.ToInt64(value, si));
                si += 8;
            }
            catch
            {
                return false;
            }

            try
            {
                EndTime = new DateTime(BitConverter.ToInt64(value, si));
                si += 8;
            }
            catch
            {
                return false;
            }

            Direction = (DIRECTION)BitConverter.ToInt32(value, si); si += 4;

            try
            {
                RotatePeriod = new TimeSpan(BitConverter.ToInt64(value, si));
                si += 8;
            }
            catch
            {
                return false;
            }

            RotationCnt = BitConverter.ToInt32(value, si);
            si += 4;


            int cnt1 = BitConverter.ToInt32(value, si);
            si += 4;

            // Rejects a negative count and any count larger than the bytes left after the header:
            // with 44 bytes at index 0, at most (44 - 36) / 4 = 2 frames fit.
            if (cnt1 < 0 || cnt1 > (value.Length - index - cnt) / 4)
                return false;

            cnt += cnt1 * 4;
            if (value.Length < index + cnt)
                return false;

            // A count of 0 gives a null Frame, matching how ToBytes writes a null Frame as count
            // 0.
            if (cnt1 == 0)
            {
                Frame = null;
            }
            else
            {
                Frame = new int[cnt1];
                for (int i = 0; i < cnt1; i++)
                {
                    Frame[i] = BitConverter.ToInt32(value, si);
                    si += 4;
                }
            }
            return true;
        }

    }
}
