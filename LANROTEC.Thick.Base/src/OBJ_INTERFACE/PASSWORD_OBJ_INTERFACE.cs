/*
 * Serializes the password list as an Int32 count followed by each Common.PasswordCell's own bytes.
 * The cells set their own sizes, so TryParse advances by the length each cell reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LANROTEC.Thick.Base.OBJ_INTERFACE
{
    public class PASSWORD_OBJ_INTERFACE
    {
        //ID号(序列化数据的标志)!!!注意添加id后需要在OBJ_INTERFACE_ID中添加对应，给个描述注释
        public const UInt32 ID = 806486017;

        //对应原OBJ中的ProtocalIds.
        public const UInt16 GET_PWLIST = 1;

        /// <summary>
        /// GET, SET and PUSH all use 1 for the list member.
        /// </summary>
        public const UInt16 SET_PWLIST = 1;

        public const UInt16 PUSH_PWLIST = 1;
        public enum MEMBERID_ENUM : ushort { LIST = GET_PWLIST }

        public class Pack_List
        {
            public List<Common.PasswordCell> list;
            /// <summary>
            /// list must be non-null; an empty list produces only the 4-byte count 0.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> arr = new List<byte>();
                arr.AddRange(BitConverter.GetBytes(list.Count));
                for (int i = 0; i < list.Count; i++)
                    arr.AddRange(list[i].ToBytes());
                return arr.ToArray();
            }
            public bool TryParse(byte[] value)
            {
                int minLen = 4;
                if (value.Length < minLen) return false;
                int index = 0;
                int cnt = BitConverter.ToInt32(value, index); index += 4;
                // An existing list is cleared and reused rather than replaced, so other references
                // to it see the parsed contents.
                if (list == null) list = new List<Common.PasswordCell>();
                else list.Clear();
                // A count of zero or less gives an empty list. Otherwise the loop ends early only
                // when a cell's TryParse returns false, and the cells added before that stay in
                // list.
                for (int i = 0; i < cnt; i++)
                {
                    int count;
                    var tp = new Common.PasswordCell();
                    if (!tp.TryParse(value, index, out count)) return false;
                    list.Add(tp);
                    minLen += count;
                    index += count;
                }
                return true;
            }

        }
    }
}
