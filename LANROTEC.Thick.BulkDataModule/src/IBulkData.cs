/*
 * Defines the two records carried inside the bulk-data packets. FR_DATA is one bookmarked,
 * timestamped frame of Int32 values with a type; TrendDataCell is a fixed 20-byte summary of time,
 * average, sigma and type. Both write their fields with BitConverter in a fixed order, parse them
 * back from a given offset, and return false when the buffer is too short. FR_DATA also reports
 * how many bytes it consumed, so lists of variable-size frames can be read back to back.
 */
namespace LANROTEC.Thick.BulkDataModule
{
    using FObjBase;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public class FR_DATA : IPack2
    {
        public FR_DATA_TYPE type;

        /// <summary>
        /// 一般为 时间戳BY 炉次(一般从 1 开始)
        /// </summary>
        public Int32 bookmark;
        /// <summary>
        /// 与 bookmark对应的时间
        /// </summary>
        public DateTime timemark;
        /// <summary>
        /// 数据
        /// </summary>
        public Int32[] m_data;

        public override String ToString()
        {
            return bookmark.ToString();
        }

        /// <summary>
        /// Stamps the frame with the current local time and copies data, so later edits to the
        /// caller's array do not reach the frame. data must not be null, since Clone is called on
        /// it.
        /// </summary>
        public FR_DATA(Int32 bm, Int32[] data, FR_DATA_TYPE type)
        {
            this.bookmark = bm;
            this.timemark = DateTime.Now;
            this.m_data = (Int32[])data.Clone();
            this.type = type;
        }

        public FR_DATA()
        {

        }

        /// <summary>
        /// Layout is bookmark(4), ticks(8), type(4), count(4), then the values. cnt ends as 20 + 4
        /// × count, for example 32 for three values.
        /// </summary>
        public bool TryParse(byte[] value, int index, out int cnt)
        {
            cnt = 4 + 8 + 4;
            if (index + cnt > value.Length)
                return false;

            int n = index;

            bookmark = BitConverter.ToInt32(value, n);
            n += 4;

            // Tick values outside DateTime's range become MinValue instead of failing the parse.
            try
            {
                timemark = new DateTime(BitConverter.ToInt64(value, n));
            }
            catch
            {
                timemark = DateTime.MinValue;
            }
            n += 8;

            type = (FR_DATA_TYPE)BitConverter.ToInt32(value, n);
            n += 4;

            // The count field's 4 bytes are checked only after the first 16 bytes have been read.
            cnt += 4;
            if (index + cnt > value.Length)
                return false;

            int len = BitConverter.ToInt32(value, n);
            n += 4;

            if (len > 0)
            {
                // Rejects a count the rest of the buffer cannot hold, measured from the end of the
                // 20-byte header.
                if (len > (value.Length - index - cnt) / 4)
                    return false;
                cnt += len * 4;
            }

            // A count of zero or less leaves m_data as it was, which is null on a freshly created
            // record.
            if (len > 0)
            {
                m_data = new Int32[len];
                for (int i = 0; i < len; i++)
                {
                    m_data[i] = BitConverter.ToInt32(value, n);
                    n += 4;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the same layout TryParse reads; a null m_data is written as count 0.
        /// </summary>
        public byte[] ToBytes()
        {
            List<byte> d = new List<byte>();

            d.AddRange(BitConverter.GetBytes(this.bookmark));
            d.AddRange(BitConverter.GetBytes(this.timemark.Ticks));

            d.AddRange(BitConverter.GetBytes((Int32)type));

            if (m_data == null)
            {
                d.AddRange(BitConverter.GetBytes(0));
            }
            else
            {
                d.AddRange(BitConverter.GetBytes(this.m_data.Length));

                for (int i = 0; i < m_data.Length; i++)
                {
                    d.AddRange(BitConverter.GetBytes(m_data[i]));
                }

            }
            return d.ToArray();
        }

        public bool TryParse(byte[] value)
        {
            int index;
            return TryParse(value, 0, out index);
        }
    }

    /// <summary>
    /// 单帧内容
    /// </summary>
    public struct TrendDataCell
    {
        public DateTime Time;
        public Int32 Avg;
        public Int32 Sigma;
        public FR_DATA_TYPE Type;

        public override String ToString()
        {
            return this.Time.ToShortTimeString() + " " + Avg.ToString();
        }

        /// <summary>
        /// Always 20 bytes: the ticks, then Avg, Sigma and Type as Int32 values.
        /// </summary>
        public Byte[] ToBytes()
        {
            List<Byte> d = new List<Byte>();
            d.AddRange(BitConverter.GetBytes(Time.Ticks));
            d.AddRange(BitConverter.GetBytes(Avg));
            d.AddRange(BitConverter.GetBytes(Sigma));
            d.AddRange(BitConverter.GetBytes((Int32)Type));

            return d.ToArray();
        }
        /// <summary>
        /// Rejects a negative startIndex or fewer than 20 bytes after it. It does not report how
        /// many bytes it read, so callers advance by 20 themselves.
        /// </summary>
        public Boolean TryParse(byte[] value, Int32 startIndex)
        {
            int len = 20;
            if (startIndex < 0 || value.Length - startIndex < len)
            {
                return false;
            }
            Int32 index = startIndex;

            Time = new DateTime(BitConverter.ToInt64(value, index));
            index += 8;
            Avg = BitConverter.ToInt32(value, index);
            index += 4;
            Sigma = BitConverter.ToInt32(value, index);
            index += 4;
            Type = (FR_DATA_TYPE)BitConverter.ToInt32(value, index);
            index += 4;


            return true;
        }

        /// <summary>
        /// Copies every field; since all fields are values, the result matches plain struct
        /// assignment.
        /// </summary>
        public TrendDataCell Clone()
        {
            return new TrendDataCell
            {
                Time = this.Time,
                Avg = this.Avg,
                Sigma = this.Sigma,
                Type = this.Type,
            };
        }

    }
}
