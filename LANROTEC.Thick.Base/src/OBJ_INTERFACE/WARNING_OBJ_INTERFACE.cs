/*
 * Defines the message numbers and layouts for a remote warning object: its parameters, its list of
 * past warning reasons, and the current warning. Pack_Params writes two ints, two one-byte bools
 * and two count-prefixed int lists. Pack_ReasonList writes a count followed by
 * LanrotecData_WarningHistory records, and each record reports its own byte size as it is parsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FObjBase;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.OBJ_INTERFACE
{
    public class WARNING_OBJ_INTERFACE
    {
        public const uint ID = 805830657;

        public const ushort GET_PARAMS = 0;
        public const ushort GET_REASONLIST = 1;
        public const ushort GET_CURR = 2;

        /// <summary>
        /// Call numbers are separate from get, set and push numbers, so DO_RESET and GET_PARAMS can
        /// both be 0.
        /// </summary>
        public const ushort DO_RESET = 0;
        public const ushort DO_ADD = 1;
        public const ushort DO_QUIET = 2;

        public const ushort SET_PARAMS = 0;

        public const ushort PUSH_PARAMS = 0;
        public const ushort PUSH_REASONLIST = 1;
        public const ushort PUSH_CURR = 2;

        // The clients' names for the same member and call numbers.
        public enum MEMBER : ushort { PARAM = GET_PARAMS, REASONLIST = GET_REASONLIST, CURR = GET_CURR }
        public enum FUNCS : ushort { RESET = DO_RESET, ADD = DO_ADD, QUIET = DO_QUIET }

        public class Pack_Params : IPack
        {
            public int outIdxOfWarning;
            public int duration;
            public bool enable;
            public bool enSave;
            public int[] whitelist;
            public int[] blacklist;

            public byte[] ToBytes()
            {
                List<byte> buff = new List<byte>();

                buff.AddRange(BitConverter.GetBytes(outIdxOfWarning));
                buff.AddRange(BitConverter.GetBytes(duration));
                buff.AddRange(BitConverter.GetBytes(enable));
                buff.AddRange(BitConverter.GetBytes(enSave));

                // A null list is sent as count 0, so the receiving side parses it as an empty
                // array.
                if (whitelist != null)
                {
                    buff.AddRange(BitConverter.GetBytes(whitelist.Length));
                    for (int i = 0; i < whitelist.Length; i++)
                        buff.AddRange(BitConverter.GetBytes(whitelist[i]));
                }
                else
                {
                    int len = 0;
                    buff.AddRange(BitConverter.GetBytes(len));
                }

                if (blacklist != null)
                {
                    buff.AddRange(BitConverter.GetBytes(blacklist.Length));
                    for (int i = 0; i < blacklist.Length; i++)
                        buff.AddRange(BitConverter.GetBytes(blacklist[i]));
                }
                else
                {
                    int len = 0;
                    buff.AddRange(BitConverter.GetBytes(len));
                }
                return buff.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // 18 bytes is the smallest valid message: 4 + 4 + 1 + 1 for the fixed fields, plus
                // a 4-byte count for each list.
                if (value.Length < 18)
                    return false;

                int idx = 0;

                outIdxOfWarning = BitConverter.ToInt32(value, idx);
                idx += 4;

                duration = BitConverter.ToInt32(value, idx);
                idx += 4;

                enable = BitConverter.ToBoolean(value, idx);
                idx += 1;

                enSave = BitConverter.ToBoolean(value, idx);
                idx += 1;

                int len = BitConverter.ToInt32(value, idx);
                idx += 4;

                // The extra 4 subtracted keeps room for the blacklist count that follows. For
                // example, a 26-byte message has idx 14 here, so (26 - 14 - 4) / 4 allows at most
                // 2 whitelist entries and still leaves 4 bytes for the blacklist count.
                if (len < 0 || len > (value.Length - idx - 4) / 4)
                    return false;

                whitelist = new int[len];
                for (int i = 0; i < len; i++)
                {
                    whitelist[i] = BitConverter.ToInt32(value, idx);
                    idx += 4;
                }

                len = BitConverter.ToInt32(value, idx);
                idx += 4;

                // Nothing follows the blacklist, so no room is reserved here.
                if (len < 0 || len > (value.Length - idx) / 4)
                    return false;

                blacklist = new int[len];
                for (int i = 0; i < len; i++)
                {
                    blacklist[i] = BitConverter.ToInt32(value, idx);
                    idx += 4;
                }

                return true;
            }
        }

        public class Pack_ReasonList : IPack
        {
            public LanrotecData_WarningHistory[] list;

            public byte[] ToBytes()
            {
                List<byte> buff = new List<byte>();

                if (list != null)
                {
                    buff.AddRange(BitConverter.GetBytes(list.Length));
                    for (int i = 0; i < list.Length; i++)
                        buff.AddRange(list[i].ToBytes());
                }
                else
                {
                    int len = 0;
                    buff.AddRange(BitConverter.GetBytes(len));
                }

                return buff.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                if (value.Length < 4)
                    return false;

                int idx = 0;

                int len = BitConverter.ToInt32(value, idx);
                idx += 4;

                // This bound allows at most one record per remaining byte; the real record sizes
                // are checked as each record is parsed.
                if (len < 0 || len > value.Length - idx)
                    return false;

                list = new LanrotecData_WarningHistory[len];
                for (int i = 0; i < len; i++)
                {
                    list[i] = new LanrotecData_WarningHistory();
                    int s;
                    // Each record returns the number of bytes it consumed in s, which moves idx to
                    // the next record. A failed record ends the parse with false and leaves list
                    // only partly filled.
                    if (!list[i].TryParse(value, idx, out s)) return false;
                    idx += s;
                }
                return true;
            }
        }
    }
}
