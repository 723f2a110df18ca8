/*
 * Defines the numeric codes for one interface object: its ID, a get request, two start calls and a
 * push message, plus a packet that carries the arguments of the second start call. The enum is
 * built from the start constants, so its values always match them.
 */
using FObjBase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.OBJ_INTERFACE
{
    public class TDGAGE_OBJ_INTERFACE
    {
        public const uint ID = 1310721;

        public const ushort GET_CURR = 1;
        public const ushort P1_START = 2;
        public const ushort P2_START = 3;
        public const UInt16 CALL_StartP1 = 2;
        public const UInt16 CALL_StartP2 = 3;
        public enum FUNCTION : ushort { STARTP1 = P1_START, STARTP2 = P2_START }

        public const ushort PUSH_CURR = 1;

        /// <summary>
        /// The mode travels as its int32 value, followed by the target position, 8 bytes in total.
        /// Any int32 casts to STARTP2_MODE, including values with no named member.
        /// </summary>
        public class Pack_CallStart2 : FObjBase.IPack
        {
            public STARTP2_MODE order;
            public int targetpos;

            #region IPack 成员

            public byte[] ToBytes()
            {
                List<byte> buffer = new List<byte>();

                // BitConverter uses the machine's byte order, so TryParse reads the values back
                // correctly only on a machine with the same order.
                buffer.AddRange(BitConverter.GetBytes((int)order));
                buffer.AddRange(BitConverter.GetBytes(targetpos));

                return buffer.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // Bytes past the first eight are ignored, and order and targetpos stay unchanged
                // when this returns false.
                if (value.Length < 8) return false;

                int offset = 0;

                order = (STARTP2_MODE)BitConverter.ToInt32(value, offset);
                offset += 4;
                targetpos = BitConverter.ToInt32(value, offset);
                offset += 4;

                return true;
            }

            #endregion
        }
    }
}
