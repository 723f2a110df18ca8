/*
 * Builds and parses Modbus TCP frames. The helpers read and write 16-bit values high byte first.
 * ToBytes emits transaction id, a zero protocol id, a length counting unit id, function and
 * payload, then those fields. TryParse reverses this and reports how many bytes the frame took.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LANROTEC.Modbus
{
	public static class COMMON
	{
		public static UInt16 ToUInt16_Big_endian(byte[] value, int startIndex)
		{
			// Example: bytes 0x12,0x34 give 0x1234.
			return (UInt16)(((UInt16)value[startIndex] << 8) + (UInt16)value[startIndex + 1]);
		}
		public static byte[] GetBytes_Big_endian(this ushort value)
		{
			var b = new byte[2];
			b[0] = (byte)(value >> 8);
			b[1] = (byte)value;
			return b;
		}
	}

	public class Pack_Proto
	{
		public UInt16 tranid;
		public byte unitid;
		public byte func;
		public byte[] buf = null;
		public byte[] ToBytes()
		{
			var l = new List<byte>();
			l.AddRange(tranid.GetBytes_Big_endian());
			l.AddRange(((UInt16)0).GetBytes_Big_endian());
			// The length field counts unit id and function byte plus payload, so an empty buf
			// gives 2.
			var len = (UInt16)(2 + (UInt16)(buf == null ? 0 : buf.Count()));
			l.AddRange((len.GetBytes_Big_endian()));
			l.Add(unitid);
			l.Add(func);
			if (buf != null)
				l.AddRange(buf);
			return l.ToArray();
		}

		public bool TryParse(Byte[] value, int startIndex,out int rlen)
		{
			rlen = 0;
			// Eight bytes cover the six header bytes plus unit id and function, the least a frame
			// can hold.
			int alllen = 8;
			if (value.Count() - startIndex < alllen) return false;
			int e = startIndex;
			tranid = COMMON.ToUInt16_Big_endian(value, e); e += 2;
			UInt16 protid = COMMON.ToUInt16_Big_endian(value, e); e += 2;
			int len = COMMON.ToUInt16_Big_endian(value, e); e += 2;
			// Full frame size is 6 header bytes plus the length field. Example: a length of 5
			// gives 11 bytes, 3 of them payload.
			alllen += len - 2;
			if (value.Count() - startIndex < alllen) return false;
			unitid = value[e]; e++;
			func = value[e]; e++;
			len -= 2;
			// buf is assigned only when a payload is present; otherwise it keeps whatever it held.
			if (len > 0)
			{
				buf = new byte[len];
				Array.Copy(value, e, buf, 0, len);
			}
			// rlen lets the caller advance past this frame in a buffer holding several frames.
			rlen = alllen;
			return true;
		}
	}
}
