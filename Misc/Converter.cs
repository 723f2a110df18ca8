using System;
using System.Globalization;
using System.Net;
using System.Text;

namespace Misc
{
    /// <summary>
    /// Byte and string helpers of the OBJ wire protocol. Text is UTF-8.
    /// </summary>
    public static class Converter
    {
        /// <summary>
        /// null gives an empty array.
        /// </summary>
        public static byte[] StringToBytes(string s)
        {
            return s == null ? new byte[0] : Encoding.UTF8.GetBytes(s);
        }

        /// <summary>
        /// null gives an empty string.
        /// </summary>
        public static string BytesToString(byte[] b)
        {
            return b == null ? "" : Encoding.UTF8.GetString(b);
        }

        public static string BytesToString(byte[] b, int index, int count)
        {
            return Encoding.UTF8.GetString(b, index, count);
        }

        /// <summary>
        /// The bytes of "ip:port"; the caller writes their length in front.
        /// </summary>
        public static byte[] IPEndPoint2Bytes(IPEndPoint ep)
        {
            return StringToBytes(ep.ToString());
        }

        public static IPEndPoint Bytes2IPEndPoint(byte[] b, int index, int len)
        {
            return BytesToString(b, index, len).ToIPEndPoint();
        }

        public static string DateTimeToString(DateTime dt)
        {
            return dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }

    public static class StringConverter
    {
        /// <summary>
        /// Parses "a.b.c.d:port", the form IPEndPoint.ToString gives. Throws FormatException on
        /// other text.
        /// </summary>
        public static IPEndPoint ToIPEndPoint(this string s)
        {
            int i = s.LastIndexOf(':');
            if (i < 0)
                throw new FormatException("Not an ip:port endpoint: " + s);
            return new IPEndPoint(IPAddress.Parse(s.Substring(0, i)),
                int.Parse(s.Substring(i + 1), CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// A folder name for the endpoint, e.g. "192.168.1.5_20006".
        /// </summary>
        public static string IPEndPoint2DirectoryName(IPEndPoint ep)
        {
            return ep.Address + "_" + ep.Port;
        }
    }
}
