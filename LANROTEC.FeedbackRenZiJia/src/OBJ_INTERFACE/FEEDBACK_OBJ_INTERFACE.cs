/*
 * Defines the wire formats exchanged between a feedback server and its clients: numeric ids for
 * get, set, call and push messages, and small pack classes that turn their fields into byte arrays
 * and back. Each pack's ToBytes appends fields with BitConverter in a fixed order. Its TryParse
 * reads them back in the same order with a running offset, and returns false when the buffer is
 * shorter than the fixed part or than a length-prefixed part it announces. Both ends must
 * therefore keep field order, field sizes and BitConverter byte order in step. There are two
 * groups of ids and packs, one for the feedback object itself and one for a heat buffer object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


using Misc;

using FObjBase;
using LANROTEC.FeedbackRenZiJia.IService;

namespace LANROTEC.FeedbackRenZiJia.OBJ_INTERFACE
{
    /// <summary>
    /// Message ids and payload packs for the feedback object; the GET, SET and PUSH ids of the same
    /// item share one number.
    /// </summary>
    public class FEEDBACK_OBJ_INTERFACE
    {
        /// <summary>
        /// Member ids that clients read; each has the same value as the PUSH id of the same item
        /// below, so a push can be built by the code that answers a get.
        /// </summary>
        public const ushort GET_PARAMS = 1;
        public const ushort GET_STATE = 2;
        public const ushort GET_ERROR = 8;
        public const ushort GET_CHECKENABLE = 9;
        public const ushort GET_ENABLE = 10;
        public const ushort GET_PRODUCTNAME = 11;
        public const ushort GET_UNDOIDX = 13;

        /// <summary>
        /// Member ids that clients write; they reuse the GET numbers of the same items.
        /// </summary>
        public const ushort SET_PARAMS = 1;
        public const ushort SET_CHECKENABLE = 9;
        public const ushort SET_ENABLE = 10;


        /// <summary>
        /// Function ids handled by CallFunction, which is a separate handler from the member-id
        /// ones, so CALL_GETLIST sharing 10 with GET_ENABLE does not mix them up.
        /// </summary>
        public const ushort CALL_SAVEHEATS = 7;
        public const ushort CALL_LOADHEATS = 8;
        public const ushort CALL_GETLIST = 10;
        public const ushort CALL_DEL = 11;
        public const ushort CALL_UNDO = 13;

        /// <summary>
        /// Ids of values the server sends to clients on its own when they change.
        /// </summary>
        public const ushort PUSH_PARAMS = 1;
        public const ushort PUSH_STATE = 2;
        public const ushort PUSH_ERROR = 8;
        public const ushort PUSH_CHECKENABLE = 9;
        public const ushort PUSH_ENABLE = 10;
        public const ushort PUSH_PRODUCTNAME = 11;
        public const ushort PUSH_UNDOIDX = 13;

        /// <summary>
        /// Feedback control parameters, encoded as 10 bytes: step and delay as 4-byte ints, then
        /// the two flags as one byte each.
        /// </summary>
        public class Pack_Params : FObjBase.IPack
        {
            public int step;
            public int delay;
            public bool hasCheck;
            public bool HasCheckFilmVelocity;

            #region IPack 成员

            public byte[] ToBytes()
            {
                List<byte> vs = new List<byte>();

                vs.AddRange(BitConverter.GetBytes(step));
                vs.AddRange(BitConverter.GetBytes(delay));
                vs.AddRange(BitConverter.GetBytes(hasCheck));
                vs.AddRange(BitConverter.GetBytes(HasCheckFilmVelocity));

                return vs.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // Needs at least the 10 bytes that ToBytes writes; longer input is accepted and
                // the extra tail is ignored.
                if (value.Length < 4 + 4 + 1 + 1)
                    return false;

                int curr = 0;
                step = BitConverter.ToInt32(value, curr); curr += 4;
                delay = BitConverter.ToInt32(value, curr); curr += 4;

                hasCheck = BitConverter.ToBoolean(value, curr); curr += 1;
                HasCheckFilmVelocity = BitConverter.ToBoolean(value, curr); curr += 1;

                return true;
            }

            #endregion
        }

        /// <summary>
        /// Carries a single double, so the encoding is exactly 8 bytes.
        /// </summary>
        public class Pack_CallSmoothRequest:FObjBase.IPack
        {
            public double thresholdHeatSigma;

            #region IPack 成员

            public byte[] ToBytes()
            {
                List<byte> vs = new List<byte>();

                vs.AddRange(BitConverter.GetBytes(thresholdHeatSigma));

                return vs.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                if (value.Length < 8)
                    return false;

                int curr = 0;

                thresholdHeatSigma = BitConverter.ToDouble(value, curr); curr += 8;

                return true;
            }

            #endregion
        }

        /// <summary>
        /// Connection state, encoded as 17 bytes: two 4-byte ints, a one-byte flag, then the time
        /// as 8 bytes of ticks.
        /// </summary>
        public class Pack_Status : FObjBase.IPack
        {
            public int channelcnt;
            public int nbolts;

            public bool isConnected;	// 是否已经和PLC连接上
            public DateTime lastChangedTime;	// 最后一次PLC数据交换时间

            #region IPack 成员

            public byte[] ToBytes()
            {
                List<byte> vs = new List<byte>();

                vs.AddRange(BitConverter.GetBytes(channelcnt));
                vs.AddRange(BitConverter.GetBytes(nbolts));
                vs.AddRange(BitConverter.GetBytes(isConnected));
                // Only Ticks are sent, so DateTime.Kind is not carried, and TryParse rebuilds the
                // value with Kind Unspecified.
                vs.AddRange(BitConverter.GetBytes(lastChangedTime.Ticks));

                return vs.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                if (value.Length < 4 + 4 + 1 + 8)
                    return false;


                int curr = 0;
                channelcnt = BitConverter.ToInt32(value, curr); curr += 4;
                nbolts = BitConverter.ToInt32(value, curr); curr += 4;

                isConnected = BitConverter.ToBoolean(value, curr); curr += 1;

                lastChangedTime = new DateTime(BitConverter.ToInt64(value, curr)); curr += 8;

                return true;
            }

            #endregion
        }

        /// <summary>
        /// A single boolean in one byte; the proxy uses this pack for both the check switch and the
        /// auto switch.
        /// </summary>
        public class Pack_Enable : FObjBase.IPack
        {
            public bool enable;
            #region IPack 成员

            public byte[] ToBytes()
            {
                List<byte> vs = new List<byte>();

                vs.AddRange(BitConverter.GetBytes(enable));

                return vs.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                if (value.Length < 1)
                    return false;


                int curr = 0;
                enable = BitConverter.ToBoolean(value, curr); curr += 1;

                return true;
            }

            #endregion
        }

        /// <summary>
        /// Fault state with a variable-length tail: two flag bytes, checkno, a 4-byte count, then
        /// one byte for each entry of bads. Three entries encode as 1+1+4+4+3 = 13 bytes.
        /// </summary>
        public class Pack_Error : FObjBase.IPack
        {
            public bool hasFan;	// 风机是否正常
            public bool hasEletric;	// 是否带电
            public int checkno;

            public bool[] bads = null;

            #region IPack 成员

            public byte[] ToBytes()
            {
                List<byte> vs = new List<byte>();

                vs.AddRange(BitConverter.GetBytes(hasFan));
                vs.AddRange(BitConverter.GetBytes(hasEletric));
                vs.AddRange(BitConverter.GetBytes(checkno));

                // A null array is written as count 0, the same as an empty one, so the receiver
                // cannot tell the two apart.
                if (bads != null)
                {
                    vs.AddRange(BitConverter.GetBytes(bads.Length));
                    for (int i = 0; i < bads.Length; i++)
                    {
                        vs.AddRange(BitConverter.GetBytes(bads[i]));
                    }
                }
                else
                {
                    int len = 0;
                    vs.AddRange(BitConverter.GetBytes(len));
                }

                return vs.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // Size of the fixed header; once the count is read it grows by blen, so the second
                // check covers the whole array.
                int len = 1 + 1 + 4 + 4;
                if (value.Length < len)
                    return false;

                int curr = 0;
                hasFan = BitConverter.ToBoolean(value, curr); curr += 1;
                hasEletric = BitConverter.ToBoolean(value, curr); curr += 1;

                checkno = BitConverter.ToInt32(value, curr); curr += 4;

                int blen = BitConverter.ToInt32(value, curr); curr += 4;

                len += blen;
                if (value.Length < len)
                    return false;

                // A count of 0 parses back to null, so an empty array sent by ToBytes arrives as
                // null.
                if (blen == 0)
                {
                    bads = null;
                }
                else
                {
                    bads = new bool[blen];
                    for (int i = 0; i < blen; i++)
                    {
                        bads[i] = BitConverter.ToBoolean(value, curr); curr += 1;
                    }
                }

                return true;
            }

            #endregion
        }

        /// <summary>
        /// List of strings, each written as a 4-byte byte count followed by the bytes from
        /// Misc.Converter.StringToBytes. Two strings of 3 and 5 bytes encode as 4 + (4+3) + (4+5) =
        /// 20 bytes.
        /// </summary>
        public class Pack_StringList : FObjBase.IPack
        {
            public List<string> list;

            #region IPack 成员

            public byte[] ToBytes()
            {
                List<byte> vs = new List<byte>();

                vs.AddRange(BitConverter.GetBytes(list.Count()));
                for (int i = 0; i < list.Count(); i++)
                {
                    byte[] bs = Misc.Converter.StringToBytes(list[i]);
                    vs.AddRange(BitConverter.GetBytes(bs.Count()));
                    vs.AddRange(bs);
                }

                return vs.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                int len = 4;
                if (value.Length < len)
                    return false;

                int curr = 0;
                int cnt = BitConverter.ToInt32(value, curr); curr += 4;

                // Before any string is read, the buffer must have room for every length prefix;
                // each string's own bytes are then checked as its prefix is read.
                len += cnt * 4;
                if (value.Length < len)
                    return false;

                // An existing list instance is reused after clearing, so a caller holding that
                // list sees the parsed contents, and a short buffer can leave it partly filled.
                if (list == null)
                    list = new List<string>();
                list.Clear();

                for (int i = 0; i < cnt; i++)
                {
                    int slen = BitConverter.ToInt32(value, curr); curr += 4;
                    len += slen;
                    if (value.Length < len)
                        return false;

                    string s = Misc.Converter.BytesToString(value, curr, slen); curr += slen;
                    list.Add(s);
                }

                return true;
            }

            #endregion
        }

        /// <summary>
        /// A single length-prefixed string: a 4-byte byte count, then the bytes from
        /// Misc.Converter.StringToBytes.
        /// </summary>
        public class Pack_String
        {
            public string data;

            #region IPack 成员

            public byte[] ToBytes()
            {
                List<byte> vs = new List<byte>();

                if (data != null)
                {
                    byte[] bs = Misc.Converter.StringToBytes(data);
                    vs.AddRange(BitConverter.GetBytes(bs.Length));
                    vs.AddRange(bs);
                }
                else
                {
                    // Null is sent as a bare zero count, which is 4 bytes.
                    vs.AddRange(BitConverter.GetBytes(0));
                }

                return vs.ToArray();
            }

            public bool TryParse(byte[] value, int index, int count)
            {
                int len = 4;
                if (value.Length < len)
                    return false;

                int curr = 0;
                int slen = BitConverter.ToInt32(value, curr); curr += 4;

                len += slen;
                if (value.Length < len)
                    return false;

                // A zero count yields null, so both a null and an empty string arrive as null.
                if (slen > 0)
                {
                    data = Misc.Converter.BytesToString(value, curr, slen); curr += slen;
                }
                else
                {
                    data = null;
                }

                return true;
            }

            /// <summary>
            /// Forwards to the three-argument overload with the whole array.
            /// </summary>
            public bool TryParse(byte[] value)
            {
                return TryParse(value, 0, value.Length);
            }

            #endregion
        }

        /// <summary>
        /// Undo position, encoded as one 4-byte int.
        /// </summary>
        public class Pack_Undo : FObjBase.IPack
        {
            public int undo_idx;

            #region IPack 成员

            public byte[] ToBytes()
            {
                List<byte> vs = new List<byte>();

                vs.AddRange(BitConverter.GetBytes(undo_idx));

                return vs.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                if (value.Length < 4)
                    return false;

                int curr = 0;
                undo_idx = BitConverter.ToInt32(value, curr); curr += 4;

                return true;
            }

            #endregion
        }
    }


    /// <summary>
    /// Message ids and packs for the heat buffer object, numbered with the same get, set, call and
    /// push scheme as the feedback object.
    /// </summary>
    public class HEATBUF_OBJ_INTERFACE
    {
        public const ushort GET_PARAMS = 1;
        public const ushort GET_STATE = 2;
        public const ushort GET_BM = 12;
        public const ushort GET_ISSTABLES = 13;

        public const ushort SET_PARAMS = 1;

        public const ushort CALL_GETHEATDATA = 12;
        public const ushort CALL_CLEARBOLTHEAT = 13;
        public const ushort CALL_GETBOLTHEATRECORD = 14;

        public const ushort PUSH_PARAMS = 1;
        public const ushort PUSH_STATE = 2;
        public const ushort PUSH_BM = 12;
        public const ushort PUSH_ISSTABLES = 13;

        #region 消息数据包定义

        /// <summary>
        /// Heat calculation settings: a count-prefixed list of ints for HeatEffectCurve, then 33
        /// bytes of fixed fields (four ints, two doubles and one flag byte). A curve of three
        /// values encodes as 4 + 12 + 33 = 49 bytes.
        /// </summary>
        public class Pack_Params : FObjBase.IPack
        {
            public List<int> HeatEffectCurve;	// 负作用曲线，index为单个螺栓加温次数，value为预期下一次加温后，负作用（冷却）的热量(cal)
            public int StableRange;	// [螺栓热量计算]，取稳态后，数据采样的长度，由PID的Step间接确定。
            public int StableRange0;	// [螺栓热量计算]，开始的稳态后，数据采样的长度，由PID的Step间接确定。由此参数确定后，若再遇此螺栓，则重新确定。
            public double ThresholdR;	// [螺栓热量计算]，数据拟合为一次函数后，R^2判断拟合优劣的最小值
            public int ThresholdMaxMin;	// [螺栓热量计算]，数据1个周期内，波峰波谷是否在一定范围内
            public int ThresholdSigmaMax;	// [螺栓热量计算]，是否为最稳定，标准差不得太大。
            public bool IsUsedLocalKp;	// 是否动态自适应Kp，表征是否激活自学习
            public double LocalKp;	// 经验总结的温控系数
            #region IPack 成员

            public byte[] ToBytes()
            {
                List<byte> vs = new List<byte>();

                // A null curve is sent as count 0.
                if (HeatEffectCurve != null)
                {
                    int c = HeatEffectCurve.Count();
                    vs.AddRange(BitConverter.GetBytes(c));
                    for (int i = 0; i < c; i++)
                    {
                        vs.AddRange(BitConverter.GetBytes(HeatEffectCurve[i]));
                    }
                }
                else
                {
                    int c = 0;
                    vs.AddRange(BitConverter.GetBytes(c));
                }

                vs.AddRange(BitConverter.GetBytes(StableRange));
                vs.AddRange(BitConverter.GetBytes(StableRange0));
                vs.AddRange(BitConverter.GetBytes(ThresholdR));
                vs.AddRange(BitConverter.GetBytes(ThresholdMaxMin));
                vs.AddRange(BitConverter.GetBytes(ThresholdSigmaMax));
                vs.AddRange(BitConverter.GetBytes(IsUsedLocalKp));
                vs.AddRange(BitConverter.GetBytes(LocalKp));

                return vs.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                int len = 4;
                if (value.Length < len)
                    return false;

                int curr = 0;
                int c = BitConverter.ToInt32(value, curr); curr += 4;
                // A count of zero or less skips this block, so HeatEffectCurve keeps whatever it
                // held before the call.
                if (c > 0)
                {
                    len += c * 4;
                    if (value.Length < len)
                        return false;

                    HeatEffectCurve = new List<int>();
                    for (int i = 0; i < c; i++)
                    {
                        HeatEffectCurve.Add(BitConverter.ToInt32(value, curr));
                        curr += 4;
                    }
                }

                // The fixed fields come after the curve, so their 33 bytes are added only once the
                // curve length is known.
                len += 4 + 4 + 8 + 4 + 4 + 1 + 8;
                if (value.Length < len)
                    return false;

                StableRange = BitConverter.ToInt32(value, curr); curr += 4;
                StableRange0 = BitConverter.ToInt32(value, curr); curr += 4;
                ThresholdR = BitConverter.ToDouble(value, curr); curr += 8;
                ThresholdMaxMin = BitConverter.ToInt32(value, curr); curr += 4;
                ThresholdSigmaMax = BitConverter.ToInt32(value, curr); curr += 4;
                IsUsedLocalKp = BitConverter.ToBoolean(value, curr); curr += 1;
                LocalKp = BitConverter.ToDouble(value, curr); curr += 8;

                return true;
            }

            #endregion
        }

        /// <summary>
        /// Heat buffer state as a fixed 81-byte record. Enums travel as 4-byte ints, and TimeSpan
        /// and DateTime travel as 8-byte ticks; the order in ToBytes must match TryParse field for
        /// field.
        /// </summary>
        public class Pack_Status : FObjBase.IPack
        {
            public TimeSpan Delay;	// 处理时间
            public bool IsIntoAutoONo;	// 是否判断螺栓
            public EAutoONoResult AutoONoResult;
            public int BestOrgBoltNo;	// 最后确定的是哪个螺栓数据（配方）
            public double BestKp;	// 最后确定的螺栓数据（配方）中Kp
            public double MaxR;	// 自动定义模式下，R^2的最大值
            public double MaxMin;	// 自动定义模式下，MaxMin的最大值
            public Common.STABILITY Stability;	// 动态可更改
            public double CurrR;	// R^2 稳态后的数据拟合的值，一般来说越接近1越好
            public double Curr2Sigma;	// 2倍的标准差，最差阈值的采样偏差
            public double CurrBreakUp;	// CurrDevi - Curr2Sigma < 0
            public DateTime CurrTime;	// 当前数据产生时间
            public DIRECTION CurrDirection;	// 偏差方向

            #region IPack 成员

            public byte[] ToBytes()
            {
                List<byte> vs = new List<byte>();

                vs.AddRange(BitConverter.GetBytes(Delay.Ticks));
                vs.AddRange(BitConverter.GetBytes(IsIntoAutoONo));
                vs.AddRange(BitConverter.GetBytes((int)AutoONoResult));
                vs.AddRange(BitConverter.GetBytes(BestOrgBoltNo));
                vs.AddRange(BitConverter.GetBytes(BestKp));
                vs.AddRange(BitConverter.GetBytes(MaxR));
                vs.AddRange(BitConverter.GetBytes(MaxMin));
                vs.AddRange(BitConverter.GetBytes((int)Stability));
                vs.AddRange(BitConverter.GetBytes(CurrR));
                vs.AddRange(BitConverter.GetBytes(Curr2Sigma));
                vs.AddRange(BitConverter.GetBytes(CurrBreakUp));
                vs.AddRange(BitConverter.GetBytes(CurrTime.Ticks));
                vs.AddRange(BitConverter.GetBytes((int)CurrDirection));

                return vs.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // Thirteen fields totalling 81 bytes, listed in the same order that ToBytes writes
                // them.
                int len = 8 + 1 + 4 + 4 + 8 + 8 + 8 + 4 + 8 + 8 + 8 + 8 + 4;

                if (value.Length < len)
                    return false;

                int curr = 0;
                Delay = new TimeSpan(BitConverter.ToInt64(value, curr)); curr += 8;
                IsIntoAutoONo = BitConverter.ToBoolean(value, curr); curr += 1;
                // An enum cast accepts any int, so a value with no named member still parses.
                AutoONoResult = (EAutoONoResult)BitConverter.ToInt32(value, curr); curr += 4;
                BestOrgBoltNo = BitConverter.ToInt32(value, curr); curr += 4;
                BestKp = BitConverter.ToDouble(value, curr); curr += 8;
                MaxR = BitConverter.ToDouble(value, curr); curr += 8;
                MaxMin = BitConverter.ToDouble(value, curr); curr += 8;
                Stability = (LANROTEC.FeedbackRenZiJia.Common.STABILITY)BitConverter.ToInt32(value, curr); curr += 4;
                CurrR = BitConverter.ToDouble(value, curr); curr += 8;
                Curr2Sigma = BitConverter.ToDouble(value, curr); curr += 8;
                CurrBreakUp = BitConverter.ToDouble(value, curr); curr += 8;
                CurrTime = new DateTime(BitConverter.ToInt64(value, curr)); curr += 8;
                CurrDirection = (DIRECTION)BitConverter.ToInt32(value, curr); curr += 4;

                return true;
            }

            #endregion
        }

        /// <summary>
        /// Request for heat data at one bookmark, encoded as a single 4-byte int.
        /// </summary>
        public class Pack_GetHeatsDataRequest
        {
            public int bookmark;//需要获取的volat位置

            #region IPack 成员

            public byte[] ToBytes()
            {
                List<byte> vs = new List<byte>();

                vs.AddRange(BitConverter.GetBytes(bookmark));

                return vs.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                if (value.Length < 4)
                    return false;

                int curr = 0;

                bookmark = BitConverter.ToInt32(value, curr); curr += 4;

                return true;
            }

            #endregion
        }

        /// <summary>
        /// Request naming one record number, encoded as a 4-byte int.
        /// </summary>
        public class Pack_GetBoltHeatRecordRequest
        {
            public int no;

            #region IPack 成员

            public byte[] ToBytes()
            {
                List<byte> vs = new List<byte>();

                vs.AddRange(BitConverter.GetBytes(no));

                return vs.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                if (value.Length < 4)
                    return false;

                int curr = 0;

                no = BitConverter.ToInt32(value, curr); curr += 4;

                return true;
            }

            #endregion
        }

        /// <summary>
        /// A pair of bookmarks in 8 bytes: firstbm, then lastbm.
        /// </summary>
        public class Pack_BM : FObjBase.IPack
        {
            public int firstbm;
            public int lastbm;

            #region IPack 成员

            public byte[] ToBytes()
            {
                List<byte> vs = new List<byte>();

                vs.AddRange(BitConverter.GetBytes(firstbm));
                vs.AddRange(BitConverter.GetBytes(lastbm));

                return vs.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                if (value.Length < 8)
                    return false;

                int curr = 0;
                firstbm = BitConverter.ToInt32(value, curr); curr += 4;
                lastbm = BitConverter.ToInt32(value, curr); curr += 4;

                return true;
            }

            #endregion
        }

        /// <summary>
        /// Count-prefixed array of flags, one byte each; five flags encode as 4 + 5 = 9 bytes.
        /// </summary>
        public class Pack_IsStables
        {
            public bool[] isStables;

            #region IPack 成员

            public byte[] ToBytes()
            {
                List<byte> vs = new List<byte>();

                // Null and empty arrays are both sent as count 0.
                if (isStables != null && isStables.Count() > 0)
                {
                    vs.AddRange(BitConverter.GetBytes(isStables.Count()));
                    for (int i = 0; i < isStables.Count(); i++)
                    {
                        vs.AddRange(BitConverter.GetBytes(isStables[i]));
                    }
                }
                else
                {
                    vs.AddRange(BitConverter.GetBytes(0));
                }

                return vs.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                int len = 4;

                if (value.Length < len)
                    return false;

                int curr = 0;
                int isStables_Len = BitConverter.ToInt32(value, curr); curr += 4;
                // A count of 0 or less parses to null, which matches what ToBytes sends for an
                // empty array.
                if (isStables_Len > 0)
                {
                    len += isStables_Len;
                    if (value.Length < len)
                        return false;

                    isStables = new bool[isStables_Len];
                    for (int i = 0; i < isStables_Len; i++)
                    {
                        isStables[i] = BitConverter.ToBoolean(value, curr); curr += 1;
                    }
                }
                else
                {
                    isStables = null;
                }

                return true;
            }

            #endregion
        }
        #endregion
    }
}
