/*
 * Defines the event data that a buffer raises toward its windows, and a warning-history record
 * with two serialized forms. The text form is a four-field comma-separated line, written by
 * ToString and read by TryParse(header, str). The binary form is written by ToBytes and read by
 * TryParse(bytes, index, out cnt), which reports the bytes it consumed so that records can be read
 * back to back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LANROTEC.Thick.RemoteHistory;
using FObjBase;
using Misc;

namespace LANROTEC.OBJComponents.Common
{
    /// <summary>
    /// BufferWindow reads StartingIndex as the ID of the last item in Items.
    /// </summary>
    public class NotifyBufferChangedEventArgs<T>
        : EventArgs
    {
        public NotifyBufferChangedAction Action { get; set; }
        public IList<T> Items { get; set; }
        public Int32 StartingIndex { get; set; }
    }

    public class LanrotecData_WarningHistory : ILanrotecData , IPack2
    {
        /// <summary>告警时间
        /// </summary>
        public DateTime Time
        {
            get;
            set;
        }

        /// <summary>
        /// 告警故障码，为0表示没有告警
        /// </summary>
        public Byte ErrCode
        {
            get;
            set;
        }

        /// <summary>
        /// 告警状态,0已经解决,1未被解决
        /// </summary>
        public ERR_STATE State
        {
            get;
            set;
        }

        /// <summary>
        /// 描述
        /// </summary>
        public String Description
        {
            get;
            set;
        }

        public LanrotecData_WarningHistory Clone()
        {
            return new LanrotecData_WarningHistory()
            {
                Time = this.Time,
                ErrCode = this.ErrCode,
                State = this.State,
                Description = this.Description,
            };
        }

        public string GetHeader()
        {
            return "时间, 出错码,状态,描述";
        }
        /// <summary>
        /// Needs exactly four comma-separated fields, so a Description containing a comma does not
        /// parse. Fields are assigned as they parse, so a later failure leaves the earlier ones
        /// changed.
        /// </summary>
        public bool TryParse(string header, string str)
        {
            string[] strD = str.Split(',');
            if (strD.Length != 4)
                return false;
            //
            DateTime tm;
            if (DateTime.TryParse(strD[0], out tm)) this.Time = tm; else return false;
            //
            Byte errcode;
            if (Byte.TryParse(strD[1], out errcode)) this.ErrCode = errcode; else return false;
            //
            ERR_STATE state;
            if (Enum.TryParse(strD[2], out state)) this.State = state; else return false;
            //
            this.Description = strD[3];
            return true;
        }

        /// <summary>故障时间,出错码,状态,描述
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Time.ToString() follows the current culture, so TryParse reads it back only under a
            // culture that parses the same format.
            string str = this.Time.ToString();
            str += "," + this.ErrCode.ToString();
            str += "," + this.State.ToString();
            str += "," + this.Description.ToString();
            return str;
        }

        #region

        /// <summary>
        /// Layout: 8-byte Ticks, 1-byte ErrCode, 4-byte State, 4-byte string length, then the
        /// string bytes, with integers in BitConverter's machine byte order; a null result from the
        /// converter is written as length 0.
        /// </summary>
        public Byte[] ToBytes()
        {
            var dataList = new List<Byte>();
            dataList.AddRange(BitConverter.GetBytes(Time.Ticks) );
            dataList.Add(this.ErrCode);
            dataList.AddRange(BitConverter.GetBytes((Int32)this.State));
            //
            var strData = Converter.StringToBytes(this.Description);
            Int32 strlen = strData == null ? 0 : strData.Length;
            dataList.AddRange(BitConverter.GetBytes(strlen));
            if (strlen > 0)
                dataList.AddRange(strData);
            return dataList.ToArray();
        }

        /// <summary>
        /// cnt starts at the 17-byte fixed part and grows by the string length, so a 6-byte
        /// description gives 23; it is set even when false is returned. The fields are assigned
        /// before the second length check, so a truncated string still leaves Time, ErrCode and
        /// State updated.
        /// </summary>
        public bool TryParse(Byte[] value, Int32 index, out int cnt)
        {
            cnt = 17;

            if (value.Length - index < cnt)
                return false;
            var ptr = index;

            // Only Ticks were stored, so the restored value has Kind Unspecified.
            this.Time = new DateTime(BitConverter.ToInt64(value, ptr));
            ptr += 8;
            this.ErrCode = value[ptr];
            ptr += 1;
            this.State = (ERR_STATE)BitConverter.ToInt32(value, ptr);
            ptr += 4;

            var strlen = BitConverter.ToInt32(value, ptr);
            ptr += 4;
            cnt += strlen;
            if (value.Length - index < cnt)
                return false;

            if (strlen == 0)
                this.Description = "";
            else
            {
                this.Description = Converter.BytesToString(value, ptr, strlen);
            }
            ptr += strlen;

            return true;
        }

        /// <summary>
        /// Parses one record at the start of the array and discards the consumed count.
        /// </summary>
        public bool TryParse(Byte[] value)
        {
            int cnt;
            return this.TryParse(value, 0, out cnt);
        }
        #endregion
    }
}
