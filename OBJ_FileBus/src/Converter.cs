/*
 * Forwards the byte/string and DateTime-to-string conversions unchanged to Misc.Converter, so code
 * in this namespace can call them through its own class name.
 */
using System;

namespace OBJ_FileBus {
    public class Converter {
        public static string BytesToString(Byte[] bytes) {
            return Misc.Converter.BytesToString(bytes);
        }
        public static Byte[] StringToBytes(string str) {
            return Misc.Converter.StringToBytes(str);
        }
        public static string DateTimeToString(DateTime dt) {
            return Misc.Converter.DateTimeToString(dt);
        }
    }
}
