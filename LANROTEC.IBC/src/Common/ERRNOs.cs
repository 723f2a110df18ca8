/*
 * Fixed error numbers and descriptions for warnings the IBC server raises. The PLC-disconnect
 * entry uses 0xFF so that it stays apart from the drive fault and communication codes 0 to 4.
 */
using LANROTEC.OBJComponents.Common;

namespace LANROTEC.IBC.Common
{
    public static class ERRNOs
    {
        public static ERRNO ERRNO_PLC_DISCONNECTED = new ERRNO() { Code = 0xFF, Descrption = "IBC PLC连接断开" };

        public static ERRNO ERRNO_INLETAIR_MOTOR = new ERRNO() { Code = 0, Descrption = "进风变频故障报警" };
        public static ERRNO ERRNO_OUTLETAIR_MOTOR = new ERRNO() { Code = 1, Descrption = "出风变频故障报警" };
        public static ERRNO ERRNO_INLETAIR_COMM = new ERRNO() { Code = 3, Descrption = "进风变频通讯报警" };
        public static ERRNO ERRNO_OUTLETAIR_COMM = new ERRNO() { Code = 4, Descrption = "出风变频通讯报警" };
    }
}
