/*
 * Defines the action codes and byte payloads for the heat cell object. Codes are grouped into get,
 * set, call and push, and the same numbers recur across groups: 1 is GET_PARAMS, SET_PARAMS,
 * CALL_HEATAPPLY and PUSH_PARAMS. So the kind of request, not the number alone, selects the
 * meaning. Each Pack class implements FObjBase.IPack with a ToBytes and TryParse that use the same
 * field order, using BitConverter sizes of 8 bytes per double, 4 per int and 1 per bool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LANROTEC.FeedbackRenZiJia.OBJ_INTERFACE
{
    public class HEATCELL_OBJ_INTERFACE
    {
        #region get的Action码
        public const UInt16 GET_PARAMS = 1; //调节参数
        public const UInt16 GET_STATE = 2; //动作状态
        public const UInt16 GET_THICKS = 4; // 较准后的厚度
        public const UInt16 GET_HEATS = 5; // 加热数据
        public const UInt16 GET_OFFSETS = 6; // 其他的加热偏移量
        public const UInt16 GET_PREHEATS = 7; // 启动的预加热数据
        #endregion
        #region set的Action码
        public const UInt16 SET_PARAMS = 1;
        #endregion
        #region call的Action码
        public const UInt16 CALL_HEATAPPLY = 1; // 加热应用
        public const UInt16 CALL_CAL = 2; // 计算所有加热值
        public const UInt16 CALL_MODIFYHEATOFFSET = 3; // 修改加热偏移量中的某个
        public const UInt16 CALL_MODIFYBASE = 4; // 增加或减少基准
        public const UInt16 CALL_CLEARHEATOFFSETS = 5; // 清除偏移量值
        public const UInt16 CALL_CLEARHEATS = 6; // 清除加热值
        public const UInt16 CALL_SMOOTH = 9; // 执行平滑算法
        #endregion

        #region push的Action码
        public const UInt16 PUSH_PARAMS = 1;
        public const UInt16 PUSH_STATE = 2;
        public const UInt16 PUSH_THICKS = 4; // 较准后的厚度
        public const UInt16 PUSH_HEATS = 5; // 加热数据
        public const UInt16 PUSH_OFFSETS = 6; // 其他的加热偏移量
        public const UInt16 PUSH_PREHEATS = 7; // 启动的预加热数据
        #endregion
        /// <summary>
        /// The names HeatCellServiceClient uses for these codes.
        /// </summary>
        public enum head : ushort
        {
            /// <summary>
            /// Because get and call codes are mixed here, several members share a value, for
            /// example AutoONoStatusMemIdx and CalAndApplyMemIdx are both 2, and ThickPercentMemIdx
            /// and ModifyBaseMemIdx are both 4. Converting a number back to head therefore cannot
            /// tell which member was meant.
            /// </summary>
            HeatApplyMemIdx = GET_PARAMS, AutoONoStatusMemIdx = GET_STATE, ThickPercentMemIdx = GET_THICKS, HeatMemIdx = GET_HEATS,
            OffsetMemIdx = GET_OFFSETS, PreHeatMemIdx = GET_PREHEATS, CalAndApplyMemIdx = CALL_CAL, ModifyOffsetMemIdx = CALL_MODIFYHEATOFFSET,
            ModifyBaseMemIdx = CALL_MODIFYBASE, ClearOffsetMemIdx = CALL_CLEARHEATOFFSETS, ClearPreHeatMemIdx = CALL_CLEARHEATS, CallSmoothMemIdx = CALL_SMOOTH
        }



        #region 参数定义
        /// <summary>
        /// 调节参数
        /// </summary>
        public class Pack_Params : FObjBase.IPack
        {
            public double kp;
            public double autoONoKp;
            public double thresholdHeatSigma;//阈值，值:自动停关界定阈值
            public bool isAutoONo;
            public bool isForbidUpDown;
            public bool isBreakUpMode;
            public Int32 ctrlLine;
            /// <summary>
            /// 转化成字节数组
            /// </summary>
            /// <returns></returns>
            public byte[] ToBytes()
            {
                // Writes 31 bytes: three doubles (24), then ctrlLine (4), then the three bools (1
                // each). ctrlLine goes on the wire before the bools even though it is declared
                // after them.
                List<byte> ret = new List<byte>();
                ret.AddRange(BitConverter.GetBytes(kp));
                ret.AddRange(BitConverter.GetBytes(autoONoKp));
                ret.AddRange(BitConverter.GetBytes(thresholdHeatSigma));
                ret.AddRange(BitConverter.GetBytes(ctrlLine));
                ret.AddRange(BitConverter.GetBytes(isAutoONo));
                ret.AddRange(BitConverter.GetBytes(isForbidUpDown));
                ret.AddRange(BitConverter.GetBytes(isBreakUpMode));
                return ret.ToArray();
            }

            /// <summary>
            /// 解析字节数组
            /// </summary>
            /// <param name="value"></param>
            /// <returns></returns>
            public bool TryParse(byte[] value)
            {
                // 31 = 3 × 8 + 4 + 3. Longer input is accepted and the extra bytes are ignored.
                if (value.Length < 31) return false;
                int index = 0;
                kp = BitConverter.ToDouble(value, index);
                index = index + 8;
                autoONoKp = BitConverter.ToDouble(value, index);
                index = index + 8;
                thresholdHeatSigma = BitConverter.ToDouble(value, index);
                index = index + 8;
                ctrlLine = BitConverter.ToInt32(value, index);
                index = index + 4;
                // BitConverter.ToBoolean reads any nonzero byte as true.
                isAutoONo = BitConverter.ToBoolean(value, index++);
                isForbidUpDown = BitConverter.ToBoolean(value, index++);
                isBreakUpMode = BitConverter.ToBoolean(value, index++);

                return true;
            }
        }

        /// <summary>
        /// 状态
        /// </summary>
        public class Pack_Status : FObjBase.IPack
        {
            public bool isInAutoONo;
            public double maxHeatSigma;
            /// <summary>
            /// 转化成字节数组
            /// </summary>
            /// <returns></returns>
            public byte[] ToBytes()
            {
                // Writes 9 bytes: the bool at offset 0, then the double starting at offset 1, with
                // no padding between them.
                List<byte> ret = new List<byte>();
                ret.AddRange(BitConverter.GetBytes(isInAutoONo));
                ret.AddRange(BitConverter.GetBytes(maxHeatSigma));
                return ret.ToArray();
            }

            /// <summary>
            /// 解析字节数组
            /// </summary>
            /// <param name="value"></param>
            /// <returns></returns>
            public bool TryParse(byte[] value)
            {
                // Needs 1 byte for the bool plus 8 for the double, and matches the offsets used by
                // ToBytes.
                if (value.Length < 9) return false;
                int index = 0;
                isInAutoONo = BitConverter.ToBoolean(value, index++);
                maxHeatSigma = BitConverter.ToDouble(value, index);
                index = index + 8;
                return true;
            }
        }

        /// <summary>
        /// 执行平滑
        /// </summary>
        public class Pack_CallSmoothRequest : FObjBase.IPack
        {
            public double thresholdHeatSigma;//阈值，值:自动停关界定阈值
            /// <summary>
            /// 转化成字节数组
            /// </summary>
            /// <returns></returns>
            public byte[] ToBytes()
            {
                List<byte> ret = new List<byte>();
                // The whole payload is the 8-byte threshold double.
                ret.AddRange(BitConverter.GetBytes(thresholdHeatSigma));
                return ret.ToArray();
            }

            /// <summary>
            /// 解析字节数组
            /// </summary>
            /// <param name="value"></param>
            /// <returns></returns>
            public bool TryParse(byte[] value)
            {
                if (value.Length < 8) return false;
                int index = 0;
                thresholdHeatSigma = BitConverter.ToDouble(value, index);
                index = index + 8;
                return true;
            }
        }

        /// <summary>
        /// 厚度
        /// </summary>
        public class Pack_Frame : FObjBase.IPack
        {
            /// <summary>
            /// Serialized with a length prefix, so the receiver learns the element count from the
            /// data itself.
            /// </summary>
            public Int32[] frame;
            /// <summary>
            /// 转化成字节数组
            /// </summary>
            /// <returns></returns>
            public byte[] ToBytes()
            {
                // frame must be non-null. Example: {10, 20} gives a 4-byte count of 2 followed by
                // two int32 values, 12 bytes in total.
                List<byte> ret = new List<byte>();
                ret.AddRange(BitConverter.GetBytes(frame.Length));
                for (int i = 0; i < frame.Length; i++)
                {
                    ret.AddRange(BitConverter.GetBytes(frame[i]));
                }

                return ret.ToArray();
            }

            /// <summary>
            /// 解析字节数组
            /// </summary>
            /// <param name="value"></param>
            /// <returns></returns>
            public bool TryParse(byte[] value)
            {
                if (value.Length < 4) return false;
                int index = 0;
                int cnt = BitConverter.ToInt32(value, index);
                index = index + 4;
                // Rejects negative counts and input shorter than 4 + cnt × 4, computed in long so
                // a large count cannot overflow. Example: a cnt of 3 needs at least 16 bytes.
                // Bytes after the last value are ignored.
                if (cnt < 0 || value.Length < 4 + (long)cnt * 4) return false;
 
                frame = new int[cnt];
                for (int i = 0; i < cnt; i++)
                {
                    frame[i] = BitConverter.ToInt32(value, index);
                    index = index + 4;

                    if (index > value.Length) return false;
                }

                return true;
            }
        }

        public class Pack_ModifyHeatOffset : FObjBase.IPack
        {
            public int index;
            public int heatoffset; // 与上一个的温差

            

            public byte[] ToBytes()
            {
                // Writes 8 bytes: index, then heatoffset.
                List<byte> ret = new List<byte>();
                ret.AddRange(BitConverter.GetBytes(index));
                ret.AddRange(BitConverter.GetBytes(heatoffset));

                return ret.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // Needs both int32 values. The fields are assigned through this. while the local i
                // tracks the read position.
                if (value.Length < 8) return false;
                int i = 0;

                this.index = BitConverter.ToInt32(value, i);
                i += 4;
                this.heatoffset = BitConverter.ToInt32(value, i);
                i += 4;

                return true;
            }
        }
        public class Pack_ModifyBase : FObjBase.IPack
        {
            public int change;

            public byte[] ToBytes()
            {
                // Writes a single signed int32, so negative changes are carried as-is.
                List<byte> ret = new List<byte>();
                ret.AddRange(BitConverter.GetBytes(change));

                return ret.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // Reads the first four bytes only and ignores anything after them.
                if (value.Length < 4) return false;
                int i = 0;

                this.change = BitConverter.ToInt32(value, i);
                i += 4;

                return true;
            }
        }
        #endregion
    }
}
