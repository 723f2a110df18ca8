/*
 * Defines the command ids and payload packets for the scan-correction object. GET and PUSH share
 * ids 1–9, and SET reuses 2 and 9 for the enable flag and the valid range. Each packet writes its
 * fields in declaration order with BitConverter and reads them back starting at offset 0. Some
 * TryParse methods first check the buffer length and return false when it is too short.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LANROTEC.Thick.Base.OBJ_INTERFACE
{
    public class SCANCORR_OBJ_INTERFACE
    {
        public const uint ID = 0x220001;

        #region GET
        public const UInt16 GET_PROGRESS = 1;
        public const UInt16 GET_ENABLE = 2;
        public const UInt16 GET_START_PARAMS = 3;
        public const UInt16 GET_GROUP_PARAMS = 4;
        public const UInt16 GET_GROUP0_FORW = 5;
        public const UInt16 GET_GROUP0_BACKW = 6;
        public const UInt16 GET_GROUP1_FORW = 7;
        public const UInt16 GET_GROUP1_BACKW = 8;
        public const UInt16 GET_VALIDRANGE = 9;

        /// <summary>
        /// 5 bytes: a 4-byte progress followed by a 1-byte flag.
        /// </summary>
        public class Pack_GetState : FObjBase.IPack
        {
            public int progress;
            public bool ing;

            #region IPack 成员

            public byte[] ToBytes()
            {
                List<byte> buffer = new List<byte>();
                buffer.AddRange(BitConverter.GetBytes(progress));
                buffer.AddRange(BitConverter.GetBytes(ing));

                return buffer.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                int offset = 0;

                progress = BitConverter.ToInt32(value, offset);
                offset += 4;

                // BitConverter.ToBoolean treats any non-zero byte as true.
                ing = BitConverter.ToBoolean(value, offset);
                offset += 1;

                return true;
            }

            #endregion
        }
        /// <summary>
        /// 8 bytes: begin then end, each copied as-is.
        /// </summary>
        public class Pack_ValidRange : FObjBase.IPack
        {
            public int begin;
            public int end;

            #region IPack 成员

            public byte[] ToBytes()
            {
                List<byte> buffer = new List<byte>();
                buffer.AddRange(BitConverter.GetBytes(begin));
                buffer.AddRange(BitConverter.GetBytes(end));

                return buffer.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // Any buffer under 8 bytes returns false and leaves begin and end unchanged.
                if (value.Length < 8) return false;

                int offset = 0;

                begin = BitConverter.ToInt32(value, offset);
                offset += 4;
                end = BitConverter.ToInt32(value, offset);
                offset += 4;

                return true;
            }

            #endregion
        }

        /// <summary>
        /// 16 bytes: four ints in field order.
        /// </summary>
        public class Pack_StartParams : FObjBase.IPack
        {
            public int scantimer;
            public int smoothfactor;
            public int posofgrid;
            public int poslen;

            #region IPack 成员

            public byte[] ToBytes()
            {
                List<byte> buffer = new List<byte>();
                buffer.AddRange(BitConverter.GetBytes(scantimer));
                buffer.AddRange(BitConverter.GetBytes(smoothfactor));
                buffer.AddRange(BitConverter.GetBytes(posofgrid));
                buffer.AddRange(BitConverter.GetBytes(poslen));

                return buffer.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // A buffer under 16 bytes returns false before any field changes.
                if (value.Length < 16) return false;

                int offset = 0;

                scantimer = BitConverter.ToInt32(value, offset);
                offset += 4;
                smoothfactor = BitConverter.ToInt32(value, offset);
                offset += 4;
                posofgrid = BitConverter.ToInt32(value, offset);
                offset += 4;
                poslen = BitConverter.ToInt32(value, offset);
                offset += 4;

                return true;
            }

            #endregion
        }

        /// <summary>
        /// A single byte, written as 1 for true and 0 for false.
        /// </summary>
        public class Pack_Enable : FObjBase.IPack
        {
            public bool enable;

            #region IPack 成员

            public byte[] ToBytes()
            {
                List<byte> buffer = new List<byte>();
                buffer.AddRange(BitConverter.GetBytes(enable));

                return buffer.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                int offset = 0;

                enable = BitConverter.ToBoolean(value, offset);
                offset++;

                return true;
            }

            #endregion
        }

        /// <summary>
        /// Variable length: a 4-byte count followed by that many 4-byte ints, so n values take 4 +
        /// 4n bytes. ToBytes needs data to be non-null.
        /// </summary>
        public class Pack_Data : FObjBase.IPack
        {
            public List<int> data;

            #region IPack 成员

            public byte[] ToBytes()
            {
                List<byte> buffer = new List<byte>();
                buffer.AddRange(BitConverter.GetBytes(data.Count()));

                for (int i = 0; i < data.Count(); ++i)
                {
                    buffer.AddRange(BitConverter.GetBytes(data[i]));
                }

                return buffer.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                int len = 4;

                if (value.Length < len) return false;

                int offset = 0;

                int count = BitConverter.ToInt32(value, offset);
                offset += 4;

                // Dividing the remaining bytes by 4 bounds count without overflow. Example: 14
                // bytes gives (14 - 4) / 4 = 2, so a count of 3 returns false, while a count of 2
                // reads ints at offsets 4 and 8.
                if (count < 0 || (value.Length - len) / 4 < count) return false;

                // An existing list is kept and the parsed values are appended to it. Only a null
                // list is replaced with a new one.
                if (data == null)
                    data = new List<int>();

                for (int i = 0; i < count; ++i)
                {
                    data.Add(BitConverter.ToInt32(value, offset));
                    offset += 4;
                }

                return true;
            }

            #endregion
        }

        /// <summary>
        /// Two ints, avgad0 then avgad1, 8 bytes in total.
        /// </summary>
        public class Pack_GroupParams : FObjBase.IPack
        {
            public int avgad0;
            public int avgad1;

            #region IPack 成员

            public byte[] ToBytes()
            {
                List<byte> buffer = new List<byte>();

                buffer.AddRange(BitConverter.GetBytes(avgad0));
                buffer.AddRange(BitConverter.GetBytes(avgad1));

                return buffer.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                if (value.Length < 8) return false;

                int offset = 0;

                avgad0 = BitConverter.ToInt32(value, offset);
                offset += 4;
                avgad1 = BitConverter.ToInt32(value, offset);
                offset += 4;

                return true;
            }

            #endregion
        }
        #endregion

        #region SET
        /// <summary>
        /// Each SET id equals the GET id of the same setting: 2 for enable and 9 for the valid
        /// range.
        /// </summary>
        public const UInt16 SET_ENABLE = 2;
        public const UInt16 SET_VALIDRANGE = 9;
        #endregion

        #region CALL
        /// <summary>
        /// CALL ids 1–3 use the same numbers as GET_PROGRESS through GET_START_PARAMS.
        /// </summary>
        public const UInt16 CALL_START = 1;
        public const UInt16 CALL_CLEAR = 2;
        public const UInt16 CALL_SMOOTH = 3;

        /// <summary>
        /// 12 bytes: scantimer, smoothfactor and groupindex. It shares its first two fields with
        /// Pack_StartParams but carries a group index where that packet has the two position
        /// fields.
        /// </summary>
        public class Pack_CallStart : FObjBase.IPack
        {
            public int scantimer;
            public int smoothfactor;
            public int groupindex;

            #region IPack 成员

            public byte[] ToBytes()
            {
                List<byte> buffer = new List<byte>();

                buffer.AddRange(BitConverter.GetBytes(scantimer));
                buffer.AddRange(BitConverter.GetBytes(smoothfactor));
                buffer.AddRange(BitConverter.GetBytes(groupindex));

                return buffer.ToArray();
            }

            /// <summary>
            /// Reads three ints from offsets 0, 4 and 8. Any bytes after those are ignored.
            /// </summary>
            public bool TryParse(byte[] value)
            {
                int offset = 0;

                scantimer = BitConverter.ToInt32(value, offset);
                offset += 4;
                smoothfactor = BitConverter.ToInt32(value, offset);
                offset += 4;
                groupindex = BitConverter.ToInt32(value, offset);
                offset += 4;

                return true;
            }

            #endregion
        }
        #endregion

        #region PUSH
        /// <summary>
        /// Each PUSH id mirrors a GET id one for one, from 1 through 9.
        /// </summary>
        public const UInt16 PUSH_PROGRESS = 1;
        public const UInt16 PUSH_ENABLE = 2;
        public const UInt16 PUSH_START_PARAMS = 3;
        public const UInt16 PUSH_GROUP_PARAMS = 4;
        public const UInt16 PUSH_GROUP0_FORW = 5;
        public const UInt16 PUSH_GROUP0_BACKW = 6;
        public const UInt16 PUSH_GROUP1_FORW = 7;
        public const UInt16 PUSH_GROUP1_BACKW = 8;
        public const UInt16 PUSH_VALIDRANGE = 9;
        #endregion

    }
}
