/*
 * Defines the numeric member and function ids of the blow-detect object and three packets. Each
 * packet writes its public fields to bytes with ToBytes and reads the same layout back with
 * TryParse. Get, set and push ids share one number per packet: 1 for parameters, 5 for state and 9
 * for the BM position. So one number names both a request and the later push of the same packet.
 * Each TryParse checks the total length once, then reads at a running offset in exactly the order
 * ToBytes wrote, so reordering either side alone breaks the other. All values go through
 * BitConverter and so use the host's byte order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FObjBase;
using LANROTEC.Thick.Blowing.IService;

namespace LANROTEC.Thick.Blowing.OBJ_INTERFACE
{
    public class BLOWING_DETECT_OBJ_INTERFACE
    {
        /// <summary>
        /// 获取参数。获取参数包(Pack_Params)[out]
        /// </summary>
        public const ushort GET_PARAMS = 1;

        /// <summary>
        /// 获取状态参数。获取状态参数(Pack_CurrState)[out]
        /// </summary>
        public const ushort GET_STATE = 5;

        /// <summary>
        /// 获取当前斑马位置。获取斑马位置Pack_BM[out]
        /// </summary>
        public const ushort GET_SIGNBM = 9;

        /// <summary>
        /// 设置参数。设置参数包(Pack_Params)[in]
        /// </summary>
        public const ushort SET_PARAMS = 1;

        /// <summary>
        /// 获取当前周期时间内得斑马列表。原型：CallGetSignList(out int[] list)
        /// </summary>
        public const ushort CALL_GETSIGNLIST = 4;
        /// <summary>
        /// 推送主要设置参数(Pack_Params)
        /// </summary>
        public const ushort PUSH_PARAMS = 1;
        /// <summary>
        /// 状态参数Pack_CurrState
        /// </summary>
        public const ushort PUSH_STATE = 5;
        /// <summary>
        /// 当前斑马位置Pack_BM
        /// </summary>
        public const ushort PUSH_SIGNBM = 9;


        /// <summary>
        /// The wire order differs from the field declaration order. Six 8-byte values (rangle,
        /// period ticks, rollPerimeter, filmLength, accDecTime ticks, limitSignTime ticks) fill 48
        /// bytes. Two 1-byte bools bring it to 50, signType as a 4-byte int to 54, and two more
        /// 1-byte bools to 56.
        /// </summary>
        public class Pack_Params : IPack
        {
            public double rangle;
            public TimeSpan period;
            public TimeSpan accDecTime;
            public bool isSign0Double;
            public bool isSign1Double;
            public BlowingSignType signType;
            public TimeSpan limitSignTime;
            public double filmLength;
            public double rollPerimeter;
            public bool isSignFilter;
            public bool isLackSignMode;

            public byte[] ToBytes()
            {
                var lst = new List<byte>();
                lst.AddRange(BitConverter.GetBytes(rangle));
                lst.AddRange(BitConverter.GetBytes(period.Ticks));
                lst.AddRange(BitConverter.GetBytes(rollPerimeter));
                lst.AddRange(BitConverter.GetBytes(filmLength));
                lst.AddRange(BitConverter.GetBytes(accDecTime.Ticks));
                lst.AddRange(BitConverter.GetBytes(limitSignTime.Ticks));
                lst.AddRange(BitConverter.GetBytes(isSign0Double));
                lst.AddRange(BitConverter.GetBytes(isSign1Double));
                lst.AddRange(BitConverter.GetBytes((int)signType));
                lst.AddRange(BitConverter.GetBytes(isSignFilter));
                lst.AddRange(BitConverter.GetBytes(isLackSignMode));

                return lst.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // 56 is the full ToBytes length. A shorter buffer returns false before any field
                // changes, and bytes past 56 are ignored.
                if (value.Length < 56) return false;
                int cnt = 0;
                rangle = BitConverter.ToDouble(value, cnt); cnt += 8;
                period = new TimeSpan(BitConverter.ToInt64(value, cnt)); cnt += 8;
                rollPerimeter = BitConverter.ToDouble(value, cnt); cnt += 8;
                filmLength = BitConverter.ToDouble(value, cnt); cnt += 8;
                accDecTime = new TimeSpan(BitConverter.ToInt64(value, cnt)); cnt += 8;
                limitSignTime = new TimeSpan(BitConverter.ToInt64(value, cnt)); cnt += 8;
                isSign0Double = BitConverter.ToBoolean(value, cnt); cnt += 1;
                isSign1Double = BitConverter.ToBoolean(value, cnt); cnt += 1;
                // signType is read back as a 4-byte int, matching the (int) cast in ToBytes.
                signType = (BlowingSignType)BitConverter.ToInt32(value, cnt); cnt += 4;
                isSignFilter = BitConverter.ToBoolean(value, cnt);cnt += 1;
                isLackSignMode = BitConverter.ToBoolean(value, cnt); cnt += 1;

                return true;
            }
        }

        /// <summary>
        /// Layout: limitno 4 bytes, pasttime ticks 8 (total 12), rotationCnt 4 (16), filmvelocity 8
        /// (24), direction 1 byte (25), angle 8 (33), period ticks 8 (41), swapCoolTime ticks 8
        /// (49).
        /// </summary>
        public class Pack_CurrState : IPack
        {
            public int limitno;
            public TimeSpan pasttime;
            public int rotationCnt;
            public double filmvelocity;
            public Misc.DIRECTION direction;
            public double angle;
            public TimeSpan period;
            public TimeSpan swapCoolTime;

            public byte[] ToBytes()
            {
                var lst = new List<byte>();
                lst.AddRange(BitConverter.GetBytes(limitno));
                lst.AddRange(BitConverter.GetBytes(pasttime.Ticks));
                lst.AddRange(BitConverter.GetBytes(rotationCnt));
                lst.AddRange(BitConverter.GetBytes(filmvelocity));
                // direction is written as one raw byte, not through BitConverter, so TryParse
                // takes it straight from value[cnt]. Only enum values 0 to 255 round-trip.
                lst.Add((byte)direction);
                lst.AddRange(BitConverter.GetBytes(angle));
                lst.AddRange(BitConverter.GetBytes(period.Ticks));
                lst.AddRange(BitConverter.GetBytes(swapCoolTime.Ticks));

                return lst.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // 49 bytes is exactly the ToBytes length. Shorter input returns false and leaves
                // every field as it was.
                if (value.Length < 49) return false;
                int cnt = 0;
                limitno = BitConverter.ToInt32(value, cnt); cnt += 4;
                pasttime = new TimeSpan(BitConverter.ToInt64(value, cnt)); cnt += 8;
                rotationCnt = BitConverter.ToInt32(value, cnt); cnt += 4;
                filmvelocity = BitConverter.ToDouble(value, cnt); cnt += 8;
                direction = (Misc.DIRECTION)value[cnt]; cnt += 1;
                angle = BitConverter.ToDouble(value, cnt); cnt += 8;
                period = new TimeSpan(BitConverter.ToInt64(value, cnt)); cnt += 8;
                swapCoolTime = new TimeSpan(BitConverter.ToInt64(value, cnt)); cnt += 8;

                return true;
            }
        }


        public class Pack_BM : IPack
        {
            public int firstbm;
            public int lastbm;

            public byte[] ToBytes()
            {
                var lst = new List<byte>();
                lst.AddRange(BitConverter.GetBytes(firstbm));
                lst.AddRange(BitConverter.GetBytes(lastbm));

                return lst.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // The packet is 8 bytes: firstbm then lastbm as 4-byte ints. Shorter input returns
                // false with both fields untouched.
                if (value.Length < 8) return false;
                int cnt = 0;
                firstbm = BitConverter.ToInt32(value, cnt); cnt += 4;
                lastbm = BitConverter.ToInt32(value, cnt); cnt += 4;

                return true;
            }
        }
    }
}
