/*
 * Defines how the calibration-curve object exchanges its curve list as bytes: an object ID, get,
 * set and push codes that are all 0, and one packet class. Pack_CurveList writes the correction
 * way and the curve type as Int32 values, then a count, then each CurveCell's Value, AD and
 * RevisedAD as three Int32 values. TryParse reads them back in the same order.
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
    /// 标定曲线对象接口类
    /// </summary>
    public class CURVE_OBJ_INTERFACE
    {
        /// <summary>
        /// OBJ的ID
        /// </summary>
        public const uint ID = 0x30020001;

        /// <summary>
        /// 获取曲线列表
        /// </summary>
        public const UInt16 GET_CURVELIST = 0;

        /// <summary>
        /// 设置曲线列表
        /// </summary>
        public const UInt16 SET_CURVELIST = 0;


        /// <summary>
        /// 推送曲线列表
        /// </summary>
        public const UInt16 PUSH_CURVELIST = 0;

        /// <summary>
        /// The layout is a 12-byte header followed by 12 bytes per cell, so three cells take 12 + 3
        /// × 12 = 48 bytes.
        /// </summary>
        public class Pack_CurveList : FObjBase.IPack
        {
            public byte[] ToBytes()
            {
                List<byte> ret = new List<byte>();

                ret.AddRange(BitConverter.GetBytes((Int32)correctway));

                ret.AddRange(BitConverter.GetBytes((Int32)flag));

                // list must be non-null. Its length tells TryParse how many 12-byte cells follow.
                ret.AddRange(BitConverter.GetBytes(list.Length));
                foreach (CurveCell cell in list)
                {
                    ret.AddRange(BitConverter.GetBytes(cell.Value));
                    ret.AddRange(BitConverter.GetBytes(cell.AD));
                    ret.AddRange(BitConverter.GetBytes(cell.RevisedAD));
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
                int len = 12;
                if (value.Length < len)
                    return false;

                int index = 0;
                // Enum values are cast directly from the Int32 read, without checking that they
                // name a defined member.
                this.correctway = (CurveCorrectWay)BitConverter.ToInt32(value, index);
                index += 4;

                this.flag = (CurveType)BitConverter.ToInt32(value, index);
                index += 4;

                int num = BitConverter.ToInt32(value, index);
                index += 4;
                // Rejects a negative count and any count whose cells would not fit after the
                // header. With a 40-byte buffer, (40 - 12) / 12 = 2, so num = 3 fails.
                if (num < 0 || num > (value.Length - index) / 12)
                    return false;
                len += num * 12;

                // 最小长度
                if (value.Length < len)
                    return false;

                // list is replaced only after the length checks pass. correctway and flag have
                // already been overwritten even when the count is rejected.
                list = new CurveCell[num];
                for (int i = 0; i < num; i++)
                {
                    list[i] = new CurveCell();
                    list[i].Value = BitConverter.ToInt32(value, index);
                    index += 4;
                    list[i].AD = BitConverter.ToInt32(value, index);
                    index += 4;
                    list[i].RevisedAD = BitConverter.ToInt32(value, index);
                    index += 4;
                }

                return true;
            }

            /// <summary>
            /// 曲线校正方式
            /// </summary>
            public CurveCorrectWay correctway = CurveCorrectWay.OnePointIsScale;           // 曲线校正模式

            /// <summary>
            /// 曲线类型
            /// </summary>
            public CurveType flag = CurveType.E;           // 曲线类型，厚度或者距离

            /// <summary>
            /// 数据列表
            /// </summary>
            public CurveCell[] list;
        }
    }
}
