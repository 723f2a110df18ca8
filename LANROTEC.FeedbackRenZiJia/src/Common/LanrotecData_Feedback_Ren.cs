/*
 * Holds one feedback record: a thickness profile gathered over a rotation period plus the heat
 * values and stability recorded with it. The record round-trips through a CSV header and row
 * (GetHeader, ToString, TryParse with header) and through a packed binary layout (ToBytes,
 * TryParse on bytes). HeatProfile loads and saves a heat array as XML. MyMath provides
 * integer-array helpers for profiles: percent and zero-mean offsets, element-wise difference and
 * midpoint, zooming, circular filters, circular shifts with a correlation search, and splitting a
 * ring of values into runs above and below the average. Throughout, an invalid sample is
 * MyBase.NULL_VALUE and is tested with ISVALIDATA.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using LANROTEC.Thick.RemoteHistory;
using System.IO;
using LANROTEC.Thick.Base;
using System.Text.RegularExpressions;
using LANROTEC.OBJComponents;
using LANROTEC.FeedbackRenZiJia;
using Misc;


namespace LANROTEC.FeedbackRenZiJia.Common
{
    /// <summary>
    /// 塔加加热飞行数据
    /// </summary>
    public class LanrotecData_FeedbackHeat : ILanrotecData
    {
		/// <summary>
		/// 旋转有效状态
		/// </summary>
		public DIRECTION Direction;
        /// <summary>
        /// 旋转有效时间
        /// </summary>
        public TimeSpan RotatePeriod; 
        /// <summary>
        /// 该时间段内 实际旋转次数
        /// </summary>
		public int RotateCnt;
		/// <summary>
		/// 有效的厚度数据 对array_cnt个数据作归一化处理 原始数据
		/// </summary>
		public int[] Thicks;
		
        
		
		/// <summary>
        /// 获得加热值的 起始时间
        /// </summary>
		public DateTime HTime;
		/// <summary>
        /// 加热值 array_cnt个数据作归一化处理 原始数据
		/// </summary>
		public int[] Heats;
        /// <summary>
        /// 测量 起始时间
        /// </summary>
        public DateTime Time { get; set; }
        /// <summary>
        /// 测量 终止时间
        /// </summary>
        public DateTime EndTime { get; set; }
        

		
		
		
		/// <summary>
		/// 定义测量起始角度
		/// </summary>
		public int OrgBoltNo = 1;
		/// <summary>
        /// 从起始角度以后的角度 到达该位置 往前一个cell 才会收集数据
		/// </summary>
		public double RAngle = 350;
		/// <summary>
		/// 内膜 长度
		/// </summary>
		public double FilmLength = 24;

		/// <summary>
		/// 厚度整体偏移 系统级
		/// </summary>
		public double Offset = 0;



		

		/// <summary>
		/// 加热编号
		/// </summary>
		public int HNo = -1;

        /// <summary>
        /// 稳定性
        /// </summary>
        public STABILITY Stability = STABILITY.IDLE;
        /// <summary>
        /// 返回加热是否稳定
        /// </summary>
        public bool IsStable
        {
            get
            {
                // Any Stability whose numeric value is above zero counts as stable, so the order
                // of values in STABILITY decides which states pass; the default IDLE is compared
                // the same way.
                if (Stability > 0)
                    return true;
                else
                    return false;
            }
        }
		#region 输入输出	

		#region FeedbackTest Files

		/// <summary>
		/// Column names follow the exact order ToString writes values: eight fixed measurement
		/// columns, one "厚度N" per Thicks element, four heat-meta columns, then one "加热N" per Heats
		/// element. Thicks and Heats must be non-null. TryParse(header, str) finds the blocks by
		/// these names, so a row must be read with the header written for the same array lengths.
		/// </summary>
		public string GetHeader()
		{ 
			string s="测量时间,结束时间,旋转方向,旋转时间s,旋转次数,复位区号,旋转角度°,膜距离m";
			for(int j=0;j<Thicks.Count();j++)
			{
				s+=",厚度"+(j+1).ToString();
			}
			s+=",加热时间,加热编号,加热起效,稳定性";
			for(int j=0;j<Heats.Count();j++)
			{
				s+=",加热"+(j+1).ToString();
			}
			return s;
		}
        /// <summary>
        /// Produces one CSV row matching GetHeader. Times use the current culture's default format,
        /// while the two doubles and the thicknesses use the invariant culture so the decimal point
        /// is always '.'.
        /// </summary>
        public override string ToString()
		{
            string s;
            s = Time.ToString();//测量时间
            s += "," + EndTime.ToString();//结束时间
			s+=","+Direction.ToString();//旋转方向
			// RotatePeriod is truncated to whole seconds, so 90.7 s is written as 90 and reads
			// back as 90 s.
			s+=","+((int)RotatePeriod.TotalSeconds).ToString();//旋转时间s
			s+=","+RotateCnt.ToString();//旋转次数
			s+=","+(OrgBoltNo).ToString();//复位区号
			s+=","+RAngle.ToString("F1", CultureInfo.InvariantCulture);//旋转角度°
			s+=","+FilmLength.ToString("F1", CultureInfo.InvariantCulture);//膜距离m


			// Thickness is stored in hundredths and written as a decimal, so 1234 becomes "12.34".
			// An invalid value leaves the field empty, which TryParse turns back into NULL_VALUE.
			for(int j=0;j<Thicks.Count();j++)
			{
				if(MyBase.ISVALIDATA(Thicks[j]))
					s+=","+(((double)(Thicks[j]))/100.0).ToString(CultureInfo.InvariantCulture);
				else
					s+=",";
			}
			// HTime is written in the current culture, like Time and EndTime, and read back with
			// DateTime.TryParse.
			s+=","+HTime.ToString();//加热时间
			s+=","+HNo.ToString();//加热编号
            // The 加热起效 column is derived: False only for ERROR_NO_ARRIVE and True for every other
            // state. TryParse skips it and restores only Stability.
            if (Stability == STABILITY.ERROR_NO_ARRIVE)
			    s+=","+false.ToString();//加热起效
            else
                s += "," + true.ToString();//加热起效
            s += "," + Stability.ToString();//稳定性

			// Heat values are written as plain integers without a validity check, so an invalid
			// heat is written as the number itself, not as an empty field.
			for(int j=0;j<Heats.Count();j++)
			{
				s+=","+Heats[j].ToString();
			}

			return s;
		}
		/// <summary>
		/// Locates the first thickness and first heat column by name, counts each block, and reads
		/// the fixed columns at fixed offsets just before each block. Fields are assigned as they
		/// are parsed, so a false return can leave the object partly overwritten.
		/// </summary>
		public bool TryParse(string header, string str)
		{
			string[] strs_header = header.Split(new char[] { ',' });
			// 14 is the smallest possible header: 8 fixed columns, 4 heat-meta columns, and at
			// least one thickness and one heat column.
			if (strs_header.Length < 14)
				return false;
            int thicks_cnt = 0;
            int heat_cnt = 0;
            int thick_index = -1, heat_index = -1;
            // The patterns need digits right after the word. The heat-meta names 加热时间, 加热编号 and
            // 加热起效 therefore do not match "加热\d+", and only the numbered columns are counted. Each
            // block is assumed contiguous, since values are later read consecutively from its
            // first index.
            Regex regex_thick = new Regex("厚度\\d+");
			Regex regex_heat = new Regex("加热\\d+");
			for (int i = 0; i < strs_header.Count(); i++)
			{
				string temp=strs_header[i];
				if (regex_thick.IsMatch(temp))
				{
					if (thick_index == -1)
						thick_index = i;
					thicks_cnt++;
				}
				else if (regex_heat.IsMatch(temp))
				{
					if (heat_index == -1)
						heat_index = i;
					heat_cnt++;
				}
			}
			// A header without a numbered thickness block or a numbered heat block is rejected.
			if ((thicks_cnt == 0) || (heat_cnt == 0) || (thick_index == -1) || (heat_index == -1))
			{
				return false;
			}

            DateTime dt;
            int int_temp;

			int size_heads = strs_header.Length;
			string[] strs = str.Split(new char[] { ',' });
			// Splitting is on every comma with no quoting, and the row must yield exactly as many
			// fields as the header.
			if(strs.Length!=size_heads)
				return false;

			// Counting back eight columns from the first thickness column gives the measurement
			// time, followed in order by end time, direction, seconds, count, bolt number, angle
			// and film length.
			int index=thick_index-8;
			//测量共有8个数 后面开始才是厚度数据
            if (!DateTime.TryParse(strs[index], out dt)) return false;
            Time = dt;
			index++;
            if (!DateTime.TryParse(strs[index], out dt)) return false;
            EndTime = dt;
			index++;
            // Enum.TryParse accepts the enum names that ToString writes, and also plain numeric
            // strings.
            if (!Enum.TryParse<DIRECTION>(strs[index], out Direction)) return false;
			index++;
            if (!Int32.TryParse(strs[index], out int_temp)) return false;
			RotatePeriod = TimeSpan.FromSeconds(int_temp);
			index++;
            if (!Int32.TryParse(strs[index],out RotateCnt)) return false;
			index++;
			if(!Int32.TryParse(strs[index], out OrgBoltNo))return false;
			index++;
			if(!Double.TryParse(strs[index], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out RAngle))return false;
			index++;
			if(!Double.TryParse(strs[index], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out FilmLength))return false;
			index++;
			
			// The thickness array is reallocated to the number of numbered thickness columns in
			// the header, replacing any previous array.
			Thicks = new int[thicks_cnt];
			index=thick_index;
			for (int i = 0; i < thicks_cnt; i++)
			{
				string temp=strs[index];
				if (string.IsNullOrEmpty(temp))
				{
					Thicks[i] = MyBase.NULL_VALUE;
				}
				else
				{
					double d;
                    // Thickness is written divided by 100, so it is multiplied back here; 12.34
                    // becomes 1234. The product is rounded to the nearest whole unit.
                    if (Double.TryParse(temp, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d)) Thicks[i] = (int)Math.Round(d * 100); else return false;
				}
				index++;
			}

			// The four heat-meta columns sit right before the first heat column: HTime, HNo, 加热起效,
			// Stability.
			index = heat_index-4;
            if (!DateTime.TryParse(strs[index], out HTime)) return false;
			index++;
            if (!Int32.TryParse(strs[index], out HNo)) return false;
			// Steps over the derived 加热起效 column to reach Stability.
			index+=2;
			
            if (!Enum.TryParse<STABILITY>(strs[index], out Stability)) return false;
			index++;
			
			// As with thicknesses, an empty heat field becomes NULL_VALUE. Any other field must be
			// an integer, or the whole parse fails.
			Heats = new int[heat_cnt];
			index = heat_index;
			for (int i = 0; i < heat_cnt; i++)
			{
				string temp=strs[index];
				if (string.IsNullOrEmpty(temp))
				{
					Heats[i] = MyBase.NULL_VALUE;
				}
				else
				{
                    if (Int32.TryParse(temp, out int_temp)) Heats[i] = int_temp; else return false;
				}
				index++;
			}
			return true;
		}
        #endregion
        #region FeedbackThick Files

        /// <summary>
        /// Packs the record in the machine byte order used by BitConverter. The fixed part is 52
        /// bytes: two 8-byte time ticks, a 4-byte direction, 8-byte period ticks, 4-byte count,
        /// 4-byte bolt number and two 8-byte doubles. Then come a count and the thickness ints,
        /// HTime ticks, HNo, a count and the heat ints, and finally Stability. With 3 thicknesses
        /// and 2 heats the total is 52+4+12+8+4+4+8+4 = 96 bytes.
        /// </summary>
        public byte[] ToBytes()
        {
            List<byte> result = new List<byte>();

            // Only Ticks are stored, so DateTimeKind is not kept and times read back with an
            // unspecified kind.
            result.AddRange(BitConverter.GetBytes(this.Time.Ticks));
            result.AddRange(BitConverter.GetBytes(this.EndTime.Ticks));

            result.AddRange(BitConverter.GetBytes((int)this.Direction));
            result.AddRange(BitConverter.GetBytes(this.RotatePeriod.Ticks));
            result.AddRange(BitConverter.GetBytes(this.RotateCnt));

            result.AddRange(BitConverter.GetBytes(this.OrgBoltNo));
            result.AddRange(BitConverter.GetBytes(this.RAngle));
            result.AddRange(BitConverter.GetBytes(this.FilmLength));

            result.AddRange(BitConverter.GetBytes(Thicks.Count()));
            for (int i = 0; i < Thicks.Count(); i++)
                result.AddRange(BitConverter.GetBytes(this.Thicks[i]));

            result.AddRange(BitConverter.GetBytes(this.HTime.Ticks));
            result.AddRange(BitConverter.GetBytes(this.HNo));
            result.AddRange(BitConverter.GetBytes(Heats.Count()));
            for (int i = 0; i < Heats.Count(); i++)
                result.AddRange(BitConverter.GetBytes(this.Heats[i]));

            // Stability is written last and TryParse reads it back.
            result.AddRange(BitConverter.GetBytes((int)Stability));

            return result.ToArray();
        }
        /// <summary>
        /// Parses from offset 0 and discards the consumed byte count.
        /// </summary>
        public bool TryParse(byte[] value)
        {
            int height;
            return TryParse(value, 0, out height);
        }
        public bool TryParse(byte[] value, int index, out int cnt)
        {
            // cnt grows step by step to the number of bytes needed so far, and each check against
            // value.Length comes before the read that depends on it. On success it holds the bytes
            // consumed, including the trailing stability int.
            cnt = sizeof(Int64) * 2;//2个时间

            cnt += sizeof(int);//方向

            cnt += sizeof(Int64) + sizeof(int);//旋转时间  旋转次数
            cnt += sizeof(int) + sizeof(double) * 2;//测量起始角度  角度 长度

            // The fixed part adds up to 16+4+12+20 = 52 bytes, all of which must be present before
            // any field is read.
            if (value.Length < index + cnt)
            {
                return false;
            }
            int index_1 = index;

            // A tick value outside DateTime's range makes the constructor throw. The value is
            // replaced with DateTime.MinValue so one bad time does not fail the whole parse.
            try
            {
                this.Time = new DateTime(BitConverter.ToInt64(value, index_1));
            }
            catch
            {
                this.Time = DateTime.MinValue;
            }
            index_1 += 8;
            try
            {
                this.EndTime = new DateTime(BitConverter.ToInt64(value, index_1));
            }
            catch
            {
                this.EndTime = DateTime.MinValue;
            }
            index_1 += 8;



            // The integer is cast to DIRECTION without a range check, so any value is accepted.
            Direction = (DIRECTION)BitConverter.ToInt32(value, index_1);
            index_1 += sizeof(int);

            try
            {
                RotatePeriod = new TimeSpan(BitConverter.ToInt64(value, index_1));
            }
            catch
            {
                RotatePeriod = TimeSpan.MinValue;
            }
            index_1 += sizeof(Int64);

            RotateCnt = BitConverter.ToInt32(value, index_1);
            index_1 += sizeof(int);

            OrgBoltNo = BitConverter.ToInt32(value, index_1);
            index_1 += sizeof(int);
            RAngle = BitConverter.ToDouble(value, index_1);
            index_1 += sizeof(double);
            FilmLength = BitConverter.ToDouble(value, index_1);
            index_1 += sizeof(double);




            // The thickness count must be present before it is read.
            cnt += sizeof(int);
            if (value.Length < index + cnt)
            {
                return false;
            }

            int thick_cnt = BitConverter.ToInt32(value, index_1);
            index_1 += sizeof(int);

            // The byte length check covers every thickness int before the array is allocated and
            // filled.
            cnt += sizeof(int) * thick_cnt;
            if (value.Length < index + cnt)
            {
                return false;
            }
            Thicks = new int[thick_cnt];
            for (int i = 0; i < thick_cnt; i++)
            {
                Thicks[i] = BitConverter.ToInt32(value, index_1);
                index_1 += sizeof(int);

            }

            // HTime, HNo and the heat count are checked together, since they are read in one
            // stretch.
            cnt += sizeof(Int64) + 2 * sizeof(int);
            if (value.Length < index + cnt)
            {
                return false;
            }
            try
            {
                HTime = new DateTime(BitConverter.ToInt64(value, index_1));
            }
            catch
            {
                HTime = DateTime.MinValue;
            }
            index_1 += sizeof(Int64);
            HNo = BitConverter.ToInt32(value, index_1);
            index_1 += sizeof(int);
            // thick_cnt is reused here to hold the heat count.
            thick_cnt = BitConverter.ToInt32(value, index_1);
            index_1 += sizeof(int);
            cnt += sizeof(int) * thick_cnt;
            if (value.Length < index + cnt)
            {
                return false;
            }
            Heats = new int[thick_cnt];
            for (int i = 0; i < Heats.Count() ; i++)
            {
                Heats[i] = BitConverter.ToInt32(value, index_1);
                index_1 += sizeof(int);
            }
            // The trailing Stability int is included in cnt, so a caller advancing index by cnt
            // lands on the next record. For 3 thicknesses and 2 heats, cnt ends at 96, matching
            // ToBytes.
            cnt += sizeof(int);
            if (value.Length < index + cnt)
            {
                return false;
            }
            Stability = (STABILITY)BitConverter.ToInt32(value, index_1);
            index_1 += sizeof(int);


            return true;
        }
        #endregion


		#endregion

    }
    /// <summary>
    /// Holds only a heat array and is used as the root type for XmlSerializer in Load and Save.
    /// </summary>
    public class HeatProfile
    {
        /// <summary>
        /// 加热
        /// </summary>
        public int[] Heats;

        /// <summary>
        /// 从path文件加载
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static HeatProfile Load(string path)
        {
            // Any failure, such as a missing file or malformed XML, is swallowed and gives null,
            // so callers must check the result.
            try
            {
                using (Stream myFileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer mySerializer = new XmlSerializer(typeof(HeatProfile));
                    HeatProfile result = (HeatProfile)mySerializer.Deserialize(myFileStream);
                    myFileStream.Dispose();
                    return result;
                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// 保存到path文件 
        /// </summary>
        /// <param name="path"></param>
        public void Save(string path)
        {
            // FileMode.Create overwrites an existing file. Unlike Load, exceptions here reach the
            // caller.
            using (Stream myFileStream = new FileStream(path, FileMode.Create))    //打开文件  
            {
                XmlSerializer mySerializer = new XmlSerializer(typeof(HeatProfile));
                mySerializer.Serialize(myFileStream, this);
                myFileStream.Dispose();

            }
        }
    }
    /// <summary>
    /// 数学统计
    /// </summary>
    public static class MyMath
    {


        /// <summary>
        /// 获得百分比 [(实际值-均值)/均值]*100
        /// </summary>
        public static int[] GetPercent(int[] data)
        {
            // Integer arithmetic truncates toward zero: with avg 1000, a value of 1100 gives 10,
            // but 1003 gives 0 because 3000/1000 is truncated. A zero average makes the integer
            // division throw DivideByZeroException.
            int avg = Misc.MyMath.Avg(data);
            int[] result = new int[data.Count()];
            for (int i = 0; i < data.Count(); i++)
            {
                if (data[i].ISVALIDATA())
                {
                    result[i] = (100 * (data[i] - avg)) / avg;
                }
                else
                {
                    result[i] = MyBase.NULL_VALUE;
                }

            }
            return result;
        }

        /// <summary>
        /// 获得两组数据以位置对应的差值
        /// </summary>
        public static int[] GetDiff(int[] data1, int[] data2)
        {
            // The output length follows data1, and data2 must be at least as long. A position is
            // invalid in the result if either input is invalid there.
            int[] diff = new int[data1.Count()];
            for (int i = 0; i < data1.Count(); i++)
            {
                if (data1[i].ISVALIDATA() && data2[i].ISVALIDATA())
                {
                    diff[i] = data1[i] - data2[i];
                }
                else
                {
                    diff[i] = MyBase.NULL_VALUE;
                }
            }
            return diff;
        }
        /// <summary>
        /// 获得两组数据以位置对应的中间值
        /// </summary>
        public static int[] GetMid(int[] data1, int[] data2)
        {
            int[] result = new int[data1.Count()];
            for (int i = 0; i < data1.Count(); i++)
            {
                if (data1[i].ISVALIDATA() && data2[i].ISVALIDATA())
                {
                    // Integer halving truncates toward zero, so 3 and 4 give 3.
                    result[i] = (data1[i] + data2[i]) / 2;

                }
                else
                {
                    result[i] = MyBase.NULL_VALUE;
                }
            }
            return result;
        }




        /// <summary>
        /// 偏移数组，使平均值 为 0
        /// </summary>
        public static int[] OffsetAvgBe0(int[] data)
        {
            // Subtracts the Misc.MyMath.Avg result from each valid value and keeps invalid
            // positions as NULL_VALUE.
            int avg = Misc.MyMath.Avg(data);
            int[] result = new int[data.Count()];
            for (int i = 0; i < data.Count(); i++)
            {
                if (data[i].ISVALIDATA())
                {
                    result[i] = data[i] - avg;
                }
                else
                {
                    result[i] = MyBase.NULL_VALUE;
                }
            }
            return result;
        }
        /// <summary>
        /// 数据放大
        /// </summary>
        public static int[] ZoomIn(int[] data, int z)
        {
            // Repeats each value z times, so [1,2] with z=2 becomes [1,1,2,2]. z=1 returns a copy
            // rather than the same array.
            if (z == 1)
            {
                return data.Clone() as int[];
            }
            int[] result = new int[data.Count()*z];
            for (int i = 0; i < data.Count(); i++)
            {
                for (int j = 0; j < z; j++)
                    result[i*z+j] = data[i];
            }
            return result;
        }
        public static int[] ZoomOut(int[] data, int z)
        {
            if (z == 1)
            {
                return data.Clone() as int[];
            }
            // Each output is the Misc.MyMath.Avg of one block of z inputs, given by its first and
            // last index. Inputs past the last whole block are dropped: with length 10 and z=3
            // there are 3 outputs covering indices 0 to 8, and index 9 is ignored.
            int[] result = new int[data.Count() / z];
            for (int i = 0; i < result.Count(); i++)
            {
                result[i] = Misc.MyMath.Avg(data, i * z, (i + 1) * z-1);
            }
            return result;
        }

        #region 滤波

        /// <summary>
        /// 一个滤波器 
        /// </summary>
        /// <param name="cell">滤波数据</param>
        public static int[] Filter(int[] data, int[] cell)
        {
            // A weighted moving average on a ring: the window for position i runs from i -
            // cell.Length/2 and wraps past either end once. Invalid samples drop out together with
            // their weights. Example with data [10,20,30], cell [1,2,1], i=0: indices 2,0,1 give
            // (30+20+20)/4 = 17 with integer division.
            if (cell == null || cell.Count() == 0)
            {
                return data.Clone() as int[];
            }
            int[] result = new int[data.Count()];
            for (int i = 0; i < data.Count(); i++)
            {
                int cell_sum = 0;
                int value_sum = 0;
                for (int j = 0; j < cell.Count(); j++)
                {
                    //获得cell的长度起始位置
                    int index = i - cell.Count() / 2 + j;
                    if (index < 0) index += data.Count();
                    else if (index >= data.Count()) index -= data.Count();
                    if (data[index].ISVALIDATA())
                    {
                        value_sum += data[index] * cell[j];
                        cell_sum += cell[j];
                    }
                }
                // If every sample in the window is invalid, the weight sum stays 0 and the output
                // is NULL_VALUE instead of a division by zero.
                if (cell_sum > 0)
                {
                    result[i] = value_sum / cell_sum;
                }
                else
                {
                    result[i] = MyBase.NULL_VALUE;
                }
            }
            return result;
        }

        /// <summary>
        /// 一个滤波器 
        /// </summary>
        /// <param name="cell_width">滤波器宽度</param>
        public static int[] Filter(int[] data, int cell_width)
        {
            // The same circular window with equal weights. With an odd width w it is centred on i;
            // with an even width it reaches one step further left, as width 4 covers i-2 to i+1.
            int[] result = new int[data.Count()];
            for (int i = 0; i < data.Count(); i++)
            {
                int value_sum = 0;
                int cell_sum = 0;
                for (int j = 0; j < cell_width; j++)
                {
                    //获得cell的长度起始位置
                    int index = i - cell_width / 2 + j;
                    if (index < 0) index += data.Count();
                    else if (index >= data.Count()) index -= data.Count();
                    if (data[index].ISVALIDATA())
                    {
                        value_sum += data[index];
                        cell_sum++;
                    }
                }
                if (cell_sum > 0)
                {
                    result[i] = value_sum / cell_sum;
                }
                else
                {
                    result[i] = MyBase.NULL_VALUE;
                }
            }
            return result;
        }
        #endregion
        #region 相关性对比
        /// <summary>
        /// 计算两个数据的最优匹配情况
        /// </summary>
        /// <param name="range_percent">搜索范围 占整个数据的百分比</param>
        /// <param name="max_r">r最大值</param>
        /// <param name="data2_move">data2需要移动多少 才能匹配 最优值 大于0说明向右移动</param>
        public static void CalBestMove(int[] data1, int[] data2, double range_percent, out  int data2_move, out  double max_r)
        {
            // Tries every circular shift of data2 from -move_value to +move_value and keeps the
            // one with the highest Misc.MyMath.Correl against data1. Ties keep the earliest, most
            // negative shift, because only a strictly larger r replaces the best.
            if (data1.Length != data2.Length)
            {
                throw new Exception("CalBestMove() 参数错误 (data1.Length = " + data1.Length.ToString() + ")!=(data2.Length =" + data2.Length.ToString() + ")");
            }
            if (range_percent > 1 || range_percent < 0)
            {
                throw new Exception("CalBestMove() 参数错误 range_percent = " + range_percent.ToString() + " 异常");
            }

            // With length 100 and range_percent 0.05, move_value is 5 and 11 shifts from -5 to 5
            // are tried. A range of 0 still tries -1, 0 and 1.
            int move_value = (int)Math.Ceiling(range_percent * data1.Length);// 匹配时 向左或右 的最大移动值
            if (move_value <= 0) move_value = 1;
            double max_r_value = 0;
            int temp_move_1 = -1;
            for (int i = -move_value; i <= move_value; i++)
            {
                int[] data2_temp = Move(data2, i);
                double r = Misc.MyMath.Correl(data1, data2_temp);
                // The first shift tried stores the initial result.
                if (i == -move_value)
                {//第一次初始值
                    max_r_value = r;
                    temp_move_1 = i;
                    continue;
                }
                if (r > max_r_value)
                {
                    max_r_value = r;
                    temp_move_1 = i;
                }
            }
            max_r = max_r_value;
            data2_move = temp_move_1;
        }
        /// <summary>
        /// 子集向右 移动
        /// </summary>
        public static int[] Move(int[] data, int move)
        {
            // result[i] takes data[i - move] on a ring, so a positive move shifts values right:
            // [1,2,3] with move 1 becomes [3,1,2]. Indices wrap only once, so |move| must not
            // exceed the length.
            if (move == 0)
                return data.Clone() as int[];
            int cnt = data.Count();
            int[] result = new int[cnt];
            for (int i = 0; i < cnt; i++)
            {
                int index = i - move;
                if (index >= cnt)
                    index = index - cnt;
                else if (index < 0)
                    index = index + cnt;
                result[i] = data[index];
            }
            return result;
        }
        /// <summary>
        /// 获得极差
        /// </summary>
        public static int CalMaxMin(int[] data)
        {
            // Returns 0 when the value from Misc.MyMath.Max is not valid; otherwise max minus min.
            int max = Misc.MyMath.Max(data);
            int min = Misc.MyMath.Min(data);

            if (max.ISVALIDATA())
            {
                return max - min;
            }
            else return 0;
        }
        #endregion
        #region 基本算法
        /// <summary>
        /// 数据 X 方向缩放  
        /// </summary>
        public static int[] ZoomX(int[] data, int mid, double z)
        {
            // Scales the ring of data along X around index mid. For each output i, its signed
            // distance to mid is taken the short way round, divided by z, and the source value at
            // that distance is interpolated linearly between its two neighbours. Example with
            // length 10, mid 0, z=2 and i=3: the distance 3 becomes 1.5, so the result blends
            // data[2] and data[1] at 0.5 each.
            if (Math.Abs(z - 1) < 0.001)
            {
                return data.Clone() as int[];
            }
            int[] result = new int[data.Count()];
            for (int i = 0; i < data.Count(); i++)
            {
                //mid - i 找出偏移中间位置 的偏移量
                double temp = i - mid;
                // A distance longer than half the ring is replaced by the equivalent distance the
                // other way round.
                if (Math.Abs(temp) > (data.Count() / 2))//需要跨越边界
                {
                    if (temp > 0)
                        temp -= data.Count();
                    else
                        temp += data.Count();
                }
                //数据 =原数据/z
                temp = (temp * 1) / z;
                // When z is below 1 the scaled distance can reach beyond half the ring. Such
                // outputs have no source and become NULL_VALUE.
                if (Math.Abs(temp) > (data.Count() / 2))
                {
                    result[i] = MyBase.NULL_VALUE;
                    continue;
                }
                int index1 = (int)Math.Ceiling(temp);
                int index2 = (int)Math.Floor(temp);

                // v1 weights the upper neighbour by how far temp is past the floor, and v2 weights
                // the lower neighbour by the rest, so the two weights add up to 1.
                double v1 = temp - index2;
                double v2 = index1 - temp;
                index1 += mid;
                if (index1 >= data.Count())
                    index1 -= data.Count();
                else if (index1 < 0)
                    index1 += data.Count();

                index2 += mid;
                if (index2 >= data.Count())
                    index2 -= data.Count();
                else if (index2 < 0)
                    index2 += data.Count();

                // A whole-number distance lands exactly on one sample, which is copied as is, even
                // if invalid.
                if (index1 == index2)
                {
                    result[i] = data[index1];
                }
                else
                {
                    // If only one neighbour is valid it is used alone. If neither is valid, the
                    // invalid lower neighbour is copied.
                    if (data[index1].ISVALIDATA() && data[index2].ISVALIDATA())
                        result[i] = (int)((data[index1] * v1) + (data[index2] * v2));
                    else if (data[index1].ISVALIDATA())
                        result[i] = data[index1];
                    else
                        result[i] = data[index2];
                }

            }
            return result;
        }

        /// <summary>
        /// 数据Y方向 切段 将>=峰 <0 谷的点归一化 算法 求出 最大比重   一般用来调试真实的薄厚
        /// </summary>
        public static double BreakUp(int[] data)
        {
            // Splits the data into runs of consecutive points above the average (true) and below
            // it (false). A point equal to the average ends a run and belongs to none. A first and
            // last run of the same type that touch index 0 and the last index are joined as one
            // run wrapping around the ring. Returns the widest run's Width divided by the data
            // length.
            int avg = Misc.MyMath.Avg(data);
            Dictionary<Range, bool> cell = new Dictionary<Range, bool>();
            //构造出 所有的段 标明段的范围  标明是 峰段 or 谷段
            Range ran = new Range();
            bool update_type = false;
            for (int i = 0; i < data.Count(); i++)
            {
                int index = i;

                if (ran.IsValid)
                {//有效段 需要测试当前点的位置


                    if (data[index] == avg)
                    {//点 为 均值
                        // A point on the average line closes the open run and leaves no run open.
                        cell.Add(ran, update_type);//加入cell
                        ran = new Range(); //初始化
                    }
                    else if (data[index] > avg)
                    {//检查是否在 峰段
                        if (update_type)//峰形 状态
                            ran.End = index;
                        else
                        {
                            // A sign change closes the open run and starts a new single-point run
                            // of the other type at this index.
                            cell.Add(ran, update_type);
                            ran = new Range() { Begin = index, End = index };
                            update_type = true;
                        }
                    }
                    else
                    {
                        if (!update_type)//谷形 状态
                            ran.End = index;
                        else
                        {
                            cell.Add(ran, update_type);
                            ran = new Range() { Begin = index, End = index };
                            update_type = false;
                        }
                    }


                }
                else
                {//无效状态  
                    // While no run is open, average points are skipped; any other point opens a
                    // single-point run whose type is set by its side of the average.
                    if (data[index] == avg)//点为均值
                    {
                        continue;//无效段 且为 均值线上的点 可以这样忽略此点
                    }
                    else if (data[index] > avg)
                    {//峰段
                        ran = new Range() { Begin = index, End = index };
                        update_type = true;
                    }
                    else
                    {//谷段
                        ran = new Range() { Begin = index, End = index };
                        update_type = false;
                    }

                }
            }
            // The run still open at the end is stored here, since no later point closes it.
            if (ran.IsValid)
                cell.Add(ran, update_type);//最后一段
            // Empty data, or data with every point equal to the average, has no runs, so the
            // result is 0.
            if (cell.Count() == 0)
                return 0;
            //需要测试 第一段 与 最后一段是否合并
            Range first = cell.Keys.First();
            bool first_vle = cell[first];
            Range last = cell.Keys.Last();
            bool last_vle = cell[last];
            // The join needs the same type at both ends and runs that actually touch both ends of
            // the array.
            if (first_vle == last_vle)
            {
                if (first.Begin == 0 && last.End == data.Count() - 1)
                {
                    first.End += last.Width;
                    cell.Remove(last);
                }
            }
            //得到最大比例
            double max = cell.Keys.Max(r => r.Width);

            // max is a double, so this is a fraction of the length, not an integer division.
            return max / data.Count();
        }
        /// <summary>
        /// 对单圈数据进行分段
        /// </summary>
        public static Range[] Break(int[] data)
        {
            // Uses the same run splitting as BreakUp, but returns the runs. It gives null when
            // there are none.
            int avg = Misc.MyMath.Avg(data);
            Dictionary<Range, bool> cell = new Dictionary<Range, bool>();
            //构造出 所有的段 标明段的范围  标明是 峰段 or 谷段
            Range ran = new Range();
            bool update_type =false ;
            for (int i = 0; i < data.Count(); i++)
            {
                int index = i;

                if (ran.IsValid)
                {//有效段 需要测试当前点的位置


                    if (data[index] == avg)
                    {//点 为 均值
                        cell.Add(ran, update_type);//加入cell
                        ran = new Range(); //初始化
                    }
                    else if (data[index] > avg)
                    {//检查是否在 峰段
                        if (update_type)//峰形 状态
                            ran.End = index;
                        else
                        {
                            cell.Add(ran, update_type);
                            ran = new Range() { Begin = index, End = index };
                            update_type = true;
                        }
                    }
                    else
                    {
                        if (!update_type)//谷形 状态
                            ran.End = index;
                        else
                        {
                            cell.Add(ran, update_type);
                            ran = new Range() { Begin = index, End = index };
                            update_type = false;
                        }
                    }


                }
                else
                {//无效状态  
                    if (data[index] == avg)//点为均值
                    {
                        continue;//无效段 且为 均值线上的点 可以这样忽略此点
                    }
                    else if (data[index] > avg)
                    {//峰段
                        ran = new Range() { Begin = index, End = index };
                        update_type = true;
                    }
                    else
                    {//谷段
                        ran = new Range() { Begin = index, End = index };
                        update_type = false;
                    }

                }
            }
            if (ran.IsValid)
                cell.Add(ran, update_type);//最后一段
            if(cell.Count()==0)
            {
                return null;
            }
            else
            {
                // The wrap-around join is tried only when there are at least two runs, so a single
                // run covering the whole array is left as it is.
                if (cell.Count() > 1)
                {
                    //需要测试 第一段 与 最后一段是否合并
                    Range first = cell.Keys.First();
                    bool first_vle = cell[first];
                    Range last = cell.Keys.Last();
                    bool last_vle = cell[last];
                    if (first_vle == last_vle)
                    {
                        if (first.Begin == 0 && last.End == data.Count() - 1)
                        {
                            // Joined runs are moved backwards: Begin becomes 0 minus the last
                            // run's Width, so it turns negative and marks a run starting before
                            // index 0 on the ring.
                            first.Begin = first.Begin - last.Width;
                            cell.Remove(last);
                        }
                    }
                }
                
                // The run ranges are returned in the order the dictionary enumerates its keys.
                return cell.Keys.ToArray();
            }
            
        }
        #endregion
    }


}
