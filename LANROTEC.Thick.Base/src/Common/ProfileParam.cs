/*
 * Carries one profile's settings: a name, scaled target, alarm and shift values, a compensation
 * factor, and two pairs of start and end numbers. It converts them to and from a byte block that
 * starts with a length-prefixed name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Misc;

namespace LANROTEC.Thick.Base.Common
{
    /// <summary>
    /// 控制器参数
    /// </summary>
    public class ProfileParam
    {
        public string pname;
        /// <summary>
        /// 目标值*100
        /// </summary>
        public int target;
        /// <summary>
        /// 报警值*100
        /// </summary>
        public int alarm;
        /// <summary>
        /// 斜率补偿
        /// </summary>
        public double comp;
        /// <summary>
        /// 平移补偿*100
        /// </summary>
        public int shift;
        /// <summary>
        /// 扫描头开始
        /// </summary>
        public int beginNo;
        /// <summary>
        /// 扫描头结束编号
        /// </summary>
        public int endNo;
        /// <summary>
        /// 数据段开始编号
        /// </summary>
        public int dataBeginNo;
        /// <summary>
        /// 数据段结束编号
        /// </summary>
        public int dataEndNo;

        #region bytes

        /// <summary>
        /// Layout: 4-byte name length, name bytes, target, alarm, 8-byte comp, shift, then beginNo,
        /// endNo, dataBeginNo and dataEndNo as 4 bytes each. TryParse must read them in this order.
        /// </summary>
        public byte[] ToBytes()
        {
            List<byte> value = new List<byte>();

            byte[] b = Converter.StringToBytes(this.pname);
            value.AddRange(BitConverter.GetBytes(b.Length));
            value.AddRange(b);

            value.AddRange(BitConverter.GetBytes(this.target));
            value.AddRange(BitConverter.GetBytes(this.alarm));
            value.AddRange(BitConverter.GetBytes(this.comp));
            value.AddRange(BitConverter.GetBytes(this.shift));

            value.AddRange(BitConverter.GetBytes(this.beginNo));
            value.AddRange(BitConverter.GetBytes(this.endNo));
            value.AddRange(BitConverter.GetBytes(this.dataBeginNo));
            value.AddRange(BitConverter.GetBytes(this.dataEndNo));

            return value.ToArray();
        }

        public bool TryParse(byte[] value)
        {
            // The fixed part is 40 bytes: 4 for the length prefix, 12 for target, alarm and shift,
            // 8 for comp and 16 for the four numbers.
            int length = 4 * 10;
            if (value.Length < length) return false;

            int index = 0;

            int len = BitConverter.ToInt32(value, index); index += 4;
            // The name length must fit beyond the 40 fixed bytes, so a 6-byte name needs at least
            // 46 bytes. Negative lengths are rejected.
            if (len < 0 || len > value.Length - length) return false;
            length += len;
            if (value.Length < length) return false;

            // Parsing always starts at offset 0, and any bytes past the last field are ignored.
            this.pname = Converter.BytesToString(value, index, len); index += len;
            this.target = BitConverter.ToInt32(value, index); index += 4;
            this.alarm = BitConverter.ToInt32(value, index); index += 4;
            this.comp = BitConverter.ToDouble(value, index); index += 8;
            this.shift = BitConverter.ToInt32(value, index); index += 4;

            this.beginNo = BitConverter.ToInt32(value, index); index += 4;
            this.endNo = BitConverter.ToInt32(value, index); index += 4;
            this.dataBeginNo = BitConverter.ToInt32(value, index); index += 4;
            this.dataEndNo = BitConverter.ToInt32(value, index); index += 4;

            return true;
        }

        #endregion
    }
}
