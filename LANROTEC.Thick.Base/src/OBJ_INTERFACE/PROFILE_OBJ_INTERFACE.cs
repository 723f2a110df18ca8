/*
 * Defines the profile object's member and function numbers and two string packs. Strings are
 * converted with Misc.Converter and written as an Int32 byte length followed by the bytes.
 * Pack_StringList repeats this for each entry after a leading count, and Pack_String holds a
 * single value that is written as length 0 when null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LANROTEC.Thick.Base.OBJ_INTERFACE
{
    public class PROFILE_OBJ_INTERFACE
    {
        //ID号(序列化数据的标志)!!!注意添加id后需要在OBJ_INTERFACE_ID中添加对应，给个描述注释
        public const UInt32 ID = 806420481;

        //对应原OBJ中的ProtocalIds.
        public const UInt16 GET_PARAMS = 0;
        public const UInt16 SET_PARAMS = 0;
        public const UInt16 PUSH_PARAMS = 0;
        /// <summary>
        /// Call function numbers (GETLIST 0, DEL 1, READ 2) are kept apart from member numbers,
        /// which is why CALL_GETLIST and GET_PARAMS can both be 0.
        /// </summary>
        public const UInt16 CALL_GETLIST = 0;
        public const UInt16 CALL_DEL = 1;
        public const UInt16 CALL_READ = 2;
        public enum MEMBERID_ENUM : ushort { PARAM = GET_PARAMS }
        public enum FUNCID_ENUM : ushort { GETLIST = CALL_GETLIST, DEL = CALL_DEL, READ = CALL_READ }


        public class Pack_StringList : FObjBase.IPack
        {
            public List<String> list;
            public byte[] ToBytes()
            {
                List<byte> arr = new List<byte>();
                // list must be non-null. Each prefix is the length of the converted byte data, not
                // the number of characters.
                arr.AddRange(BitConverter.GetBytes(list.Count()));
                for (int i = 0; i < list.Count(); i++)
                {
                    var data = Misc.Converter.StringToBytes(list[i]);
                    arr.AddRange(BitConverter.GetBytes(data.Count()));
                    arr.AddRange(data);
                }
                return arr.ToArray();

            }
            public bool TryParse(byte[] value)
            {
                int minLen = 4;
                if (value.Length < minLen) return false;
                int index = 0;
                int cnt = BitConverter.ToInt32(value, index); index += 4;
                // Every entry needs at least its 4-byte length prefix, so the count is limited to
                // (Length - 4) / 4 before minLen reserves space for all the prefixes.
                if (cnt < 0 || cnt > (value.Length - minLen) / 4) return false;
                minLen += cnt * 4;
                if (value.Length < minLen) return false;
                if (list == null) list = new List<string>();
                list.Clear();
                for (int i = 0; i < cnt; i++)
                {
                    int lch = BitConverter.ToInt32(value, index); index += 4;
                    // Each length must fit in the bytes not yet reserved. Example: a 20-byte
                    // buffer with count 2 reserves 12 bytes; entries of 3 and then 5 bytes pass
                    // with 8 and then 5 bytes free, ending at exactly 20.
                    if (lch < 0 || lch > value.Length - minLen) return false;
                    minLen += lch;
                    if (value.Length < minLen) return false;
                    var str = Misc.Converter.BytesToString(value, index, lch); index += lch;
                    list.Add(str);
                }
                return true;
            }
        }

        public class Pack_String
        {
            public String data;
            public byte[] ToBytes()
            {
                // A null data is written as a length of 0 with no bytes after it.
                List<byte> arr = new List<byte>();
                if (data != null)
                {
                    var d = Misc.Converter.StringToBytes(data);
                    arr.AddRange(BitConverter.GetBytes(d.Length));
                    arr.AddRange(d);
                }
                else
                {
                    arr.AddRange(BitConverter.GetBytes(0));
                }
                return arr.ToArray();

            }
            /// <summary>
            /// Reads the length prefix at offset 0 of value and the text right after it. A length
            /// of zero gives null, so a null data reads back as null.
            /// </summary>
            public bool TryParse(byte[] value, int index, int count)
            {
                int minLen = 4;
                if (value.Length < minLen) return false;
                int idx = 0;
                int cnt = BitConverter.ToInt32(value, idx); idx += 4;
                if (cnt > value.Length - minLen) return false;
                minLen += cnt;
                if (value.Length < minLen) return false;
                if (cnt > 0)
                {
                    data = Misc.Converter.BytesToString(value, idx, cnt);
                    idx += cnt;
                }
                else
                {
                    data = null;
                }
                return true;
            }
            public bool TryParse(byte[] value)
            {
                return TryParse(value, 0, value.Length);
            }
        }
    }
}
