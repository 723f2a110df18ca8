/*
 * Holds one scan record: counters, signal times, film range, a grid position, and arrays of
 * thickness values with per-value timestamps. The record converts to and from two forms. One is a
 * CSV text form, where GetHeader produces the column row and ToString produces a matching data
 * row. The other is a binary form, where ToBytes writes the record and TryParse(byte[], int, out
 * int) reads it back. The text TryParse finds the thickness and time columns by their header names
 * and reads the ten fixed fields from the columns just before them. The binary parser checks
 * lengths as it reads and reports how many bytes it consumed, so records can be read back to back.
 */
using LANROTEC.Thick.RemoteHistory;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace LANROTEC.Thick.BlowingScan.Common
{
    public class LanrotecData_BlowingScan : ILanrotecData
    {
        public int RotateCnt { get; set; }
        public int SignNo { get; set; }
        /// <summary>
        /// Each thickness is an integer in hundredths of the value written to text, so 1234 is
        /// written as 12.34.
        /// </summary>
        public int[] Thicks;
        /// <summary>
        /// One timestamp per entry; DateTime.MinValue means no time and is written as an empty text
        /// field. Its length is serialized separately from Thicks, so the two arrays are not
        /// required to match.
        /// </summary>
        public DateTime[] ThicksDt;

        public int PosOfGrid { get; set; }
        public DateTime Time { get; set; }
        public DateTime LeaveTime { get; set; }
        public TimeSpan LimitSignTime { get; set; }
        public TimeSpan RotatePeriod { get; set; }
        public double Velocity { get; set; }
        public Misc.Range FilmRange { get; set; }
        public LanrotecData_BlowingScan()
        {
            FilmRange = new Misc.Range();
        }
        /// <summary>
        /// Ten fixed column names come first, then one numbered thickness column per Thicks element
        /// and one numbered time column per ThicksDt element; two of each gives 14 columns. Both
        /// arrays must be assigned before calling, since Count() on a null array throws.
        /// </summary>
        public string GetHeader()
        {
            string header ="旋转次数,信号序号,信号时间(ticks),离开时间(ticks),信号持续ms,旋转时间s,线速度m/min,边界开始,边界结束,PosOfGrid";

            for (int i = 0; i < Thicks.Count(); i++)
            {
                header += ",厚度" + (i + 1);
            }

            for (int i = 0; i < ThicksDt.Count(); i++)
            {
                header += ",时间" + (i + 1);
            }


            return header;
        }

        /// <summary>
        /// Produces a row aligned with GetHeader. The text form is lossy: LimitSignTime is cut to
        /// whole milliseconds, RotatePeriod to whole seconds (2.7 s is written as 2), and Velocity
        /// is rounded to one decimal (12.36 becomes 12.4). ToBytes keeps full ticks instead.
        /// </summary>
        public override string ToString()
        {
            string str = RotateCnt.ToString();
            str += "," + SignNo;
            str += "," + Time.Ticks;
            str += "," + LeaveTime.Ticks;
            str += "," + (int)LimitSignTime.TotalMilliseconds;
            str += "," + (int)RotatePeriod.TotalSeconds;
            str += "," + Velocity.ToString("F1", CultureInfo.InvariantCulture);
            str += "," + FilmRange.Begin;
            str += "," + FilmRange.End;
            str += "," + PosOfGrid;
            for (int i = 0; i < Thicks.Count(); i++)
            {
                // Values failing ISVALIDATA become empty fields, which the text TryParse turns
                // back into NULL_VALUE.
                if (Misc.MyBase.ISVALIDATA(Thicks[i]))
                    str +="," + (Thicks[i] / 100.0).ToString(CultureInfo.InvariantCulture);
                else
                    str += ",";
            }

            for (int i = 0; i < ThicksDt.Count(); i++)
            {
                if (ThicksDt[i] != DateTime.MinValue)
                    str += "," + ThicksDt[i].Ticks;
                else
                    str += ",";
            }

            return str;
        }

        /// <summary>
        /// Expects a header laid out as GetHeader writes it, plus one data row. On any return
        /// false, fields assigned before the failing step keep their new values.
        /// </summary>
        public bool TryParse(string header, string str)
        {
            string[] hs = header.Split(',');
            // Thirteen columns is the smallest count accepted: the ten fixed ones plus at least
            // one thickness and one time column.
            if (hs.Length < 10+3)
                return false;
            int thicknum = 0, tdtnum = 0, thicksIndex = -1, tdtIndex = -1;

            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(@"厚度\d+");
            System.Text.RegularExpressions.Regex re2 = new System.Text.RegularExpressions.Regex(@"时间\d+");

            // IsMatch matches anywhere in a name, but fixed columns such as 信号时间(ticks) have a
            // non-digit after 时间, so they are not counted as time columns. Only the first matching
            // index is kept, and the later reads assume the matching columns are contiguous.
            for (int i = 0; i < hs.Count(); i++)
            {
                string h = hs[i];
                if (re.IsMatch(h))
                {
                    if (thicksIndex == -1)
                        thicksIndex = i;
                    thicknum++;
                    continue;
                }

                if (re2.IsMatch(h))
                {
                    if (tdtIndex == -1)
                        tdtIndex = i;
                    tdtnum++;
                    continue;
                }
            }

            if (thicknum == 0 || tdtnum == 0 || thicksIndex == -1 || tdtIndex == -1)
            {
                return false;
            }


            int hcnt = hs.Length;
            hs = str.Split(',');
            // The data row must have exactly as many fields as the header.
            if (hs.Length != hcnt)
                return false;

            // The fixed fields are read from the ten columns directly before the first thickness
            // column, in GetHeader's order. With GetHeader's own output thicksIndex is 10, so
            // reading starts at column 0.
            int sindex = thicksIndex - 2-8;
            int ret;
            if (!int.TryParse(hs[sindex], out ret))
                return false;
            RotateCnt = ret;
            sindex++;
            if (!int.TryParse(hs[sindex], out ret))
                return false;
            SignNo = ret;
            sindex ++;

            long rt;
            if (!long.TryParse(hs[sindex], out rt))
                return false;
            // Ticks outside the DateTime range make the constructor throw; such a value becomes
            // MinValue instead of failing the parse.
            try{Time = new DateTime(rt);}
            catch { Time = DateTime.MinValue; }
            sindex++;

            if (!long.TryParse(hs[sindex], out rt))
                return false;
            try { LeaveTime = new DateTime(rt); }
            catch { LeaveTime = DateTime.MinValue; }
            sindex++;

                     
            if(!int.TryParse(hs[sindex],out ret))
                return false;
            LimitSignTime = TimeSpan.FromMilliseconds(ret);
            sindex ++;

            if(!int.TryParse(hs[sindex], out ret))
                return false;
            RotatePeriod = TimeSpan.FromSeconds(ret);
            sindex += 1;

            double dret;
            // double.TryParse uses the invariant culture, matching the "F1" text written by ToString.
            if(!double.TryParse(hs[sindex], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dret))
                return false;
            Velocity = dret;
            sindex ++;

            if(!int.TryParse(hs[sindex], out ret))
                return false;
            FilmRange.Begin = ret;
            sindex ++;

            if(!int.TryParse(hs[sindex], out ret))
                return false;
            FilmRange.End = ret;
            sindex ++;
            if (!int.TryParse(hs[sindex], out ret))
                return false;
            PosOfGrid = ret;
            sindex ++;

            Thicks = new int[thicknum];
            sindex = thicksIndex;
            for (int i = 0; i < thicknum; i++)
            {                
                string sh = hs[sindex];
                if (string.IsNullOrEmpty(sh))
                {
                    Thicks[i] = Misc.MyBase.NULL_VALUE;
                }
                else
                {
                    double dt;
                    // For example "12.34" times 100 is about 1233.9999 in binary floating point,
                    // and rounding gives 1234 rather than truncating to 1233.
                    if (double.TryParse(sh, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dt))
                        Thicks[i] = (int)Math.Round(dt * 100);
                    else
                        return false;
                }
                sindex ++;
            }

            this.ThicksDt = new DateTime[tdtnum];
            sindex = tdtIndex;
            for (int i = 0; i < tdtnum; i++)
            {
                string sh = hs[sindex];
                if (string.IsNullOrEmpty(sh))
                {
                    ThicksDt[i] = DateTime.MinValue;
                }
                else
                {                  
                    if (!long.TryParse(sh, out rt))
                        return false;
                    try
                    {
                        ThicksDt[i] = new DateTime(rt);
                    }
                    catch { ThicksDt[i] = DateTime.MinValue; }
                }
                sindex++;
            }
            return true;
        }

        /// <summary>
        /// Binary layout: RotateCnt and SignNo as int32, then Time, LeaveTime, LimitSignTime and
        /// RotatePeriod as int64 ticks, Velocity as a double, then FilmRange's bytes and PosOfGrid.
        /// After that come an int32 count with the int32 thicknesses and an int32 count with the
        /// int64 time ticks. BitConverter uses the machine's byte order.
        /// </summary>
        public byte[] ToBytes()
        {
            List<byte> ret = new List<byte>();

            ret.AddRange(BitConverter.GetBytes(RotateCnt));
            ret.AddRange(BitConverter.GetBytes(SignNo));
            ret.AddRange(BitConverter.GetBytes(Time.Ticks));
            ret.AddRange(BitConverter.GetBytes(LeaveTime.Ticks));
            ret.AddRange(BitConverter.GetBytes(LimitSignTime.Ticks));
            ret.AddRange(BitConverter.GetBytes(RotatePeriod.Ticks));
            ret.AddRange(BitConverter.GetBytes(Velocity));
            ret.AddRange(FilmRange.ToBytes());
            ret.AddRange(BitConverter.GetBytes(PosOfGrid));

            ret.AddRange(BitConverter.GetBytes(Thicks.Count()));
            for (int i = 0; i < Thicks.Count(); i++)
                ret.AddRange(BitConverter.GetBytes(Thicks[i]));

            ret.AddRange(BitConverter.GetBytes(ThicksDt.Count()));
            for (int i = 0; i < ThicksDt.Count(); i++)
                ret.AddRange(BitConverter.GetBytes(ThicksDt[i].Ticks));

            return ret.ToArray();
        }

        public bool TryParse(byte[] value)
        {
            int cnt;
            return TryParse(value, 0, out cnt);
        }
        public bool TryParse(byte[] value,int index, out int cnt)
        {
            // The first 56 bytes cover the fields through FilmRange, which is taken as a fixed 8
            // bytes. On success cnt holds the total bytes consumed from index.
            cnt = 4 + 4 + 8 + 8 + 8 + 8 + 8 + 8;
            if (value.Length < index + cnt)
                return false ;
            int start = index;
            RotateCnt = BitConverter.ToInt32(value, start);
            start += 4;
            SignNo = BitConverter.ToInt32(value, start);
            start += 4;
            try { Time = new DateTime(BitConverter.ToInt64(value, start)); }
            catch { Time = DateTime.MinValue; }
            start += 8;
            try { LeaveTime = new DateTime(BitConverter.ToInt64(value, start)); }
            catch { LeaveTime = DateTime.MinValue; }
            start += 8;
            try { LimitSignTime = new TimeSpan(BitConverter.ToInt64(value, start)); }
            catch { LimitSignTime = TimeSpan.MinValue; }
            start += 8;
            try { RotatePeriod = new TimeSpan(BitConverter.ToInt64(value, start)); }
            catch { RotatePeriod = TimeSpan.MinValue; }
            start += 8;
            Velocity = BitConverter.ToDouble(value, start);
            start += 8;
            FilmRange.TryParse(value, start);
            start += 8;
           
            // The next 12 bytes are PosOfGrid plus the two array count fields.
            cnt += 12;
            if (value.Length < index + cnt)
                return false;
            PosOfGrid = BitConverter.ToInt32(value, start);
            start += 4;

            int cnt2 = BitConverter.ToInt32(value, start);
            start += 4;
            // Comparing the count with the remaining bytes before multiplying keeps cnt2 * 4 from
            // overflowing. With 3 thicknesses and 3 times, cnt ends at 56 + 12 + 12 + 24 = 104.
            if (cnt2 < 0 || cnt2 > (value.Length - index - cnt) / 4)
                return false;
            cnt += (cnt2 * 4);
            if (value.Length < index + cnt)
                return false;

            Thicks = new int[cnt2];
            for (int i = 0; i < cnt2; i++)
            {
                Thicks[i] = BitConverter.ToInt32(value, start);
                start += 4;
            }

            cnt2 = BitConverter.ToInt32(value, start);
            start += 4;
            // This uses the same bound as the thickness count, with 8 bytes per timestamp. cnt
            // already includes the thickness bytes, so the remaining space is measured after them.
            if (cnt2 < 0 || cnt2 > (value.Length - index - cnt) / 8)
                return false;
            cnt += (cnt2 * 8);
            if (value.Length < index + cnt)
                return false;

            ThicksDt = new DateTime[cnt2];
            for (int i = 0; i < cnt2; i++)
            {
                try
                {
                    // Out-of-range ticks become MinValue, as in the text parser.
                    ThicksDt[i] = new DateTime(BitConverter.ToInt64(value, start));
                }
                catch
                {
                    ThicksDt[i] = DateTime.MinValue;
                }
                start += 8;
            }
            return true;
        }
    }
}
