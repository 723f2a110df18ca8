/*
 * Packs and unpacks a fixed-layout record: two one-byte enum values, a 7-byte code, a 16-bit count
 * and an 8-byte access block. ToBytes and TryParse walk the same field order, so a change to one
 * must be mirrored in the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LANROTEC.Thick.Base.Common
{
    /// <summary>
    /// STRUCTPACK(1) Access_Info_t
    /// {
    ///uint8_t status;
    ///uint8_t ret;
    ///uint8_t code[7];
    ///
    ///uint16_t surplus; //静态落实数
    ///
    ///uint8_t access[8];
    /// }
    /// </summary>
    public class AccessInfo
    {
        public AREA_STATUS status;
        public AREA_ERR ret;
        public byte[] code = new byte[7];
        public UInt16 surplus;
        public byte[] access = new byte[8];

        /// <summary>
        /// Emits 19 bytes: status, ret, the 7 code bytes, surplus in BitConverter's machine byte
        /// order, then the 8 access bytes.
        /// </summary>
        public byte[] ToBytes()
        {
            List<Byte> rst = new List<byte>();

            rst.Add((byte)status);
            rst.Add((byte)ret);
            rst.AddRange(this.code);
            rst.AddRange(BitConverter.GetBytes(this.surplus));
            rst.AddRange(this.access);

            return rst.ToArray();
        }

        public bool TryParse(byte[] value)
        {
            if (value.Count() < 18)
            {
                return false;
            }

            int index = 0;

            this.status = (AREA_STATUS)value[index]; index++;
            this.ret = (AREA_ERR)value[index]; index++;
            // code and access are overwritten in place, so both arrays keep their fixed lengths of
            // 7 and 8.
            Array.Copy(value, index, this.code, 0, this.code.Length); index += this.code.Length;
            this.surplus = BitConverter.ToUInt16(value, index); index += 2;
            Array.Copy(value, index, this.access, 0, this.access.Length); index += this.access.Length;

            return true;
        }

    }
}
