/*
 * Holds one thickness snapshot: a bookmark, two measurement groups each with a begin time, end
 * time and direction, a reset bolt number, a rotation angle, thickness deviations, two heat times
 * and heat deviations. It converts to and from two forms. In the CSV form, GetHeader and ToString
 * write matching columns, and TryParse(string, string) uses a header to find the cells in a row.
 * In the binary form, ToBytes writes a buffer and TryParse(byte[], int, out int) reads it back.
 * Thicks and Heats must be set before GetHeader, ToString, ToBytes or Copy, since each reads their
 * Count.
 */
using Misc;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace LANROTEC.FeedbackRenZiJia.Common
{
    /// <summary>
    /// 厚度数据
    /// </summary>
    public class LanrotecData_SnapShot
    {
        #region 厚度属性
        /// <summary>
        /// First CSV cell and the first four bytes of the binary form.
        /// </summary>
        public int Bookmark { get; set; }
        public DateTime BM1_BeginTime { get; set; }
        public DateTime BM1_EndTime { get; set; }
        /// <summary>
        /// Written as the enum name in CSV rows and as its Int32 value in the binary form.
        /// </summary>
        public DIRECTION BM1_Direction { get; set; }
        public DateTime BM2_BeginTime { get; set; }
        public DateTime BM2_EndTime { get; set; }
        public DIRECTION BM2_Direction { get; set; }
        public int OrgBoltNo { get; set; }
        public double RAngle { get; set; }
        /// <summary>
        /// Its length sets the number of thick columns in the header and row, and the thick count
        /// in the binary form.
        /// </summary>
        public int[] Thicks;

        public DateTime BM1_HTime { get; set; }
        public DateTime BM2_HTime { get; set; }
        public int[] Heats;
        #endregion
 

        #region 七大接口
        /// <summary>
        /// Column names are fixed text; TryParse(string, string) finds the thick and heat columns
        /// by these names.
        /// </summary>
        public string GetHeader()
        {
            // The header has nine leading columns; TryParse counts back nine from the first thick
            // column.
            string ret = "BM,测量时间1,结束时间1,旋转方向1,测量时间2,结束时间2,旋转方向2,复位区号,旋转角度°";
            // Column names number from 1, so three thicks give 厚度偏差1, 厚度偏差2 and 厚度偏差3.
            for (int i = 0; i < Thicks.Count(); i++)
            {
                ret = ret + ",厚度偏差" + (i + 1).ToString();
            }

            ret = ret + ",加热时间1,加热时间2";
            for (int i = 0; i < Heats.Count(); i++)
            {
                ret = ret + ",加热偏差" + (i + 1).ToString();
            }

            return ret;
        }
        public override string ToString()
        {
            string logstr = this.Bookmark.ToString();
            // DateTime.ToString() with no format uses the current culture and drops fractions of a
            // second. TryParse reads it back with DateTime.TryParse in the current culture, so a
            // row round-trips only within one culture and only to whole seconds.
            logstr = logstr + "," + this.BM1_BeginTime.ToString();
            logstr = logstr + "," + this.BM1_EndTime.ToString();
            logstr = logstr + "," + this.BM1_Direction.ToString();
            logstr = logstr + "," + this.BM2_BeginTime.ToString();
            logstr = logstr + "," + this.BM2_EndTime.ToString();
            logstr = logstr + "," + this.BM2_Direction.ToString();
            logstr = logstr + "," + this.OrgBoltNo.ToString();
            // One decimal in the invariant culture, so 12.34 is written as 12.3. The CSV form
            // loses the rest, while the binary form keeps the full double.
            logstr = logstr + "," + this.RAngle.ToString("F1", CultureInfo.InvariantCulture);
            for (int i = 0; i < Thicks.Count(); i++)
            {
                // Values that fail ISVALIDATA become empty cells, and TryParse turns empty cells
                // back into NULL_VALUE.
                if (MyBase.ISVALIDATA(Thicks[i])) logstr = logstr + "," + Thicks[i].ToString();
                else logstr = logstr + ",";
            }

            // The heat times sit between the thick and heat blocks, matching the header order.
            logstr = logstr + "," + this.BM1_HTime.ToString();
            logstr = logstr + "," + this.BM2_HTime.ToString();
            for (int i = 0; i < Heats.Count(); i++)
            {
                if (MyBase.ISVALIDATA(Heats[i])) logstr = logstr + "," + Heats[i].ToString();
                else logstr = logstr + ",";
            }
            return logstr;
        }

        public bool TryParse(string header, string str)
        {
            // s first holds the header cells and is later reused for the row cells.
            string[] s = header.Split(new char[] { ',' });
            // 13 is the least column count: nine leading columns, two heat times, and one thick
            // and one heat column.
            if (s.Length < 13) return false;
            int thickCount = 0;
            int heatCount = 0;
            int firstThickIndex = -1;
            int firstHeatIndex = -1;
            // The patterns are not anchored, so any header cell that contains the text followed by
            // digits counts. A cell matching the thick pattern is not tested against the heat one.
            Regex reg1 = new Regex(@"厚度偏差\d+");
            Regex reg2 = new Regex(@"加热偏差\d+");
            for (int i = 0; i < s.Count(); i++)
            {
                string item = s[i];
                if (reg1.IsMatch(item))
                {
                    if (firstThickIndex == -1) firstThickIndex = i;
                    thickCount++;
                }
                else if (reg2.IsMatch(item))
                {
                    if (firstHeatIndex == -1) firstHeatIndex = i;
                    heatCount++;
                }
            }
            if (thickCount == 0 || heatCount == 0 || firstThickIndex == -1 || firstHeatIndex == -1) return false;

            int len = s.Length;
            s = str.Split(new char[] { ',' });
            // The row must have exactly as many cells as the header, so any comma inside a cell
            // breaks parsing.
            if (s.Length != len) return false;

            // The leading fields are found relative to the thick columns, so extra columns before
            // them are allowed.
            int index = firstThickIndex - 9;
            int num;
            DateTime date1;
            DIRECTION drt;
            // A false return does not undo fields already assigned, so the object may be left
            // partly updated.
            if (!int.TryParse(s[index], out num)) return false;
            this.Bookmark = num;

            index++;
            if (!DateTime.TryParse(s[index], out date1)) return false;
            this.BM1_BeginTime = date1;

            index++;
            if (!DateTime.TryParse(s[index], out date1)) return false;
            this.BM1_EndTime = date1;

            index++;
            // Enum.TryParse also accepts digits, so numeric direction text parses as well.
            if (!DIRECTION.TryParse(s[index], out drt)) return false;
            this.BM1_Direction = drt;

            index++;
            if (!DateTime.TryParse(s[index], out date1)) return false;
            this.BM2_BeginTime = date1;

            index++;
            if (!DateTime.TryParse(s[index], out date1)) return false;
            this.BM2_EndTime = date1;

            index++;
            if (!DIRECTION.TryParse(s[index], out drt)) return false;
            this.BM2_Direction = drt;

            index++;
            if (!int.TryParse(s[index], out num)) return false;
            this.OrgBoltNo = num;

            index++;
            double dbl;
            if (!double.TryParse(s[index], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dbl)) return false;
            this.RAngle = dbl;

            index++;
            // Thicks is replaced with a new array sized by the header, so the row supplies exactly
            // as many thick values as the header names.
            this.Thicks = new int[thickCount];
            index = firstThickIndex;
            // The thick values are read from thickCount consecutive cells starting at the first
            // thick column, as GetHeader writes them; the number in each column name is not used.
            for (int i = 0; i < thickCount; i++)
            {
                string v = s[index];
                if (string.IsNullOrEmpty(v)) { this.Thicks[i] = MyBase.NULL_VALUE;}
                else
                {
                    if (int.TryParse(v, out num)) this.Thicks[i] = num;
                    else return false;
                }
                index++;
            }

            // The two heat times are expected in the two columns just before the first heat
            // column.
            index = firstHeatIndex - 2;
            if (!DateTime.TryParse(s[index], out date1)) return false;
            this.BM1_HTime = date1;

            index++;
            if (!DateTime.TryParse(s[index], out date1)) return false;
            this.BM2_HTime = date1;

            index++;
            this.Heats = new int[heatCount];
            index = firstHeatIndex;
            // Heats are read the same way, from heatCount consecutive cells starting at the first
            // heat column.
            for (int i = 0; i < heatCount; i++)
            {
                string v = s[index];
                if (string.IsNullOrEmpty(v)) { this.Heats[i] = MyBase.NULL_VALUE; }
                else
                {
                    int num2;
                    if (int.TryParse(v, out num2)) this.Heats[i] = num2;
                    else return false;
                }
                index++;
            }

            return true;
        }

        /// <summary>
        /// Times are written as Int64 Ticks, so DateTimeKind is lost; Thicks and Heats must be
        /// non-null.
        /// </summary>
        public byte[] ToBytes()
        {
            // The layout is a 56-byte fixed prefix, a count and 4 bytes per thick, 16 bytes of
            // heat times, then a count and 4 bytes per heat, all in the machine's byte order from
            // BitConverter. For example, 3 thicks and 2 heats give 56 + 4 + 12 + 16 + 4 + 8 = 100
            // bytes.
            List<byte> ret = new List<byte>();
            ret.AddRange(BitConverter.GetBytes(this.Bookmark));
            // Ticks keep full precision, unlike the CSV form, which drops fractions of a second.
            ret.AddRange(BitConverter.GetBytes(this.BM1_BeginTime.Ticks));
            ret.AddRange(BitConverter.GetBytes(this.BM1_EndTime.Ticks));
            ret.AddRange(BitConverter.GetBytes((int)this.BM1_Direction));
            ret.AddRange(BitConverter.GetBytes(this.BM2_BeginTime.Ticks));
            ret.AddRange(BitConverter.GetBytes(this.BM2_EndTime.Ticks));
            ret.AddRange(BitConverter.GetBytes((int)this.BM2_Direction));
            ret.AddRange(BitConverter.GetBytes(this.OrgBoltNo));
            // RAngle takes 8 bytes as a double, completing the 56-byte prefix.
            ret.AddRange(BitConverter.GetBytes(this.RAngle));
            ret.AddRange(BitConverter.GetBytes(Thicks.Count()));
            for(int i = 0; i<Thicks.Count(); i++) ret.AddRange(BitConverter.GetBytes(Thicks[i]));

            ret.AddRange(BitConverter.GetBytes(this.BM1_HTime.Ticks));
            ret.AddRange(BitConverter.GetBytes(this.BM2_HTime.Ticks));
            ret.AddRange(BitConverter.GetBytes(Heats.Count()));
            for (int i = 0; i < Heats.Count(); i++) ret.AddRange(BitConverter.GetBytes(Heats[i]));
            return ret.ToArray();
        }

        public bool TryParse(byte[] value)
        {
            int cnt;
            return TryParse(value, 0, out cnt);
        }

        /// <summary>
        /// cnt grows as each block is checked and ends as the total bytes consumed from index. The
        /// 100-byte example gives cnt 100, so a caller can read the next item at index + cnt. On a
        /// false return, cnt and the fields may hold partial values.
        /// </summary>
        public bool TryParse(byte[] value, int index, out int cnt)
        {
            // Fixed prefix: 4 + 40 for the two time and direction groups + 12 for OrgBoltNo and
            // RAngle = 56 bytes.
            cnt = 4; // bookmark
            cnt += 8 + 8 + 4 + 8 + 8 + 4; //BM1/2属性
            cnt += 4 + 8; //其他厚度属性

            // The whole prefix is checked once here, so the reads up to RAngle need no further
            // bounds checks.
            if (value.Length < index + cnt)
                return false;

            int i = index;
            this.Bookmark = BitConverter.ToInt32(value, i);
            i += 4;

            try
            {
                // The DateTime constructor throws for ticks out of range, so damaged data returns
                // false instead of throwing.
                this.BM1_BeginTime = new DateTime(BitConverter.ToInt64(value, i));
            }
            catch
            {
                return false;
            }
            i += 8;
            try
            {
                this.BM1_EndTime = new DateTime(BitConverter.ToInt64(value, i));
            }
            catch
            {
                return false;
            }
            i += 8;
            // The direction cast is not range-checked; any Int32 is accepted.
            this.BM1_Direction = (DIRECTION)BitConverter.ToInt32(value, i);
            i += 4;

            try
            {
                this.BM2_BeginTime = new DateTime(BitConverter.ToInt64(value, i));
            }
            catch
            {
                return false;
            }
            i += 8;
            try
            {
                this.BM2_EndTime = new DateTime(BitConverter.ToInt64(value, i));
            }
            catch
            {
                return false;
            }
            i += 8;
            this.BM2_Direction = (DIRECTION)BitConverter.ToInt32(value, i);
            i += 4;


            this.OrgBoltNo = BitConverter.ToInt32(value, i);
            i += 4;

            this.RAngle = BitConverter.ToDouble(value, i);
            i += 8;


            //thicks
            cnt += 4;
            if (value.Length < index + cnt)
                return false;
            int thickCount = BitConverter.ToInt32(value, i);
            i += 4;
            // A negative count is rejected, and the long cast keeps thickCount * 4 from
            // overflowing before the comparison.
            if (thickCount < 0 || value.Length < index + cnt + (long)thickCount * 4) return false;
            // cnt now covers the prefix, the thick count and all thick values, e.g. 56 + 4 + 12 =
            // 72 for 3 thicks.
            cnt += thickCount * 4;

            Thicks = new int[thickCount];
            for (int j = 0; j < thickCount; j++)
            {
                Thicks[j] = BitConverter.ToInt32(value, i);
                i += 4;
            }

            // The 16 bytes are the two heat times; the extra 4 in the checks is the heat count
            // read next.
            cnt += 16;
            // After the 16 heat-time bytes, cnt is 72 + 16 = 88 in the example.
            if (value.Length < index + cnt + 4) return false;
            try
            {
                this.BM1_HTime = new DateTime(BitConverter.ToInt64(value, i));
            }
            catch
            {
                return false;
            }
            i += 8;

            try
            {
                this.BM2_HTime = new DateTime(BitConverter.ToInt64(value, i));
            }
            catch
            {
                return false;
            }
            i += 8;

            // thickCount is reused here for the heat count.
            thickCount = BitConverter.ToInt32(value, i);
            i += 4;
            // The extra 4 is the heat count just read, which cnt does not yet include; it is added
            // together with the heat values on the next line.
            if (thickCount < 0 || value.Length < index + cnt + 4 + (long)thickCount * 4) return false;
            // With 2 heats, cnt goes from 88 to 88 + 4 + 8 = 100, the full length written by
            // ToBytes.
            cnt += 4 + thickCount * 4;


            Heats = new int[thickCount];
            for (int j = 0; j < Heats.Count(); j++)
            {
                Heats[j] = BitConverter.ToInt32(value, i);
                i += 4;
            }
            return true;
        }

        /// <summary>
        /// f must be non-null. Each property is copied directly, since DateTime, the enum, int and
        /// double are value types.
        /// </summary>
        public void Copy(LanrotecData_SnapShot f)
        {
            this.Bookmark = f.Bookmark;
            this.BM1_BeginTime = f.BM1_BeginTime;
            this.BM1_EndTime = f.BM1_EndTime;
            this.BM1_Direction = f.BM1_Direction;
            this.BM2_BeginTime = f.BM2_BeginTime;
            this.BM2_EndTime = f.BM2_EndTime;
            this.BM2_Direction = f.BM2_Direction;
            this.OrgBoltNo = f.OrgBoltNo;
            this.RAngle = f.RAngle;

            this.BM1_HTime = f.BM1_HTime;
            this.BM2_HTime = f.BM2_HTime;

            // The arrays are cloned so the copy does not share them with the source; f's arrays
            // must be non-null.
            this.Thicks = f.Thicks.Clone() as int[];
            this.Heats = f.Heats.Clone() as int[];
        }
        #endregion

    }
}
