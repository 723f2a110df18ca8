using System;

namespace OBJ_FileBus {
    public class Converter {
        public static string BytesToString(Byte[] bytes) {
            return FObjBase.Converter.BytesToString(bytes);
        }
        public static Byte[] StringToBytes(string str) {
            return FObjBase.Converter.StringToBytes(str);
        }
        public static string DateTimeToString(DateTime dt) {
            return FObjBase.Converter.DateTimeToString(dt);
        }
    }
}
