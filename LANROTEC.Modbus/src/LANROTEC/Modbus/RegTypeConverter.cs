/*
 * Converts between Modbus register words and scaled float values in both directions. ToObject
 * reads one or two words, low word first, reads them as the given register type, multiplies by
 * scale and returns a boxed float. ToRegs divides a boxed float by scale and splits the result
 * into words in the same order, so the two methods round-trip apart from truncation and float
 * precision.
 */
using System;
namespace LANROTEC.Modbus
{
    public class RegTypeConverter
    {
        #region ToObject
        /// <summary>
        /// Words are low word first. Example: UINT16 raw 1234 with scale 0.1 gives about 123.4.
        /// </summary>
        public static object ToObject(ushort[] data, REG_TYPE type, double scale)
        {
            {
                switch (type)
                {
                    case REG_TYPE.INT16:
                    {
                        // The short cast reads the word as signed, so raw 65535 with scale 1 gives
                        // -1.
                        float t = (short)data[0];
                        t = (float)(t * scale);
                        return t;
                    }

                    case REG_TYPE.UINT16:
                    {
                        float t = data[0];
                        t = (float)(t * scale);
                        return t;
                    }

                    case REG_TYPE.UINT32:
                    {
                        // {0x0001, 0x0002} gives 0x00020001 = 131073.
                        float t = (uint)(data[0] | (data[1] << 16));
                        t = (float)(t * scale);
                        return t;
                    }

                    case REG_TYPE.INT32:
                    {
                        // Without the uint cast the combined int is signed, so {0xFFFF, 0xFFFF}
                        // gives -1.
                        float t = data[0] | (data[1] << 16);
                        t = (float)(t * scale);
                        return t;
                    }

                    case REG_TYPE.FLOAT:
                    {
                        // The four bytes are laid out low word first, each word low byte first,
                        // before BitConverter reads them.
                        var t = new byte[4] { (byte)data[0], (byte)(data[0] >> 8), (byte)data[1], (byte)(data[1] >> 8) };
                        float i = BitConverter.ToSingle(t, 0);
                        // Magnitudes above 1,000,000 are replaced by 0 before scaling.
                        if (i > 1000000.0 | i < -1000000.0) i = 0;
                        i = (float)(i * scale);
                        return i;
                    }

                }
            }
            // BOOL, Unknown and any other type not handled above end here.
            throw new Exception("ToObject type=" + type + "不支持的类型");
        }
        #endregion

        #region ToRegs
        /// <summary>
        /// value must be a boxed float. Unboxing a boxed double throws InvalidCastException.
        /// Results are divided by scale and then truncated toward zero by the casts.
        /// </summary>
        public static ushort[] ToRegs(object value, REG_TYPE type, double scale)
        {
            byte[] data;
            var t = (float)value;
            t = (float)(t / scale);
            switch (type)
            {
                case REG_TYPE.INT16:
                {
                    // The float is truncated first, so -1.5 becomes -1 and is stored as 0xFFFF.
                    var r = (short)t;
                    return new[] { (ushort)r };
                }
                case REG_TYPE.UINT16:
                {
                    var r = (ushort)t;
                    return new[] { r };
                }

            case REG_TYPE.FLOAT:
            {
                data = BitConverter.GetBytes(t);
                // Low word first, matching ToObject.
                return new[] { (ushort)((data[1] << 8) | (data[0])), (ushort)((data[3] << 8) | (data[2])) };
            }
                case REG_TYPE.INT32:
                {
                    var r = (int)t;
                    data = BitConverter.GetBytes(r);
                    // Each pair of bytes forms one word, so -1 gives {0xFFFF, 0xFFFF}, which
                    // ToObject reads back as -1.
                    return new[] { (ushort)((data[1] << 8) | (data[0])), (ushort)((data[3] << 8) | (data[2])) };
                }
                case REG_TYPE.UINT32:
                {
                    var r = (uint)t;
                    data = BitConverter.GetBytes(r);
                    return new[] { (ushort)((data[1] << 8) | (data[0])), (ushort)((data[3] << 8) | (data[2])) };
                }
                default:
                    // BOOL and Unknown give null.
                    return null;
            }
        }
        #endregion

    }
}
