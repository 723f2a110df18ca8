/*
 * Defines the reject object's member numbers and three packs: fixed-size parameters, fixed-size
 * position info, and a variable-length Int32 array. Each ToBytes appends its fields with
 * BitConverter in host byte order, and the matching TryParse reads them back in the same order
 * after a length check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LANROTEC.Thick.Base.OBJ_INTERFACE
{
    public class REJECT_OBJ_INTERFACE
    {
        //ID号(序列化数据的标志)!!!注意添加id后需要在OBJ_INTERFACE_ID中添加对应，给个描述注释
        public const UInt32 ID = 805568513;

        //对应原OBJ中的ProtocalIds.
        public const UInt16 GET_PARAMS = 1;
        public const UInt16 GET_POSINFO = 2;
        public const UInt16 GET_FILTERDATAS = 3;
        public const UInt16 GET_REJECTDATAS = 4;
        public const UInt16 GET_SIGMADATAS = 5;

        public const UInt16 SET_PARAMS = 1;

        public const UInt16 PUSH_PARAMS = 1;
        public const UInt16 PUSH_POSINFO = 2;
        public const UInt16 PUSH_FILTERDATAS = 3;
        public const UInt16 PUSH_REJECTDATAS = 4;
        public const UInt16 PUSH_SIGMADATAS = 5;
        /// <summary>
        /// Member numbers start at 1 here, and GET and PUSH share each number; only PARAMS has a
        /// SET constant.
        /// </summary>
        public enum MEMBERID_ENUM : ushort { PARAMS = GET_PARAMS, POSINFO = GET_POSINFO, FILTERDATAS = GET_FILTERDATAS, REJECTDATAS = GET_REJECTDATAS, SIGMADATAS = GET_SIGMADATAS }

        /// <summary>
        /// 剔除参数
        /// </summary>
        public class Pack_Params : FObjBase.IPack
        {
            public bool enable;
            public double threshold_ratio;
            public bool ispercent;
            public double psigma;
            public Int32 sigma;
            public Int32 range1;
            public Int32 range2;
            /// <summary>
            /// Fixed 30-byte layout: enable (1), threshold_ratio (8), ispercent (1), psigma (8),
            /// sigma (4), range1 (4), range2 (4). The doubles start at offsets 1 and 10.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> datas = new List<byte>();
                datas.AddRange(BitConverter.GetBytes(this.enable));
                datas.AddRange(BitConverter.GetBytes(this.threshold_ratio));
                datas.AddRange(BitConverter.GetBytes(this.ispercent));
                datas.AddRange(BitConverter.GetBytes(this.psigma));
                datas.AddRange(BitConverter.GetBytes(this.sigma));
                datas.AddRange(BitConverter.GetBytes(this.range1));
                datas.AddRange(BitConverter.GetBytes(this.range2));
                return datas.ToArray();
            }
            public bool TryParse(byte[] value)
            {
                // A buffer of at least 30 bytes is read in full and any extra bytes are ignored; a
                // shorter one leaves every field unchanged.
                if (value.Length < 30) return false;
                int index = 0;
                this.enable = BitConverter.ToBoolean(value, index); index += 1;
                this.threshold_ratio = BitConverter.ToDouble(value, index); index += 8;
                this.ispercent = BitConverter.ToBoolean(value, index); index += 1;
                this.psigma = BitConverter.ToDouble(value, index); index += 8;
                this.sigma = BitConverter.ToInt32(value, index); index += 4;
                this.range1 = BitConverter.ToInt32(value, index); index += 4;
                this.range2 = BitConverter.ToInt32(value, index); index += 4;
                return true;
            }
        }



        /// <summary>
        /// 剔除
        /// </summary>
        public class Pack_PosInfo : FObjBase.IPack
        {
            public Int32 posofgrid;
            public Int32 poslen;
            public Int32 target;
            /// <summary>
            /// Fixed 12 bytes: posofgrid, poslen and target as Int32 values, in that order.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> datas = new List<byte>();
                datas.AddRange(BitConverter.GetBytes(this.posofgrid));
                datas.AddRange(BitConverter.GetBytes(this.poslen));
                datas.AddRange(BitConverter.GetBytes(this.target));
                return datas.ToArray();
            }
            public bool TryParse(byte[] value)
            {
                if (value.Length < 12) return false;
                int index = 0;
                this.posofgrid = BitConverter.ToInt32(value, index); index += 4;
                this.poslen = BitConverter.ToInt32(value, index); index += 4;
                this.target = BitConverter.ToInt32(value, index); index += 4;
                return true;
            }
        }

        public class Pack_Data : FObjBase.IPack
        {
            public int[] data;
            /// <summary>
            /// data must be non-null. Example: {7, -1} becomes a 4-byte count of 2 followed by two
            /// 4-byte values, 12 bytes in all.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> datas = new List<byte>();
                datas.AddRange(BitConverter.GetBytes(this.data.Length));
                for (int i = 0; i < this.data.Length; i++)
                {
                    datas.AddRange(BitConverter.GetBytes(this.data[i]));
                }
                return datas.ToArray();
            }
            public bool TryParse(byte[] value)
            {
                if (value.Length < 4) return false;
                int index = 0;
                Int32 cnt = BitConverter.ToInt32(value, index); index += 4;
                // Limiting the count to (Length - 4) / 4 keeps every element read inside the
                // buffer; a 12-byte buffer allows at most 2. A count of 0 gives an empty array,
                // not null.
                if (cnt < 0 || cnt > (value.Length - 4) / 4) return false;
                this.data = new int[cnt];
                for (int i = 0; i < cnt; i++)
                {
                    this.data[i] = BitConverter.ToInt32(value, index); index += 4;
                }
                return true;
            }
        }

    }
}
