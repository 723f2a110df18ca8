using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace LANROTEC.Thick.BlowingScan.IService
{
#if STALE_COPY // an older IBlowingScanService; IBlowingScanService.cs and BlowingScanService.cs hold the current ones
    public delegate void RenZiJiaDataEventHandler(object sender, RenZiJiaDataEventArgs e);

    /// <summary>
    /// Scanner settings, buffer bounds and a frame event for each rotation.
    /// </summary>
    public interface IBlowingScanService : INotifyPropertyChanged
    {
        int ChannelCnt { get; set; }
        int BPC { get; set; }
        int OrgBoltNo { get; set; }
        int SolveCnt { get; set; }
        int SensorWidth { get; set; }
        int Smooth { get; set; }

        int FirstBM { get; }
        int LastBM { get; }

        event RenZiJiaDataEventHandler DataEvent;

        void GetBufList(FObjBase.AsyncCBHandler cb, object AsyncState);
        GetBufListReponse GetBufList();
        void Apply();
    }
#endif
    /// <summary>
    /// One rotation's thickness frame. Layout: 8+8+4+8+4 for the header, a 4-byte frame count, then
    /// 4 bytes for each value. A 100-value frame takes 36+400 = 436 bytes.
    /// </summary>
    public class RenZiJiaDataEventArgs : EventArgs
    {
        public DateTime Time;
        public DateTime EndTime;
        public Misc.DIRECTION Direction;
        public TimeSpan RotatePeriod;
        public int RotationCnt;
        public int[] Frame;

        public byte[] ToBytes()
        {
            List<byte> buf = new List<byte>();
            buf.AddRange(BitConverter.GetBytes(Time.Ticks));
            buf.AddRange(BitConverter.GetBytes(EndTime.Ticks));
            buf.AddRange(BitConverter.GetBytes((int)Direction));
            buf.AddRange(BitConverter.GetBytes(RotatePeriod.Ticks));
            buf.AddRange(BitConverter.GetBytes(RotationCnt));
            // A null frame and an empty frame are both written as count 0 and both read back as
            // null.
            int frameLen = (Frame == null) ? 0 : Frame.Length;
            buf.AddRange(BitConverter.GetBytes(frameLen));

            for (int i = 0; i < frameLen; i++)
            {
                buf.AddRange(BitConverter.GetBytes(Frame[i]));
            }

            return buf.ToArray();
        }

        public bool TryParse(byte[] value)
        {
            int valCnt;
            return TryParse(value, 0, out valCnt);
        }

        /// <summary>
        /// Reads from index onward; cnt returns the bytes used, so several events can be read from
        /// one buffer one after another.
        /// </summary>
        public bool TryParse(byte[] value, int index, out int cnt)
        {
            cnt = 8 + 8 + 4 + 8 + 4 + 4;
            // First the fixed 36-byte header is checked; the frame size is checked only after its
            // count has been read.
            if (value.Length < index + cnt) return false;
            int idx = index;
            try
            {
                // The DateTime constructor throws for ticks out of range; that is turned into a
                // false result.
                Time = new DateTime(BitConverter.ToInt64(value, idx)); idx += 8;
            }
            catch
            {
                return false;
            }
            try
            {
                EndTime = new DateTime(BitConverter.ToInt64(value, idx)); idx += 8;
            }
            catch
            {
                return false;
            }

            Direction = (Misc.DIRECTION)BitConverter.ToInt32(value, idx); idx += 4;

            try
            {
                RotatePeriod = new TimeSpan(BitConverter.ToInt64(value, idx)); idx += 8;
            }
            catch
            {
                return false;
            }

            RotationCnt = BitConverter.ToInt32(value, idx); idx += 4;

            int frameCnt = BitConverter.ToInt32(value, idx); idx += 4;

            // A very large count can overflow this int product, so the length check below may not
            // hold for such values.
            cnt += frameCnt * 4;
            if (value.Length < index + cnt) return false;
            if (frameCnt == 0) Frame = null;
            else
            {
                Frame = new int[frameCnt];
                for (int i = 0; i < frameCnt; i++)
                {
                    Frame[i] = BitConverter.ToInt32(value, idx); idx += 4;
                }
            }

            return true;
        }
    }
}
