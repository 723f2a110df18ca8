/*
 * Defines the message numbers and byte layouts for a remote scan-correction object that runs
 * correction scans for two groups and keeps forward and backward data per group. Getters and
 * pushes share one number per member, and the nested MEMBER and FUNC enums reuse those numbers.
 * Calls are numbered separately, so CALL_START and GET_PROGRESS can both be 1 without conflict.
 * Each pack writes its fields in declaration order with BitConverter and reads them back in the
 * same order. A parse fails only when there are too few bytes, and bytes past the expected length
 * are ignored.
 */
using FObjBase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LANROTEC.Thick.Base.OBJ_INTERFACE
{
    public class SCANCORR_OBJ_INTERFACE
    {
        public const uint ID = 2228225;
        /// <summary>
        /// Each GET number equals its PUSH number below, so a pushed payload has the same layout as
        /// the reply to the matching get.
        /// </summary>
        public const ushort GET_PROGRESS = 1;
        public const ushort GET_ENABLE = 2;
        public const ushort GET_STARTPARAMS = 3;
        public const ushort GET_GROUPPARAMS = 4;
        public const ushort GET_GROUP0_FORW = 5;
        public const ushort GET_GROUP0_BACKW = 6;
        public const ushort GET_GROUP1_FORW = 7;
        public const ushort GET_GROUP1_BACKW = 8;
        public const ushort GET_VALIDRANGE = 9;

        public const ushort CALL_START = 1;
        public const ushort CALL_CLEAR = 2;
        public const ushort CALL_SMOOTH = 3;

        /// <summary>
        /// Set numbers reuse the get numbers of the members they write, so the bytes from
        /// GET_ENABLE are valid input for SET_ENABLE.
        /// </summary>
        public const ushort SET_ENABLE = 2;
        public const ushort SET_VALIDRANGE = 9;

        public const ushort PUSH_GROUPPARAMS = 4;
        public const ushort PUSH_GROUP0_FORW = 5;
        public const ushort PUSH_GROUP0_BACKW = 6;
        public const ushort PUSH_GROUP1_FORW = 7;
        public const ushort PUSH_GROUP1_BACKW = 8;

        public const ushort PUSH_PROGRESS = 1;
        public const ushort PUSH_STARTPARAMS = 3;
        public const ushort PUSH_ENABLE = 2;
        public const ushort PUSH_VALIDRANGE = 9;

        // The client's names for the same member and call numbers.
        public enum MEMBER : ushort
        {
            STATE = GET_PROGRESS, ENABLE = GET_ENABLE, PARAMS = GET_STARTPARAMS, GROUPINFO0 = GET_GROUPPARAMS,
            MAP0_FORW = GET_GROUP0_FORW, MAP0_BACKW = GET_GROUP0_BACKW, MAP1_FORW = GET_GROUP1_FORW, MAP1_BACKW = GET_GROUP1_BACKW,
            VALIDRANGE = GET_VALIDRANGE
        }
        public enum FUNC : ushort { START = CALL_START, CLEAR = CALL_CLEAR, SMOOTHGROUP = CALL_SMOOTH }



        /// <summary>
        /// Arguments of CALL_START, 12 bytes in all. The server also parses CALL_SMOOTH payloads
        /// with this layout.
        /// </summary>
        public class Pack_CallStart : IPack
        {
            public int groupindex;
            public int scantimer;
            public int smoothfactor;

            public byte[] ToBytes()
            {
                List<byte> buff = new List<byte>();

                buff.AddRange(BitConverter.GetBytes(groupindex));
                buff.AddRange(BitConverter.GetBytes(scantimer));
                buff.AddRange(BitConverter.GetBytes(smoothfactor));

                return buff.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                return TryParse(value, 0);
            }

            public bool TryParse(byte[] value, int index)
            {
                // Fails unless 12 bytes remain from index; the fields are then read in the order
                // ToBytes wrote them.
                if (value.Length - index < 12)
                    return false;

                int idx = index;

                groupindex = BitConverter.ToInt32(value, idx);
                idx += 4;

                scantimer = BitConverter.ToInt32(value, idx);
                idx += 4;

                smoothfactor = BitConverter.ToInt32(value, idx);
                idx += 4;

                return true;
            }

        }


        /// <summary>
        /// Progress report: a 4-byte int followed by a 1-byte bool, 5 bytes in all.
        /// </summary>
        public class Pack_GetState : IPack
        {
            public int progress;
            public bool ing;

            public byte[] ToBytes()
            {
                List<byte> buff = new List<byte>();

                buff.AddRange(BitConverter.GetBytes(progress));
                buff.AddRange(BitConverter.GetBytes(ing));

                return buff.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                return TryParse(value, 0);
            }

            public bool TryParse(byte[] value, int index)
            {
                if (value.Length - index < 5)
                    return false;

                int idx = index;

                progress = BitConverter.ToInt32(value, idx);
                idx += 4;

                // ToBoolean reads any nonzero byte as true.
                ing = BitConverter.ToBoolean(value, idx);
                idx += 1;

                return true;
            }

        }

        /// <summary>
        /// A single bool, 1 byte on the wire.
        /// </summary>
        public class Pack_Enable : IPack
        {
            public bool enable;

            public byte[] ToBytes()
            {
                List<byte> buff = new List<byte>();

                buff.AddRange(BitConverter.GetBytes(enable));

                return buff.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                return TryParse(value, 0);
            }

            public bool TryParse(byte[] value, int index)
            {
                if (value.Length - index < 1)
                    return false;

                int idx = index;

                enable = BitConverter.ToBoolean(value, idx);
                idx += 1;

                return true;
            }

        }

        /// <summary>
        /// Start parameters, 16 bytes: scan timer, smooth factor, position of grid, then position
        /// length.
        /// </summary>
        public class Pack_StartParams : IPack
        {
            public int scantimer;
            public int smoothfactor;
            public int posofgrid;
            public int poslen;

            public byte[] ToBytes()
            {
                List<byte> buff = new List<byte>();

                buff.AddRange(BitConverter.GetBytes(scantimer));
                buff.AddRange(BitConverter.GetBytes(smoothfactor));
                buff.AddRange(BitConverter.GetBytes(posofgrid));
                buff.AddRange(BitConverter.GetBytes(poslen));

                return buff.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                return TryParse(value, 0);
            }

            public bool TryParse(byte[] value, int index)
            {
                if (value.Length - index < 16)
                    return false;

                int idx = index;

                scantimer = BitConverter.ToInt32(value, idx);
                idx += 4;

                smoothfactor = BitConverter.ToInt32(value, idx);
                idx += 4;

                posofgrid = BitConverter.ToInt32(value, idx);
                idx += 4;
                poslen = BitConverter.ToInt32(value, idx);
                idx += 4;

                return true;
            }

        }

        /// <summary>
        /// The average AD value of both groups in one 8-byte message, with group 0 first.
        /// </summary>
        public class Pack_GroupParams : IPack
        {
            public int avgad0;
            public int avgad1;

            public byte[] ToBytes()
            {
                List<byte> buff = new List<byte>();

                buff.AddRange(BitConverter.GetBytes(avgad0));
                buff.AddRange(BitConverter.GetBytes(avgad1));

                return buff.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                return TryParse(value, 0);
            }

            public bool TryParse(byte[] value, int index)
            {
                if (value.Length - index < 8)
                    return false;

                int idx = index;

                avgad0 = BitConverter.ToInt32(value, idx);
                idx += 4;

                avgad1 = BitConverter.ToInt32(value, idx);
                idx += 4;

                return true;
            }

        }

        /// <summary>
        /// A count-prefixed list of ints taking 4 + 4 × n bytes. Unlike the other packs it has no
        /// offset overload, so it is always parsed from the start of the buffer.
        /// </summary>
        public class Pack_Data : IPack
        {
            public List<int> data;

            /// <summary>
            /// data must be set before this runs, because its Count is written first.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> buff = new List<byte>();
                buff.AddRange(BitConverter.GetBytes(data.Count));
                for (int i = 0; i < data.Count; i++)
                    buff.AddRange(BitConverter.GetBytes(data[i]));

                return buff.ToArray();
            }


            public bool TryParse(byte[] value)
            {
                if (value.Length < 4)
                    return false;

                int idx = 0;

                int len = 0;
                len = BitConverter.ToInt32(value, idx);
                idx += 4;

                // The count must be non-negative and fit in the remaining bytes at 4 per value.
                // For example, a 12-byte buffer leaves 8 bytes, so a count of 2 passes and a count
                // of 3 fails before any value is read.
                if (len < 0 || len > (value.Length - idx) / 4)
                    return false;

                // Each successful parse creates a new list, replacing any earlier one.
                data = new List<int>();
                for (int i = 0; i < len; i++)
                {
                    data.Add(BitConverter.ToInt32(value, idx));
                    idx += 4;
                }

                return true;
            }

        }

        /// <summary>
        /// Begin and end of the valid range, 8 bytes.
        /// </summary>
        public class Pack_ValidRange : IPack
        {
            public int begin;
            public int end;

            public byte[] ToBytes()
            {
                List<byte> buff = new List<byte>();

                buff.AddRange(BitConverter.GetBytes(begin));
                buff.AddRange(BitConverter.GetBytes(end));

                return buff.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                return TryParse(value, 0);
            }

            public bool TryParse(byte[] value, int index)
            {
                if (value.Length - index < 8)
                    return false;

                int idx = index;

                begin = BitConverter.ToInt32(value, idx);
                idx += 4;

                end = BitConverter.ToInt32(value, idx);
                idx += 4;

                return true;
            }

        }

    }
}
