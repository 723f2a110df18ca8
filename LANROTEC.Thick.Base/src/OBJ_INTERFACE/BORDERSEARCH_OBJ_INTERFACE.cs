/*
 * Describes how the border-detection object exchanges its settings, detection result and raw data
 * as bytes: an object ID, get/set/push codes, module-prefixed aliases of them, and three packet
 * classes. Pack_Params and Pack_Result have fixed layouts that mix 1-byte booleans, 8-byte Range
 * values and Int32 fields. Pack_Data carries a count-prefixed Int32 array. Each TryParse reads
 * fields in the order its ToBytes writes them and checks the buffer length before reading.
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
    /// 边检出对象接口类
    /// </summary>
    public class BORDERSEARCH_OBJ_INTERFACE
    {
        /// <summary>
        /// OBJ的ID
        /// </summary>
        public const uint ID = 0x30010001;

        /// <summary>
        /// 获取参数
        /// </summary>
        public const UInt16 GET_PARAMS = 0;

        /// <summary>
        /// 获取边界检测结果
        /// </summary>
        public const UInt16 GET_RESULT = 1;
        /// <summary>
        /// 获取检测数据
        /// </summary>
        public const UInt16 GET_DATAS = 2;

        /// <summary>
        /// 设置参数
        /// </summary>
        public const UInt16 SET_PARAMS = 0;



        /// <summary>
        /// 推送参数
        /// </summary>
        public const UInt16 PUSH_PARAMS = 0;
        /// <summary>
        /// 推送边界检测结果
        /// </summary>
        public const UInt16 PUSH_RESULT = 1;
        /// <summary>
        /// 推送检测数据
        /// </summary>
        public const UInt16 PUSH_DATAS = 2;
        /// <summary>
        /// These aliases carry the same values as ID and the GET codes, under module-prefixed
        /// names.
        /// </summary>
        public const uint BASE_MODULE_BORDERSEARCH = ID;
        public const UInt16 BORDERSEARCH_ADID_PARAMS = GET_PARAMS, BORDERSEARCH_ADID_RESULT = GET_RESULT, BORDERSEARCH_ADID_DATAS = GET_DATAS;


        /// <summary>
        /// Packed into 35 bytes with no padding: enable at offset 0, valid at 1 to 8, and
        /// tempADBySet at 9. The six Int32 values tempad, temprange, n, sensorwidth, n2 and n3 sit
        /// at 10, 14, 18, 22, 26 and 30, and isBreakDetect is at 34.
        /// </summary>
        public class Pack_Params : FObjBase.IPack
        {
            /// <summary>
            /// 启用
            /// </summary>
            public bool enable;
            /// <summary>
            /// 有效范围（为0时则为整幅）
            /// </summary>
            public Misc.Range valid;

            /// <summary>
            /// checkAD由变量设定
            /// </summary>
            public bool tempADBySet;
            /// <summary>
            /// checkAD：检测AD值
            /// </summary>
            public int tempad;
            /// <summary>
            /// checkTempadRange：检测AD值波动幅度
            /// </summary>
            public int temprange; 
            /// <summary>
            /// checkDataNum：异常双边宽数量
            /// </summary>
            public int n;        
            /// <summary>
            /// checkBreak1：探头宽度
            /// </summary>
            public int sensorwidth; 
            /// <summary>
            /// checkBreak2：最小探测连续数量
            /// </summary>
            public int n2;
            /// <summary>
            /// checkBreak3：断点判断安全余量
            /// </summary>
            public int n3;
            /// <summary>
            /// 是否启用断点判断 
            /// </summary>
            public bool isBreakDetect;

            public byte[] ToBytes()
            {
                List<byte> ret = new List<byte>();

                // BitConverter writes a bool as a single byte, which is why the Int32 fields in
                // this layout start at offsets that are not multiples of four.
                ret.AddRange(BitConverter.GetBytes(enable));
                ret.AddRange(valid.ToBytes());
                ret.AddRange(BitConverter.GetBytes(tempADBySet));
                ret.AddRange(BitConverter.GetBytes(tempad));
                ret.AddRange(BitConverter.GetBytes(temprange));
                ret.AddRange(BitConverter.GetBytes(n));
                ret.AddRange(BitConverter.GetBytes(sensorwidth));
                ret.AddRange(BitConverter.GetBytes(n2));
                ret.AddRange(BitConverter.GetBytes(n3));
                ret.AddRange(BitConverter.GetBytes(isBreakDetect));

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
                if (value.Length < 35)
                    return false;

                // The 35-byte minimum equals the whole layout, so all the fixed-offset reads below
                // fit within the checked length.
                int index = 0;

                this.enable = BitConverter.ToBoolean(value, index);
                index += 1;

                // valid is replaced with a new Range on each parse rather than refilled in place.
                this.valid = new Misc.Range();
                this.valid.TryParse(value, index);
                index += 8;

                this.tempADBySet = BitConverter.ToBoolean(value, index);
                index += 1;

                this.tempad = BitConverter.ToInt32(value, index);
                index += 4;

                this.temprange = BitConverter.ToInt32(value, index);
                index += 4;

                this.n = BitConverter.ToInt32(value, index);
                index += 4;

                this.sensorwidth = BitConverter.ToInt32(value, index);
                index += 4;

                this.n2 = BitConverter.ToInt32(value, index);
                index += 4;

                this.n3 = BitConverter.ToInt32(value, index);
                index += 4;

                this.isBreakDetect = BitConverter.ToBoolean(value, index);
                index += 1;

                return true;
            }
        }

        /// <summary>
        /// 24-byte layout: the forward and backward border Ranges of 8 bytes each, then width at
        /// offset 16 and mid at offset 20.
        /// </summary>
        public class Pack_Result : FObjBase.IPack
        {
            /// <summary>
            /// 正向探头的边范围
            /// </summary>
            public Misc.Range borderForw;
            /// <summary>
            /// 背向探头的边范围
            /// </summary>
            public Misc.Range borderBackw;
            /// <summary>
            /// 宽度
            /// </summary>
            public int width;
            /// <summary>
            /// 中心
            /// </summary>
            public int mid;

            public byte[] ToBytes()
            {
                List<byte> ret = new List<byte>();

                ret.AddRange(borderForw.ToBytes());
                ret.AddRange(borderBackw.ToBytes());
                ret.AddRange(BitConverter.GetBytes(width));
                ret.AddRange(BitConverter.GetBytes(mid));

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
                if (value.Length < 24)
                    return false;

                int index = 0;

                borderForw = new Misc.Range();
                // Offset 0 is the start of the buffer, the same position index holds at this
                // point.
                borderForw.TryParse(value, 0);
                index += 8;

                borderBackw = new Misc.Range();
                borderBackw.TryParse(value, index);
                index += 8;

                width = BitConverter.ToInt32(value, index);
                index += 4;

                mid = BitConverter.ToInt32(value, index);
                index += 4;

                return true;
            }
        }

        /// <summary>
        /// The layout is an Int32 count followed by that many Int32 values. Three values give 4 + 3
        /// × 4 = 16 bytes.
        /// </summary>
        public class Pack_Data : FObjBase.IPack
        {
            public int[] data;

            public byte[] ToBytes()
            {
                List<byte> ret = new List<byte>();

                // A null array is sent as a count of 0, which TryParse turns back into null. An
                // empty array is sent the same way, so it also comes back as null.
                if (data == null)
                {
                    ret.AddRange(BitConverter.GetBytes(0));
                }
                else
                {
                    ret.AddRange(BitConverter.GetBytes(data.Length));
                    for (int i = 0; i < data.Length; i++)
                    {
                        ret.AddRange(BitConverter.GetBytes(data[i]));
                    }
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
                int len = 4;
                int start = 0;
                if (value.Length < start + len)
                    return false;

                int index = start;

                int num = BitConverter.ToInt32(value, index);
                index += 4;
                // Rejects counts whose values would not fit in the bytes after the count. With a
                // 12-byte buffer, (12 - 4) / 4 = 2, so num = 3 fails.
                if (num > (value.Length - index) / 4)
                    return false;
                len += num * 4;

                if (value.Length < start + len)
                    return false;

                // Zero or negative counts leave data null rather than an empty array. This
                // includes the 0 that ToBytes writes for null. A negative count gets here because
                // it only shrinks len, so it passes both length checks.
                if (num <= 0)
                    data = null;
                else
                {
                    data = new int[num];
                    for (int i = 0; i < num; i++)
                    {
                        data[i] = BitConverter.ToInt32(value, index);
                        index += 4;
                    }
                }
                return true;
            }
        }
    }
}
