/*
 * Represents one alarm event with a time, a type and code pair, a state and a description. It
 * converts the event to a five-column CSV line or to a length-prefixed byte block. The byte form
 * ends with a variable-length description, so TryParse reports how many bytes it consumed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LANROTEC.Thick.RemoteHistory;
using Misc;

namespace LANROTEC.Thick.Base.Common
{
    /// <summary>
    /// 错误记录结构体
    /// </summary>
    public class LanrotecData_WarningHistory : ILanrotecData
    {
        public DateTime Time { get; set; }
        public byte ErrType { get; set; }
        public byte ErrCode { get; set; }
        public ERR_STATE State { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Copies all five properties into a new instance, and both instances refer to the same
        /// description string.
        /// </summary>
        public LanrotecData_WarningHistory Clone()
        {
            return new LanrotecData_WarningHistory()
            {
                Time = this.Time,
                ErrType = this.ErrType,
                ErrCode = this.ErrCode,
                State = this.State,
                Description = this.Description,
            };
        }

        #region ILanrotecData

        public string GetHeader()
        {
            return "时间,分类,出错码,状态,描述";
        }

        #region TryParse

        public bool TryParse(string header, string str)
        {
            String[] datas = str.Split(',');

            // The header is not used, and exactly five fields are required, so a description
            // containing a comma makes the line fail to parse.
            if(datas.Length!=5)return false;
            
            DateTime dt;
            if (DateTime.TryParse(datas[0], out dt)) this.Time=dt;
            else return false;

            byte b;
            if (byte.TryParse(datas[1], out b)) this.ErrType=b;
            else return false;
            
            if(byte.TryParse(datas[2],out b))this.ErrCode=b;
            else return false;
            
            // Enum.TryParse accepts the member name that ToString writes, and also numeric text.
            if(Enum.TryParse(datas[3],out ERR_STATE e)) this.State=e;
            else return false;

            this.Description=datas[4];

            return true;
        }

        #endregion

        public override string ToString()
        {
            string str = this.Time.ToString();

            str += "," + this.ErrType.ToString();
            str += "," + this.ErrCode.ToString();
            str += "," + this.State.ToString();
            str += "," + this.Description.ToString();

            return str;
        }

        #endregion

        /// <summary>
        /// Layout: 8-byte ticks, ErrType, ErrCode, 4-byte State, 4-byte description length, then
        /// the description bytes. A null result from StringToBytes is written as length 0.
        /// </summary>
        public byte[] ToBytes()
        {
            List<byte> arr = new List<byte>();

            arr.AddRange(BitConverter.GetBytes(this.Time.Ticks));
            arr.Add(this.ErrType);
            arr.Add(this.ErrCode);
            arr.AddRange(BitConverter.GetBytes((int)this.State));

            byte[] str = Converter.StringToBytes(this.Description);
            int strlen = 0;
            if (str == null) strlen = 0;
            else strlen = str.Length;

            arr.AddRange(BitConverter.GetBytes(strlen));
            if (strlen > 0) arr.AddRange(str);

            return arr.ToArray();
        }

        public bool TryParse(byte[] value, int index, out int cnt)
        {
            // 18 bytes are fixed before the description.
            cnt = 18;
            if (value.Length - index < cnt) return false;

            int _i = index;

            this.Time = new DateTime(BitConverter.ToInt64(value, _i)); _i += 8;
            this.ErrType = value[_i]; _i++;
            this.ErrCode = value[_i]; _i++;
            this.State = (ERR_STATE)BitConverter.ToInt32(value, _i); _i += 4;
            int _cnt = BitConverter.ToInt32(value, _i); _i += 4;

            // Rejects a negative length or one longer than the bytes left after the header. cnt
            // then becomes 18 plus the length, for example 24 for a 6-byte description.
            if (_cnt < 0 || _cnt > value.Length - index - cnt) return false;

            cnt += _cnt;

            if ((value.Length - index < cnt)) return false;

            if (_cnt == 0) this.Description = "";
            else
            {
                this.Description = Converter.BytesToString(value, _i, _cnt);
            }
            _i += _cnt;

            return true;
        }
    }
}
