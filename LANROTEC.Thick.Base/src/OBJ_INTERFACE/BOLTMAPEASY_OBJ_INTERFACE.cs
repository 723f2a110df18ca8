/*
 * Declares the message ids and the parameter packet for the simplified bolt-map object. GET, SET
 * and PUSH all use id 0 for its single parameter block. Pack_Params converts that block to and
 * from a fixed 20-byte layout of five 32-bit integers in field order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.OBJ_INTERFACE
{
    public class BOLTMAPEASY_OBJ_INTERFACE
    {
        // Its own id: 0x30060001 is the bolt map's (BOLTMAP_OBJ_INTERFACE.ID).
        public const uint ID = 0x300A0001;
        /// <summary>
        /// These are aliases of ID and GET_PARAMS, so changing either base constant changes them as
        /// well.
        /// </summary>
        public const uint BASE_MODULE_BOLTMAPEASY = ID;
        public const UInt16 BOLTMAPEASY_ADID_PARAMS = GET_PARAMS;
        public enum MEMBER : ushort { PARAM = GET_PARAMS }

        #region GET
        public const UInt16 GET_PARAMS = 0;
        #endregion

        #region SET
        public const UInt16 SET_PARAMS = 0;
        #endregion

        #region PUSH
        public const UInt16 PUSH_PARAMS = 0;
        #endregion

        /// <summary>
        /// Layout: boltwidth, boltcnt, bordertype as an int, borderboltno_b and smooth, 4 bytes
        /// each.
        /// </summary>
        public class Pack_Params : FObjBase.IPack
        {
            public int boltwidth;
            public int boltcnt;
            public BORDER_TYPE bordertype;
            public int borderboltno_b;
            public int smooth;

            #region IPack 成员

            public byte[] ToBytes()
            {
                List<byte> buffer = new List<byte>();
                buffer.AddRange(BitConverter.GetBytes(boltwidth));
                buffer.AddRange(BitConverter.GetBytes(boltcnt));
                buffer.AddRange(BitConverter.GetBytes((int)bordertype));
                buffer.AddRange(BitConverter.GetBytes(borderboltno_b));
                buffer.AddRange(BitConverter.GetBytes(smooth));

                return buffer.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // A buffer shorter than 20 bytes is rejected before any field is written. Trailing
                // bytes beyond 20 are ignored.
                if (value.Length < 20) return false;
                int offset = 0;
                boltwidth = BitConverter.ToInt32(value, offset);
                offset += 4;
                boltcnt = BitConverter.ToInt32(value, offset);
                offset += 4;
                // The cast accepts any integer, including one that matches no named BORDER_TYPE
                // member.
                bordertype = (BORDER_TYPE)BitConverter.ToInt32(value, offset);
                offset += 4;
                borderboltno_b = BitConverter.ToInt32(value, offset);
                offset += 4;
                smooth = BitConverter.ToInt32(value, offset);
                offset += 4;

                return true;
            }

            #endregion
        }
    }
}
