/*
 * Converts between mapped values and Modbus register words using a REG_TYPE and a scale. Decoding
 * multiplies by the scale and always returns a boxed float. Encoding takes a boxed float, divides
 * by the scale and produces the register words. For 32-bit types the first register holds the low
 * word.
 */
using System;
using System.Text;

namespace LANROTEC.ModbusModule
{
    public class RegTypeConverter
    {
        /// <summary>
        /// 根据类型，由 modbus数据 组建成 对象数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static object ToObject(ushort[] data, REG_TYPE type, double scale)
        {
            switch (type)
            {
                case REG_TYPE.INT16:
                    {
                        // Reinterprets the register as signed. For example, 0xFFFF becomes -1, and
                        // with scale 0.5 the result is -0.5.
                        float value = (short)data[0];//有符号int
                        value = (float)(value * scale);
                        return value;
                    }
                case REG_TYPE.UINT16:
                    {
                        float value = data[0];
                        value = (float)(value * scale);
                        return value;
                    }
                case REG_TYPE.UINT32:
                    {
                        // Low word first. For example, {0x0001, 0x0002} gives 0x00020001 = 131073,
                        // held as a float, so values above 2^24 lose precision.
                        float value = (uint)(data[0] | (data[1] << 16));
                        value = (float)(value * scale);
                        return value;
                    }
                case REG_TYPE.INT32:
                    {
                        // Same word order as UINT32, but the int result is signed. A high word of
                        // 0xFFFF gives a negative number.
                        float value = data[0] | (data[1] << 16);
                        value = (float)(value * scale);
                        return value;
                    }
                case REG_TYPE.FLOAT:
                    {
                        // Bytes in little-endian order for BitConverter on a little-endian host.
                        // For example, {0x0000, 0x3F80} decodes to 1.0f.
                        byte[] b = new byte[]{
                            (byte)data[0],
                            (byte)(data[0] >> 8),
                            (byte)data[1],
                            (byte)(data[1] >> 8), 
                            }; //float
                        float value = BitConverter.ToSingle(b, 0);
                        // Any decoded float beyond ±1,000,000 is replaced with 0 before scaling.
                        if (value > 1000000
                            || value < -1000000) value = 0;//错误数据
                        value = (float)(value * scale);
                        return value;
                    }
                default:
                    throw new Exception("ToObject type=" + type + "不支持的类型");
            }
        }
        /// <summary>
        /// 根据类型，将对象数据转换到 modbus 寄存器类型数据
        /// </summary>
        /// <param name="value"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static ushort[] ToRegs(object value, REG_TYPE type, double scale)
        {
            byte[] b;
            // value must be a boxed float, or the unboxing throws InvalidCastException. Example:
            // 25.0 with scale 0.1 gives about 250 before the integer casts, which truncate toward
            // zero.
            float fdata = (float)value;
            fdata = (float)(fdata / scale);
            switch (type)
            {
                case REG_TYPE.INT16:
                    {
                        Int16 v = (Int16)fdata;
                        return new ushort[] { (ushort)v };
                    }
                case REG_TYPE.UINT16:
                    {
                        UInt16 v = (UInt16)fdata;
                        return new ushort[] { v };
                    }
                case REG_TYPE.FLOAT:
                    {
                        // The inverse of the FLOAT decode: 1.0f gives bytes 00 00 80 3F on a
                        // little-endian host, so the registers are {0x0000, 0x3F80}.
                        b = BitConverter.GetBytes(fdata);
                        return new ushort[] 
                        { 
                             (ushort)((b[1] << 8) | b[0]),
                             (ushort)((b[3] << 8) | b[2]),
                        };
                    }
                case REG_TYPE.INT32:
                    {
                        Int32 v = (Int32)fdata;
                        b = BitConverter.GetBytes(v);
                        return new ushort[] { 
                             (ushort)((b[1] << 8) | b[0]),
                             (ushort)((b[3] << 8) | b[2]),
                        };
                    }
                case REG_TYPE.UINT32:
                    {
                        UInt32 v = (UInt32)fdata;
                        b = BitConverter.GetBytes(v);
                        return new ushort[] { 
                             (ushort)((b[1] << 8) | b[0]),
                             (ushort)((b[3] << 8) | b[2]),
                        };
                    }
                default:
                    return null;
            }
        }
    }
}
