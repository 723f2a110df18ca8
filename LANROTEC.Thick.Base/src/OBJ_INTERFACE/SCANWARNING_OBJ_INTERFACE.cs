/*
 * Declares the scan-warning object's id and its single parameter block, which GET, SET and PUSH
 * all address with id 0. Pack_Params packs the block into 17 bytes with no padding: a 1-byte
 * enable flag, an 8-byte alarmline double, then alarmcnt and mix as 4-byte ints.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace LANROTEC.Thick.Base.OBJ_INTERFACE
{
    public class SCANWARNING_OBJ_INTERFACE
    {
        public const uint ID = 0x30090001;

        #region GET
        public const UInt16 GET_PARAMS = 0;

        public class Pack_Params : FObjBase.IPack
        {
            public bool enable;
            public double alarmline;
            public int alarmcnt;
            public int mix;

            #region IPack 成员

            public byte[] ToBytes()
            {
                List<byte> buffer = new List<byte>();

                buffer.AddRange(BitConverter.GetBytes(enable));
                buffer.AddRange(BitConverter.GetBytes(alarmline));
                buffer.AddRange(BitConverter.GetBytes(alarmcnt));
                buffer.AddRange(BitConverter.GetBytes(mix));

                return buffer.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // 17 = 1 + 8 + 4 + 4. Because the flag comes first, the double sits at offset 1
                // and the ints at offsets 9 and 13.
                if (value.Length < 17) return false;

                int offset = 0;
                enable = BitConverter.ToBoolean(value, offset);
                offset += 1;
                alarmline = BitConverter.ToDouble(value, offset);
                offset += 8;
                alarmcnt = BitConverter.ToInt32(value, offset);
                offset += 4;
                mix = BitConverter.ToInt32(value, offset);
                offset += 4;

                return true;
            }

            #endregion
        }
        #endregion

        #region SET
        public const UInt16 SET_PARAMS = 0;
        #endregion

        #region PUSH
        public const UInt16 PUSH_PARAMS = 0;
        #endregion
    }
}
