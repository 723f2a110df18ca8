/*
 * Holds a password string with a permission level. It is saved to XML through the two names
 * GetSavePropertyNames returns, and packed to bytes as a length-prefixed string followed by the
 * level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Misc;

namespace LANROTEC.Thick.Base.Common
{
    public class PasswordCell : ISaveToXml
    {
        #region 属性

        private string password;

        private int level;

        #endregion

        #region 公开属性

        /// <summary>
        /// The setter only skips assigning an equal value, and no change event is raised.
        /// </summary>
        public string Password 
        {
            get { return this.password; }
            set 
            {
                if (this.password != value) 
                {
                    this.password = value;
                }
            }
        }

        /// <summary>
        ///  权限等级
        /// </summary>
        public int Level 
        {
            get { return this.level; }
            set 
            {
                if (this.level != value) 
                {
                    this.level = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// Registers the type with SaveToXmlHepler once, before the first instance or static member
        /// is used.
        /// </summary>
        static PasswordCell()
        {
            SaveToXmlHepler.Regist(typeof(PasswordCell));
        }

		#region bytes


        /// <summary>
        /// PASSWORD 结构 : 密码字符串的长度 +  密码字符串 + 权限等级
        /// 
        /// </summary>
        /// <returns></returns>
        public byte[] ToBytes()
        {
            List<byte> value = new List<byte>();
            byte[] b = Converter.StringToBytes(this.password);
            // The 4-byte length prefix lets TryParse find where the level starts.
            value.AddRange(BitConverter.GetBytes(b.Length));
            value.AddRange(b);
            value.AddRange(BitConverter.GetBytes(this.level));

            return value.ToArray();
        }

        /// <summary>
        /// PASSWORD 结构 : 密码字符串的长度 +  密码字符串 + 权限等级
        /// 
        /// </summary>
        /// <param name="value"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool TryParse(byte[] value, int index, out int count)
        {
            // 8 bytes are fixed: the length prefix and the trailing level.
            count = 8;

            if (value.Length - index < count) return false;

            int _i = index;
            int len = BitConverter.ToInt32(value, _i);_i += 4;

            // The length must fit in the bytes left after the 8 fixed ones. count becomes 8 + len,
            // so a 5-byte password consumes 13 bytes.
            if (len < 0 || len > value.Length - index - count) return false;

            count += len;
            
            if (value.Length - index < count) return false;

            this.password = Converter.BytesToString(value, _i, len); _i += len;
            // The level sits right after the string, so its position depends on len.
            this.level = BitConverter.ToInt32(value, _i);_i += 4;

            return true;
        }

		#endregion

        public string[] GetSavePropertyNames()
        {
            return new string[] { "Password", "Level" };
        }

    }//class PasswordCell
}
