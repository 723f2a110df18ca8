/*
 * Defines the wire format for one remote object's bolt-layout parameters: an object ID, member
 * numbers, and two packs that turn their fields into bytes and back. Pack_Params carries four
 * integers followed by a count-prefixed array of Pack_CustomBolt entries, and each entry is two
 * integers. All integers go through BitConverter, so they use the host's byte order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FObjBase;

namespace LANROTEC.Thick.Base.OBJ_INTERFACE
{
    public class BOLTCREATEINFO_OBJ_INTERFACE
    {
        public const uint ID = 805634049;

        /// <summary>
        /// Get, set and push numbers belong to separate kinds of call, so all three can be 0
        /// without clashing.
        /// </summary>
        public const ushort GET_PARAMS = 0;

        public const ushort SET_PARAMS = 0;

        public const ushort PUSH_PARAMS = 0;

        /// <summary>
        /// One custom bolt entry, 8 bytes on the wire: no, then position.
        /// </summary>
        public class Pack_CustomBolt : IPack
        {
            public int no;
            public int position;

            public byte[] ToBytes()
            {
                List<byte> buff = new List<byte>();

                buff.AddRange(BitConverter.GetBytes(no));
                buff.AddRange(BitConverter.GetBytes(position));

                return buff.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                return this.TryParse(value, 0);
            }

            public bool TryParse(byte[] value, int index)
            {
                // Needs 8 bytes from index; for example, a 20-byte buffer read at index 16 has
                // only 4 bytes left and fails.
                if (value.Length - index < 8)
                    return false;

                int idx = index;

                no = BitConverter.ToInt32(value, idx);
                idx += 4;
                position = BitConverter.ToInt32(value, idx);
                idx += 4;
                return true;
            }
        }

        public class Pack_Params : IPack
        {
            public int poslength;
            public int boltwidth;
            public int boltNo1st;
            public int boltCnt;
            public Pack_CustomBolt[] custom;

            public byte[] ToBytes()
            {
                List<byte> buff = new List<byte>();

                buff.AddRange(BitConverter.GetBytes(poslength));
                buff.AddRange(BitConverter.GetBytes(boltwidth));
                buff.AddRange(BitConverter.GetBytes(boltNo1st));
                buff.AddRange(BitConverter.GetBytes(boltCnt));
                // A null array is written as a count of 0, so it parses back as an empty array
                // rather than null.
                if (custom != null)
                {
                    buff.AddRange(BitConverter.GetBytes(custom.Length));
                    for (int i = 0; i < custom.Length; i++)
                        buff.AddRange(custom[i].ToBytes());
                }
                else
                {
                    int i = 0;
                    buff.AddRange(BitConverter.GetBytes(i));
                }
                return buff.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // 20 bytes is the smallest valid message: the four fields plus the entry count.
                if (value.Length < 20)
                    return false;

                int idx = 0;

                poslength = BitConverter.ToInt32(value, idx);
                idx += 4;

                boltwidth = BitConverter.ToInt32(value, idx);
                idx += 4;

                boltNo1st = BitConverter.ToInt32(value, idx);
                idx += 4;

                boltCnt = BitConverter.ToInt32(value, idx);
                idx += 4;

                int len = BitConverter.ToInt32(value, idx);
                idx += 4;

                // The count must be non-negative and fit in the remaining bytes at 8 per entry;
                // for example, a 36-byte message leaves 16 bytes after the header, which allows at
                // most 2 entries. This check gives each entry its 8 bytes, so the per-entry
                // TryParse result is not tested.
                if (len < 0 || len > (value.Length - idx) / 8)
                    return false;

                custom = new Pack_CustomBolt[len];
                for (int i = 0; i < len; i++)
                {
                    custom[i] = new Pack_CustomBolt();
                    custom[i].TryParse(value, idx);
                    idx += 8;
                }
                return true;
            }
        }
    }
}
