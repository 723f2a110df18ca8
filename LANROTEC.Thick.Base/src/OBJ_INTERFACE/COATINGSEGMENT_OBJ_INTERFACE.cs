/*
 * Defines how the coating-coverage distribution object exchanges its settings and recent history
 * as bytes: an object ID, get/set/push codes, a call code, module-prefixed aliases, and two packet
 * classes. Pack_Params has a fixed 30-byte layout. Pack_Recent is a count followed by
 * variable-length LanrotecData_CoatingSegmentHistory records. Each record's own TryParse reports
 * how many bytes it consumed, so the cursor can move on to the next record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Misc;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.OBJ_INTERFACE
{
    /// <summary>
    /// 覆盖率分布模块对象接口类
    /// </summary>
    public class COATINGSEGMENT_OBJ_INTERFACE
    {
        /// <summary>
        /// OBJ的ID
        /// </summary>
        public const uint ID = 0x300C0001;

        /// <summary>
        /// 获取参数
        /// </summary>
        public const UInt16 GET_PARAMS = 0;

        /// <summary>
        /// 获取当前覆盖率分布截面数据
        /// </summary>
        public const UInt16 GET_PROFILE = 1;

        /// <summary>
        /// 获取上一次出现预报警时的覆盖率分布截面数据
        /// </summary>
        public const UInt16 GET_LAST = 2;

        /// <summary>
        /// 设置参数
        /// </summary>
        public const UInt16 SET_PARAMS = 0;

        /// <summary>
        /// 设置当前覆盖率分布截面数据
        /// </summary>
        public const UInt16 SET_PROFILE = 1;


        /// <summary>
        /// 推送参数
        /// </summary>
        public const UInt16 PUSH_PARAMS = 0;

        /// <summary>
        /// 推送当前覆盖率分布截面数据
        /// </summary>
        public const UInt16 PUSH_PROFILE = 1;

        /// <summary>
        /// 推送上一次出现预报警时的覆盖率分布截面数据
        /// </summary>
        public const UInt16 PUSH_LAST = 2;


        /// <summary>
        /// A call code kept apart from the get/set/push codes. COATINGSEGMENT_FUNC_RECENT below is
        /// an alias with the same value, 1.
        /// </summary>
        public const UInt16 CALL_GETRECENT = 1;
        public const uint BASE_MODULE_COATINGSEGMENT = ID;
        /// <summary>
        /// These aliases carry the same values as the GET codes under module-prefixed names.
        /// </summary>
        public const UInt16 COATINGSEGMENT_ADID_PARAMS = GET_PARAMS, COATINGSEGMENT_ADID_PROFILE = GET_PROFILE, COATINGSEGMENT_ADID_LAST = GET_LAST;
        public const UInt16 COATINGSEGMENT_FUNC_RECENT = CALL_GETRECENT;

        /// <summary>
        /// 30 bytes in field order: enable at 0 and enSave at 1 as one-byte booleans; saveCnt,
        /// recentCnt and inIdxOfVSide as Int32 at 2, 6 and 10; then the two tolerances as 8-byte
        /// doubles at 14 and 22.
        /// </summary>
        public class Pack_Params : FObjBase.IPack
        {
            /// <summary>
            /// 启用
            /// </summary>
            public bool enable;
            /// <summary>
            /// 保存
            /// </summary>
            public bool enSave;
            /// <summary>
            /// 保存长度
            /// </summary>
            public int saveCnt;
            /// <summary>
            /// 计算长度
            /// </summary>
            public int recentCnt;
            /// <summary>
            /// 纵切参考坐标系在V值坐标系的序号
            /// </summary>
            public int inIdxOfVSide;
            /// <summary>
            /// 总误差（单位mg/m2）
            /// </summary>
            public double warningtol_total;
            /// <summary>
            /// 浓度分布误差（距离平均的误差）
            /// </summary>
            public double warningtol_distance;

            public byte[] ToBytes()
            {
                List<byte> ret = new List<byte>();

                ret.AddRange(BitConverter.GetBytes(enable));
                ret.AddRange(BitConverter.GetBytes(enSave));
                ret.AddRange(BitConverter.GetBytes(saveCnt));
                ret.AddRange(BitConverter.GetBytes(recentCnt));
                ret.AddRange(BitConverter.GetBytes(inIdxOfVSide));
                ret.AddRange(BitConverter.GetBytes(warningtol_total));
                ret.AddRange(BitConverter.GetBytes(warningtol_distance));

                return ret.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // The minimum equals the full layout, so a buffer that passes this check can be
                // read field by field without further checks.
                int len = 30;
                // 最小长度
                if (value.Length < len)
                    return false;

                int index = 0;

                this.enable = BitConverter.ToBoolean(value, index);
                index += 1;

                this.enSave = BitConverter.ToBoolean(value, index);
                index += 1;

                this.saveCnt = BitConverter.ToInt32(value, index);
                index += 4;

                this.recentCnt = BitConverter.ToInt32(value, index);
                index += 4;

                this.inIdxOfVSide = BitConverter.ToInt32(value, index);
                index += 4;

                this.warningtol_total = BitConverter.ToDouble(value, index);
                index += 8;

                this.warningtol_distance = BitConverter.ToDouble(value, index);
                index += 8;

                return true;
            }
        }

        /// <summary>
        /// The layout is an Int32 record count, then each history record as produced by its own
        /// ToBytes, placed back to back.
        /// </summary>
        public class Pack_Recent : FObjBase.IPack
        {
            public LanrotecData_CoatingSegmentHistory[] data;

            public byte[] ToBytes()
            {
                List<byte> ret = new List<byte>();

                // data must be non-null. The count goes first so that TryParse knows how many
                // records to read.
                ret.AddRange(BitConverter.GetBytes(data.Count()));
                for(int i = 0;i < data.Count();i++)
                {
                    ret.AddRange(data[i].ToBytes());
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
                // 最小长度
                if (value.Length < len)
                    return false;

                int index = 0;

                int icnt = BitConverter.ToInt32(value, index);
                index += 4;

                // Rejects a negative count and any count larger than the bytes left after the
                // count. This is a coarse bound; exact sizes are checked by each record's
                // TryParse.
                if (icnt < 0 || icnt > value.Length - index)
                    return false;

                data = new LanrotecData_CoatingSegmentHistory[icnt];
                for (int i = 0; i < icnt; ++i )
                {
                    data[i] = new LanrotecData_CoatingSegmentHistory();

                    int len1 = 0;
                    // len1 receives the number of bytes the record consumed and moves index to the
                    // next record. On failure the method returns false, leaving data only partly
                    // filled.
                    if (!data[i].TryParse(value, index, out len1))
                        return false;
                    index += len1;
                    len += len1;
                }

                return true;
            }
        }
    }
}
