/*
 * Builds and parses Modbus TCP frames: a 7-byte header (transaction id, protocol id, length, unit
 * id), then the function code and payload. All 16-bit fields are big-endian, written and read
 * through COMMON.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LANROTEC.ModbusModule
{
    public class Pack_Proto
    {
        public ushort tranid; //事务符号
        public byte unitid; //单元标识
        public byte func; //功能码
        public byte[] buf = null;

        public byte[] ToBytes()
        {
            List<byte> lst = new List<byte>();
            lst.AddRange(tranid.GetBytes_Big_endian()); //事务符号 2bytes
            lst.AddRange(((ushort)0).GetBytes_Big_endian()); //标识符 0 MODBUS_TCP 2bytes
            // The length counts the unit id and function code plus the payload. For example, a
            // 4-byte payload gives 6.
            ushort len = (ushort)(2 + (buf == null ? 0 : buf.Count())); //长度 (2bytes) 
            lst.AddRange(len.GetBytes_Big_endian());
            lst.Add(unitid); //单元ID
            lst.Add(func); //功能码
            if(buf != null)
                lst.AddRange(buf); //负载
            return lst.ToArray();
        }

        public bool TryParse(
                byte[] value,
                int startIndex,
                out int rlen)
        {
            rlen = 0;
            // The minimum frame is 8 bytes: 7 header bytes plus the function code.
            int parselen = 8;
            if (startIndex < 0 || value.Count() - startIndex < parselen) return false;
            int index = startIndex;
            tranid = COMMON.ToUInt16_Big_endian(value, index); //事务符号
            index += 2;
            UInt16 netmodbus = COMMON.ToUInt16_Big_endian(value, index);
            index += 2;
            int lenpacket = COMMON.ToUInt16_Big_endian(value, index);
            index += 2;
            if (lenpacket < 2) return false;
            // The total frame size is 6 header bytes plus lenpacket. Length 6 gives 12 bytes, a
            // 4-byte payload, and rlen=12. A length below 2 or a shorter buffer returns false, so
            // the caller can wait for more data.
            parselen += lenpacket - 2;
            if (value.Count() - startIndex < parselen) return false;
            unitid = value[index];
            index++;
            func = value[index];
            index++;
            lenpacket -= 2;
            if (lenpacket > 0)
            {
                buf = new byte[lenpacket];
                Array.Copy(value, index, buf, 0, lenpacket);
            }
            rlen = parselen;
            return true;
        }
    }
}
