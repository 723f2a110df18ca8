/*
 * Defines the identifiers and byte layouts that the hole-map object uses to exchange data: an
 * object ID, numeric codes for get, set and push requests, and three packet classes. Each packet
 * class turns its fields into a byte array with ToBytes and refills them from one with TryParse.
 * TryParse reads the fields in exactly the order ToBytes writes them, using BitConverter's
 * platform byte order, so both ends must use the same layout. Each TryParse returns false when the
 * buffer is too short for its fixed fields.
 */
using LANROTEC.Thick.Base.Common;
using Misc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LANROTEC.Thick.Base.OBJ_INTERFACE
{
    /// <summary>
    /// 孔洞模块对象接口类
    /// </summary>
    public class BOLTMAP_OBJ_INTERFACE
    {
        /// <summary>
        /// OBJ的ID
        /// </summary>
        public const uint ID = 0x30060001;

        /// <summary>
        /// 获取参数
        /// </summary>
        public const UInt16 GET_PARAMS = 0;

        /// <summary>
        /// 获取边部参数
        /// </summary>
        public const UInt16 GET_BORDERPARAMS = 1;

        /// <summary>
        /// 获取孔洞信息
        /// </summary>
        public const UInt16 GET_BOLTSINFO = 2;

        /// <summary>
        /// 设置参数
        /// </summary>
        public const UInt16 SET_PARAMS = 0;

        /// <summary>
        /// 设置边部参数
        /// </summary>
        public const UInt16 SET_BORDERPARAMS = 1;

        /// <summary>
        /// 推送参数
        /// </summary>
        public const UInt16 PUSH_PARAMS = 0;
        /// <summary>
        /// 推送边部参数
        /// </summary>
        public const UInt16 PUSH_BORDERPARAMS = 1;
        /// <summary>
        /// 推送孔洞信息
        /// </summary>
        public const UInt16 PUSH_BOLTSINFO = 2;
        /// <summary>
        /// These aliases give ID and the GET codes module-prefixed names. Each alias carries the
        /// same number as the constant it names, so either spelling identifies the same object or
        /// data item.
        /// </summary>
        public const uint BASE_MODULE_BOLTMAP = ID;
        public const UInt16 BOLTMAP_ADID_PARAMS = GET_PARAMS, BOLTMAP_ADID_BORDERPARAMS = GET_BORDERPARAMS, BOLTMAP_ADID_BOLTSINFO = GET_BOLTSINFO;


        /// <summary>
        /// The layout is the first hole number, a count, then one 8-byte Range per hole. With two
        /// holes, ToBytes yields 4 + 4 + 2 × 8 = 24 bytes.
        /// </summary>
        public class Pack_Params : FObjBase.IPack
        {
            public int boltNo1st;                       // 第一个孔洞序号

            public Misc.Range[] bolts;                  // 测量胶片上的孔洞位置

            public byte[] ToBytes()
            {
                List<byte> ret = new List<byte>();

                ret.AddRange(BitConverter.GetBytes(boltNo1st));
                // bolts must be non-null here. Its length is written before the entries so that
                // TryParse knows how many Range records follow.
                int num = bolts.Count();
                ret.AddRange(BitConverter.GetBytes(num));
                for (int i = 0; i < num; i++)
                {
                    ret.AddRange(bolts[i].ToBytes());
                }

                return ret.ToArray();
            }

            /// <summary>
            /// 转换提取数据
            /// </summary>
            /// <param name="value"></param>
            /// <returns></returns>
            public bool TryParse(byte[] value)
            {
                // 最小长度
                if (value.Length < 8)
                    return false;

                int index = 0;
                // 第一个孔洞序号
                boltNo1st = BitConverter.ToInt32(value, index);
                index += 4;

                // 测量胶片上的孔洞位置
                int num = BitConverter.ToInt32(value, index);
                index += 4;
                // Rejects a negative count and any count whose Range records would run past the
                // buffer. With a 20-byte buffer and num = 2, (20 - 8) / 8 = 1 < 2, so parsing
                // fails before bolts is touched.
                if (num < 0 || (value.Length - index) / 8 < num)
                    return false;

                // bolts is replaced only after the count check passes, so a rejected buffer leaves
                // the previous array in place. boltNo1st has already been overwritten by that
                // point.
                bolts = new Misc.Range[num];
                for (int i = 0; i < num; i++)
                {
                    bolts[i] = new Misc.Range();
                    bolts[i].TryParse(value, index);
                    // The cursor advances by the fixed 8-byte size of a Range in this layout.
                    index += 8;
                }

                return true;
            }
        }
        /// <summary>
        /// Fixed 16-byte layout of four Int32 values in field order: border type, the two border
        /// hole numbers, then smooth.
        /// </summary>
        public class Pack_BorderParams : FObjBase.IPack
        {
            public BORDER_TYPE bordertype;

            public int borderboltno_b;

            public int borderboltno_e;

            
            public int smooth;

            public byte[] ToBytes()
            {
                List<byte> ret = new List<byte>();

                // The enum is written as its Int32 value. TryParse casts the number back and keeps
                // it even if no BORDER_TYPE member has that value.
                ret.AddRange(BitConverter.GetBytes((int)bordertype));
                ret.AddRange(BitConverter.GetBytes(borderboltno_b));
                ret.AddRange(BitConverter.GetBytes(borderboltno_e));
                ret.AddRange(BitConverter.GetBytes(smooth));


                return ret.ToArray();
            }

            /// <summary>
            /// 转换提取数据
            /// </summary>
            /// <param name="value"></param>
            /// <returns></returns>
            public bool TryParse(byte[] value)
            {
                // 最小长度
                if (value.Length < 16)
                    return false;

                int index = 0;

                bordertype = (BORDER_TYPE)BitConverter.ToInt32(value, index);
                index += 4;
                borderboltno_b = BitConverter.ToInt32(value, index);
                index += 4;
                borderboltno_e = BitConverter.ToInt32(value, index);
                index += 4;
                smooth = BitConverter.ToInt32(value, index);
                index += 4;


                return true;
            }
        }
        /// <summary>
        /// Fixed 20-byte layout of five Int32 values in field order: last hole number, interval,
        /// width, begin position and end position.
        /// </summary>
        public class Pack_BoltsInfo : FObjBase.IPack
        {
            public int LastBoltNo;      //最后一个孔洞序号
            public int BoltInterval;    // 孔洞之间间距（与下个孔洞）
            public int BoltWidth;       // 孔洞宽度
            public int PosBegin;        // 均匀间距的头部位置
            public int PosEnd;          // 均匀间距的尾部位置

            public byte[] ToBytes()
            {
                List<byte> ret = new List<byte>();

                ret.AddRange(BitConverter.GetBytes(LastBoltNo));
                ret.AddRange(BitConverter.GetBytes(BoltInterval));
                ret.AddRange(BitConverter.GetBytes(BoltWidth));
                ret.AddRange(BitConverter.GetBytes(PosBegin));
                ret.AddRange(BitConverter.GetBytes(PosEnd));

                return ret.ToArray();
            }

            /// <summary>
            /// 转换提取数据
            /// </summary>
            /// <param name="value"></param>
            /// <returns></returns>
            public bool TryParse(byte[] value)
            {
                // 最小长度
                if (value.Length < 20)
                    return false;

                int index = 0;

                LastBoltNo = BitConverter.ToInt32(value, index);
                index += 4;
                BoltInterval = BitConverter.ToInt32(value, index);
                index += 4;
                BoltWidth = BitConverter.ToInt32(value, index);
                index += 4;
                PosBegin = BitConverter.ToInt32(value, index);
                index += 4;
                PosEnd = BitConverter.ToInt32(value, index);
                index += 4;

                return true;
            }
        }
    }
}
