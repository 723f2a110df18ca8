/*
 * Declares the ids and packets for the warning object. Pack_Params carries warning settings plus
 * two variable-length int lists. Pack_ReasonList carries an array of LanrotecData_WarningHistory
 * records, and each record's TryParse reports how many bytes it used. GET and PUSH share ids 0–2,
 * SET covers only the parameters, and CALL has its own ids 0–2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LANROTEC.Thick.Base.OBJ_INTERFACE
{
    public class WARNING_OBJ_INTERFACE
    {
        public const uint ID = 0x30080001;

        #region GET
        public const UInt16 GET_PARAMS = 0;
        public const UInt16 GET_REASONLIST = 1;
        public const UInt16 GET_CURR = 2;

        /// <summary>
        /// Layout: outIdxOfWarning and duration (4 bytes each), enable and enSave (1 byte each),
        /// then a 4-byte white-list count and its ints, then a 4-byte black-list count and its
        /// ints. With both lists empty the packet is 18 bytes. ToBytes needs both arrays to be
        /// non-null.
        /// </summary>
        public class Pack_Params : FObjBase.IPack
        {
            public int outIdxOfWarning;
            public int duration;
            public bool enable;
            public bool enSave;

            public int[] whitelist;
            public int[] blacklist;

            #region IPack 成员

            public byte[] ToBytes()
            {
                List<byte> buffer = new List<byte>();

                buffer.AddRange(BitConverter.GetBytes(outIdxOfWarning));
                buffer.AddRange(BitConverter.GetBytes(duration));
                buffer.AddRange(BitConverter.GetBytes(enable));
                buffer.AddRange(BitConverter.GetBytes(enSave));

                buffer.AddRange(BitConverter.GetBytes(whitelist.Count()));

                for (int i = 0; i < whitelist.Count(); ++i)
                {
                    buffer.AddRange(BitConverter.GetBytes(whitelist[i]));
                }

                buffer.AddRange(BitConverter.GetBytes(blacklist.Count()));

                for (int i = 0; i < blacklist.Count(); ++i)
                {
                    buffer.AddRange(BitConverter.GetBytes(blacklist[i]));
                }

                return buffer.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                if (value.Length < 18) return false;

                int offset = 0;

                outIdxOfWarning = BitConverter.ToInt32(value, offset);
                offset += 4;
                duration = BitConverter.ToInt32(value, offset);
                offset += 4;
                enable = BitConverter.ToBoolean(value, offset);
                offset++;
                enSave = BitConverter.ToBoolean(value, offset);
                offset++;

                int countOfWhiteList = BitConverter.ToInt32(value, offset);
                offset += 4;

                // Checks that the white-list ints and both counts fit, computing in long so count
                // * 4 cannot overflow. Example: a count of 2 needs at least 18 + 8 = 26 bytes,
                // which also covers the black-list count read at offset 22.
                if (countOfWhiteList < 0 || value.Length < 18 + (long)countOfWhiteList * 4) return false;

                // Fields assigned before a later failing check keep their new values, so a false
                // return can leave the packet partly updated.
                whitelist = new int[countOfWhiteList];

                for (int i = 0; i < countOfWhiteList; ++i)
                {
                    whitelist[i] = BitConverter.ToInt32(value, offset);
                    offset += 4;
                }

                int countOfBlacklist = BitConverter.ToInt32(value, offset);
                offset += 4;

                // The same check with both lists counted. For example, 2 white and 3 black entries
                // need 18 + 20 = 38 bytes.
                if (countOfBlacklist < 0 || value.Length < 18 + ((long)countOfWhiteList + countOfBlacklist) * 4) return false;

                blacklist = new int[countOfBlacklist];

                for (int i = 0; i < countOfBlacklist; ++i)
                {
                    blacklist[i] = BitConverter.ToInt32(value, offset);
                    offset += 4;
                }

                return true;

            }

            #endregion
        }

        /// <summary>
        /// A 4-byte count followed by that many warning-history records, each encoded by its own
        /// ToBytes.
        /// </summary>
        public class Pack_ReasonList : FObjBase.IPack
        {
            public Common.LanrotecData_WarningHistory[] list;

            #region IPack 成员

            public byte[] ToBytes()
            {
                List<byte> buffer = new List<byte>();

                buffer.AddRange(BitConverter.GetBytes(list.Count()));

                for (int i = 0; i < list.Count(); ++i)
                {
                    buffer.AddRange(list[i].ToBytes());
                }

                return buffer.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                int size = 4;

                if (value.Length < size) return false;

                int offset = 0;

                int count = BitConverter.ToInt32(value, offset);
                offset += 4;

                // Dividing by 14 caps count at the number of 14-byte records that could fit, so
                // impossible counts are rejected before the array is allocated.
                if (count < 0 || (value.Length - size) / 14 < count) return false;

                list = new Common.LanrotecData_WarningHistory[count];

                for (int i = 0; i < count; ++i)
                {
                    list[i] = new Common.LanrotecData_WarningHistory();

                    int s;
                    // s is the byte count this record reports using, and offset advances by it so
                    // the next record starts right after. Any record that fails makes the whole
                    // parse return false.
                    if (!list[i].TryParse(value, offset, out s)) return false;
                    offset += s;
                }

                return true;
            }

            #endregion
        }


        #endregion

        #region SET
        public const UInt16 SET_PARAMS = 0;
        #endregion

        #region CALL
        public const UInt16 CALL_RESET = 0;
        public const UInt16 CALL_ADD = 1;
        public const UInt16 CALL_QUIET = 2;
        #endregion

        #region PUSH
        /// <summary>
        /// Each PUSH id matches a GET id from 0 through 2.
        /// </summary>
        public const UInt16 PUSH_PARAMS = 0;
        public const UInt16 PUSH_REASONLIST = 1;
        public const UInt16 PUSH_CURR = 2;
        #endregion
    }
}
