/*
 * Defines call codes 14 to 17 for the snapshot object and two payloads, a count-prefixed list of
 * int32 values and a single int32. Both use BitConverter in machine byte order, and each TryParse
 * reads fields in the same order its ToBytes writes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LANROTEC.FeedbackRenZiJia.OBJ_INTERFACE
{
    public class SNAPSHOT_OBJ_INTERFACE
    {
        public const UInt16 CALL_GET_SNAPSHOT = 14;
        public const UInt16 CALL_SET_SNAPSHOT = 15;
        public const UInt16 CALL_DEL_SNAPSHOT = 16;
        public const UInt16 CALL_GET_SNAPSHOT_LIST = 17;
        /// <summary>
        /// The names SnapShotBufServiceClient uses for these codes.
        /// </summary>
        public enum head : ushort
        {
            GetMemIdx = CALL_GET_SNAPSHOT, SetMemIdx = CALL_SET_SNAPSHOT, DelMemIdx = CALL_DEL_SNAPSHOT, GetListMemIdx = CALL_GET_SNAPSHOT_LIST
        }



        #region 数据类定义
        public class Pack_IntList : FObjBase.IPack
        {
            public List<int> list;

            public byte[] ToBytes()
            {
                // A null list is written as a zero count, so it reads back as an empty list rather
                // than as null.
                List<byte> ret = new List<byte>();
                if (list != null)
                {
                    ret.AddRange(BitConverter.GetBytes(list.Count()));
                    for (int i = 0; i < list.Count(); ++i)
                    {
                        ret.AddRange(BitConverter.GetBytes(list[i]));
                    }
                }
                else
                {
                    ret.AddRange(BitConverter.GetBytes(0));
                }

                return ret.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                int min_len = 4;
                if (value.Length < min_len) return false;
                int i = 0;
                int cnt = BitConverter.ToInt32(value, i);
                i += 4;
                // Rejects negative counts and input that is too short, computing cnt × 4 in long
                // so a large count cannot overflow. On failure the existing list is left as it
                // was.
                if (cnt < 0 || value.Length < min_len + (long)cnt * 4) return false;
                min_len += cnt * 4;
                // Reuses and clears an existing list instead of replacing it, so a caller who
                // already holds that list sees the new contents.
                if (list == null) list = new List<Int32>();
                list.Clear();
                for (int j = 0; j < cnt; ++j)
                {
                    list.Add(BitConverter.ToInt32(value, i));
                    i += 4;
                }

                return true;
            }
        }


        public class Pack_Int : FObjBase.IPack
        {
            public int num;

            public byte[] ToBytes()
            {
                // Writes 4 bytes, the int32 num. TryParse ignores any bytes past the first four.
                List<byte> ret = new List<byte>();
                ret.AddRange(BitConverter.GetBytes(num));
                return ret.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                if (value.Length < 4) return false;
                int index = 0;
                this.num = BitConverter.ToInt32(value, index);
                index += 4;

                return true;
            }
        }
        #endregion
    }
}
