/*
 * Big-endian helpers: read a ushort from two bytes with the high byte first, and split a ushort
 * into two bytes with the high byte first.
 */
namespace LANROTEC.ModbusModule
{
    public static class COMMON
    {
        public static ushort ToUInt16_Big_endian(byte[] value, int startIndex)
        {
            return (ushort)(value[startIndex] << 8 | value[startIndex + 1]);
        }
        public static byte[] GetBytes_Big_endian(this ushort value)
        {
            byte[] t = new byte[2];
            t[0] = (byte)(value >> 8);
            t[1] = (byte)(value);
            return t;
        }
    }
}
