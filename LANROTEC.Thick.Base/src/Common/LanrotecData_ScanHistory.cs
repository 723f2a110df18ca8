/*
 * Stores one scan result: a time, three sample AD readings, the compensation, target and alarm
 * settings, a validity flag and one value per bolt. It converts to and from a CSV line whose
 * header carries the bolt numbers, so the header must be read first to know how many bolt columns
 * follow. Shift, Target, Alarm, Data and Avg are kept as integers in hundredths and written as
 * two-decimal numbers.
 */
using LANROTEC.Thick.RemoteHistory;
using System;
using System.Globalization;
using System.Linq;
using Misc;
namespace LANROTEC.Thick.Base.Common
{
    /// <summary>
    /// 每次扫描保存下来，供短期历史数据查询
    /// </summary>
    public class LanrotecData_ScanHistory : ILanrotecData
    {
        public DateTime Time { get; set; }

        /// <summary>
        /// 记录的AD
        /// </summary>
        public int[] SampleAD = new int[3];

        /// <summary>
        /// Written and read with two decimals but unscaled, unlike the integer fields.
        /// </summary>
        public double Comp;
        /// <summary>
        /// AD修正值
        /// </summary>
        public int Shift;
        /// <summary>
        /// 目标值
        /// </summary>
        public int Target;
        /// <summary>
        /// 报警值
        /// </summary>
        public int Alarm;
        /// <summary>
        /// 是否有有效控制器数据
        /// </summary>
        public bool Valid;

        /// <summary>
        /// 扫描提螺栓个数 = Data.Count
        /// </summary>
        public int BoltCnt;

        /// <summary>
        /// 定义了第一个螺栓的号
        /// </summary>
        public int BoltNo1st;

        /// <summary>
        /// 扫描数据
        /// </summary>
        public int[] Data;
        /// <summary>
        /// TryParse reads this field back from the last column, but ToString recomputes the average
        /// from Data instead of writing it.
        /// </summary>
        public int Avg;

        #region ILanrotecData
        public string GetHeader()
        {
            string desc = "时间,温修AD,样品1AD,样品2AD,斜率补偿,平移补偿,目标值,公差,有效";
            // Bolt columns are named by number, BoltNo1st + i. BoltNo1st 5 and BoltCnt 3 give
            // columns 5,6,7 after the nine fixed ones.
            for (int i = 0; i < this.BoltCnt; i++)
            {
                desc += "," + (this.BoltNo1st + i).ToString();
            }
            desc += ",平均值";
            return desc;
        }

        public override string ToString()
        {
            string str = this.Time.ToString();

            for (int i = 0; i < 3; i++) str += "," + this.SampleAD[i].ToString();

            str += "," + this.Comp.ToString("F2", CultureInfo.InvariantCulture);      //斜率补偿
            // Stored in hundredths: Shift 150 is written as 1.50.
            str += "," + (this.Shift / 100.0).ToString("F2", CultureInfo.InvariantCulture);      //平移补偿
            str += "," + (this.Target / 100.0).ToString("F2", CultureInfo.InvariantCulture);         //目标
            str += "," + (this.Alarm / 100.0).ToString("F2", CultureInfo.InvariantCulture);//公差
            str += "," + this.Valid.ToString();

            // count sums the valid values and total counts them. Invalid values leave an empty
            // cell and are left out of the average.
            int count = 0;
            int total = 0;
            //内容
            for (int i = 0; i < this.BoltCnt && i < this.Data.Count(); i++)
            {
                int d = this.Data[i];

                str += ",";
                if (Misc.MyBase.ISVALIDATA(d))
                {
                    str += ((double)d / 100.0).ToString("F2", CultureInfo.InvariantCulture);
                    count += d;
                    total += 1;
                }
            }

            str += ",";
            // Integer division truncates before scaling: values 1234 and 1237 sum to 2471,
            // dividing by 2 gives 1235, and that is written as 12.35. With no valid values the
            // last cell stays empty.
            if (total > 0) str += (count / total / 100.0).ToString("F2", CultureInfo.InvariantCulture);

            return str;
        }

        public bool TryParse(string header, string str)
        {
            String[] headers = header.Split(',');
            if (headers.Length < 9) return false;

            int i;
            // The tenth header column holds the first bolt number. Later bolt columns are taken as
            // consecutive and are not read.
            if (int.TryParse(headers[9], out i)) this.BoltNo1st = i;
            else return false;

            // Every column after the nine fixed ones, except the final average column, is a bolt,
            // so 13 header columns mean 3 bolts.
            this.BoltCnt = (headers.Length - 9 - 1);

            String[] datas = str.Split(',');
            // The data line must have exactly as many fields as the header.
            if (datas.Length - 9 - 1 != this.BoltCnt) return false;

            DateTime dt;
            if (DateTime.TryParse(datas[0], out dt)) this.Time = dt;
            else return false;

            // Comp is parsed as is, while Shift, Target and Alarm are scaled back to hundredths
            // with rounding, so 1.50 becomes 150.
            double d;
            //温修ad
            for (int j = 0; j < 3; j++)
            {
                if (int.TryParse(datas[1 + j], out i)) this.SampleAD[j] = i;
                else return false;
            }
            //斜率补偿
            if (double.TryParse(datas[4], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d)) this.Comp = d;
            else return false;
            //平移补偿
            if (double.TryParse(datas[5], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d)) this.Shift = (int)Math.Round(d * 100);
            else return false;
            //目标
            if (double.TryParse(datas[6], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d)) this.Target = (int)Math.Round(d * 100);
            else return false;
            //公差
            if (double.TryParse(datas[7], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d)) this.Alarm = (int)Math.Round(d * 100);
            else return false;

            bool b;
            if (bool.TryParse(datas[8], out b)) this.Valid = b;
            else return false;

            this.Data = new int[this.BoltCnt];
            string value;
            for (int j = 0; j < this.BoltCnt; j++)
            {
                value = datas[9 + j];
                // An empty cell, which ToString writes for values ISVALIDATA rejects, becomes
                // MyBase.NULL_VALUE.
                if (string.IsNullOrEmpty(value))
                {
                    this.Data[j] = MyBase.NULL_VALUE;
                }
                else
                {
                    // Converted back to hundredths by rounding to the nearest hundredth, as for Shift,
                    // Target and Alarm: "12.34" gives 1234.
                    if (double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d)) this.Data[j] = (int)Math.Round(d * 100);
                    else return false;
                }
            }
            //平均值
            value = datas[9 + this.BoltCnt];
            // The average is read from the field right after the last bolt. An empty field means
            // ToString found no valid bolt values.
            if (string.IsNullOrEmpty(value))
            {
                this.Avg = MyBase.NULL_VALUE;
            }
            else
            {
                if (double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d)) this.Avg = (int)Math.Round(d * 100);
                else return false;
            }

            return  true;
        }
        #endregion
    }
}
