/*
 * Ids and byte layouts for talking to the detector object over FObjBase. Each Pack class writes
 * its fields with BitConverter in a fixed order, in the host's byte order, and its TryParse reads
 * them back in that same order after a minimum-length check, so writer and reader must change
 * together. A get id and its push id share a number (params 1, state 5, sign bm 9). The proxy
 * relies on this when it builds a push by calling GetValue with the push id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FObjBase;
using LANROTEC.Thick.BlowingScan.IService;

namespace LANROTEC.Thick.BlowingScan.OBJ_INTERFACE
{
    public class BLOWING_DETECT_OBJ_INTERFACE
    {
        /// <summary>
        /// SET_PARAMS and GET_PARAMS are both 1 but do not clash, since the proxy reads them in
        /// separate methods: GetValue for gets and SetValue for sets. Calls are dispatched in
        /// CallFunction.
        /// </summary>
        public const UInt16 GET_PARAMS = 1;
        public const UInt16 GET_STATE = 5;
        public const UInt16 GET_SIGNBM = 9;
        public const UInt16 SET_PARAMS = 1;
        public const UInt16 CALL_GETSIGNLIST = 4;
        public const UInt16 PUSH_PARAMS = 1;
        public const UInt16 PUSH_STATE = 5;
        public const UInt16 PUSH_SIGNBM = 9;

        public class Pack_Params : IPack
        {
            public double rangle;
            public TimeSpan period;
            public TimeSpan accDecTime;
            public Boolean isSign0Double;
            public Boolean isSign1Double;
            public BlowingSignType signType;
            public TimeSpan limitSignTime;
            public double filmLength;
            public double rollPerimeter;
            public Boolean isSignFilter;

            /// <summary>
            /// Layout is 8 bytes each for rangle, period ticks, rollPerimeter, filmLength,
            /// accDecTime ticks and limitSignTime ticks, then 1+1 bytes for the two double flags, 4
            /// for signType and 1 for isSignFilter: 55 bytes. Note that rollPerimeter and
            /// filmLength come before accDecTime, which is not the order the fields are declared
            /// in.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> buf = new List<byte>();
                buf.AddRange(BitConverter.GetBytes(rangle));
                buf.AddRange(BitConverter.GetBytes(period.Ticks));
                buf.AddRange(BitConverter.GetBytes(rollPerimeter));
                buf.AddRange(BitConverter.GetBytes(filmLength));
                buf.AddRange(BitConverter.GetBytes(accDecTime.Ticks));
                buf.AddRange(BitConverter.GetBytes(limitSignTime.Ticks));
                buf.AddRange(BitConverter.GetBytes(isSign0Double));
                buf.AddRange(BitConverter.GetBytes(isSign1Double));
                buf.AddRange(BitConverter.GetBytes((int)signType));
                buf.AddRange(BitConverter.GetBytes(isSignFilter));

                return buf.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // 55 = 6×8 + 1+1+4+1. A longer buffer is accepted and its extra bytes are ignored;
                // signType takes any int without a range check.
                if (value.Length < 55) return false;
                int index = 0;
                rangle = BitConverter.ToDouble(value, index); index += 8;
                period = new TimeSpan(BitConverter.ToInt64(value, index)); index += 8;
                rollPerimeter = BitConverter.ToDouble(value, index); index += 8;
                filmLength = BitConverter.ToDouble(value, index); index += 8;
                accDecTime = new TimeSpan(BitConverter.ToInt64(value, index)); index += 8;
                limitSignTime = new TimeSpan(BitConverter.ToInt64(value, index)); index += 8;
                isSign0Double = BitConverter.ToBoolean(value, index); index += 1;
                isSign1Double = BitConverter.ToBoolean(value, index); index += 1;
                signType = (BlowingSignType)BitConverter.ToInt32(value, index); index += 4;
                isSignFilter = BitConverter.ToBoolean(value, index); index += 1;
                return true;
            }
        }
        /// <summary>
        /// Layout is limitno 4, pasttime ticks 8, rotationCnt 4, filmvelocity 8, direction 1, angle
        /// 8, period ticks 8, swapCoolTime ticks 8: 49 bytes.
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
                List<byte> buf = new List<byte>();
                buf.AddRange(BitConverter.GetBytes(limitno));
                buf.AddRange(BitConverter.GetBytes(pasttime.Ticks));
                buf.AddRange(BitConverter.GetBytes(rotationCnt));
                buf.AddRange(BitConverter.GetBytes(filmvelocity));
                // Direction travels as a single byte here (4 bytes in the frame event), so only
                // the low byte of its value is sent.
                buf.Add((byte)direction);
                buf.AddRange(BitConverter.GetBytes(angle));
                buf.AddRange(BitConverter.GetBytes(period.Ticks));
                buf.AddRange(BitConverter.GetBytes(swapCoolTime.Ticks));

                return buf.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // 49 = 4+8+4+8+1+8+8+8. Shorter input returns false and leaves every field
                // unchanged.
                if (value.Length < 49) return false;
                int index = 0;
                limitno = BitConverter.ToInt32(value, index); index += 4;
                pasttime = new TimeSpan(BitConverter.ToInt64(value, index)); index += 8;
                rotationCnt = BitConverter.ToInt32(value, index); index += 4;
                filmvelocity = BitConverter.ToDouble(value, index); index += 8;
                direction = (Misc.DIRECTION)value[index]; index += 1;
                angle = BitConverter.ToDouble(value, index); index += 8;
                period = new TimeSpan(BitConverter.ToInt64(value, index)); index += 8;
                swapCoolTime = new TimeSpan(BitConverter.ToInt64(value, index)); index += 8;
                return true;
            }
        }
        /// <summary>
        /// Sign buffer bounds as two ints, firstbm then lastbm: 8 bytes.
        /// </summary>
        public class Pack_BM : IPack
        {
            public int firstbm;
            public int lastbm;

            public byte[] ToBytes()
            {
                List<byte> buf = new List<byte>();
                buf.AddRange(BitConverter.GetBytes(firstbm));
                buf.AddRange(BitConverter.GetBytes(lastbm));

                return buf.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                if (value.Length < 8) return false;
                int index = 0;
                firstbm = BitConverter.ToInt32(value, index); index += 4;
                lastbm = BitConverter.ToInt32(value, index); index += 4;
                return true;
            }
        }
    }
}
