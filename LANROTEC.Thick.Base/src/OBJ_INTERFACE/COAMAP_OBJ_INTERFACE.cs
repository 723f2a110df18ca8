/*
 * Provides two packet classes for text. Pack_StringList sends a count of strings followed by each
 * string as an Int32 byte length and its bytes. Pack_String sends one such length-prefixed string.
 * Both convert text through Misc.Converter and check each length against the buffer before
 * reading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Misc;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.OBJ_INTERFACE
{
    public class Pack_StringList
    {
        public List<string> list;

        public byte[] ToBytes()
        {
            List<byte> ret = new List<byte>();

            // list must be non-null. Each string is written as its converted byte length followed
            // by those bytes, so the reader can step from one string to the next.
            ret.AddRange(BitConverter.GetBytes(list.Count()));
            for (int i = 0; i < list.Count(); i++ )
            {
                byte[] bytes = Misc.Converter.StringToBytes(list[i]);
                ret.AddRange(BitConverter.GetBytes(bytes.Count()));
                ret.AddRange(bytes);
            }

            return ret.ToArray();
        }

        public bool TryParse(byte[] value)
        {
            int len = 4;
            // 最小长度
            if (value.Length < len)
                return false;

            int index = 0;
            int icnt = BitConverter.ToInt32(value, index);
            index += 4;
            // Each string needs at least its 4-byte length prefix, so more strings than (Length -
            // 4) / 4 cannot fit. From here on, len tracks how many bytes the list needs so far.
            if (icnt > (value.Length - index) / 4)
                return false;
            len += icnt * 4;

            if (value.Length < len)
                return false;

            // The existing list instance is reused and emptied. If a later string fails, the
            // method returns false and the strings parsed before it stay in the list.
            if (list == null)
                list = new List<string>();
            list.Clear();
            for (int i = 0; i < icnt; i++)
            {
                int str1Len = BitConverter.ToInt32(value, index);
                index += 4;
                // Rejects negative lengths and lengths larger than the bytes not yet accounted for
                // in len.
                if (str1Len < 0 || value.Length - len < str1Len)
                    return false;
                len += str1Len;
                if (value.Length < len)
                    return false;

                string str = Misc.Converter.BytesToString(value, index, str1Len);
                index += str1Len;
                list.Add(str);
            }

            return true;
        }
    }
    public class Pack_String
    {
        public string data;

        public byte[] ToBytes()
        {
            List<byte> ret = new List<byte>();

            if (data != null)
            {
                byte[] bytes = Misc.Converter.StringToBytes(data);
                ret.AddRange(BitConverter.GetBytes(bytes.Length));
                ret.AddRange(bytes);
            }
            else
            {
                ret.AddRange(BitConverter.GetBytes(0));
            }

            return ret.ToArray();
        }
        /// <summary>
        /// Reads one length-prefixed string starting at index. A length of 0 or less yields null,
        /// matching how ToBytes writes a null string as length 0.
        /// </summary>
        public bool TryParse(byte[] value, int index, int count)
        {
            int len = 4;
            int start = index;
            // 最小长度
            if (start < 0 || value.Length < start + len)
                return false;

            int index1 = start;


            int strLen = BitConverter.ToInt32(value, index1);
            index1 += 4;
            // The string must fit in the bytes after the 4-byte prefix. With a 9-byte buffer and
            // start 0, a length of 5 fits exactly and a length of 6 fails.
            if (strLen > value.Length - start - len)
                return false;
            len += strLen;

            if (value.Length < start + len)
                return false;

            if (strLen <= 0)
                data = null;
            else
            {
                data = Misc.Converter.BytesToString(value, index1, strLen);
                index1 += strLen;
            }

            return true;
        }
        public bool TryParse(byte[] value)
        {
            return TryParse(value, 0, value.Length);
        }
    }
}
