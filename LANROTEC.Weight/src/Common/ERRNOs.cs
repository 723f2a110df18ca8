/*
 * Defines the weighing module's error table as static ERRNO instances, each pairing a numeric code
 * with a Chinese description. Codes fall into separate ranges: 0 to 5 for bins one to six running
 * short of material, 10 to 15 for hoppers one to six with a feeding fault, 20 to 25 for screw,
 * mixer motor and emergency-stop alarms, and 0xff for a lost PLC connection. TYPE is a separate
 * byte value kept beside the table. None of the fields is readonly, so any code can replace an
 * entry at runtime.
 */
using LANROTEC.OBJComponents.Common;

namespace LANROTEC.Weight.Common
{
    /// <summary>
    /// 称重错误码定义
    /// </summary>
    public static class ERRNOs
    {
        /// <summary>
        /// 生产流程中的错误码
        /// </summary>
        public static byte TYPE = 10;
        /// <summary>
        /// PLC连接断开
        /// </summary>
        public static ERRNO ERRNO_PLC_DISCONNECTED = new ERRNO() { Code = 0xff, Descrption = "称重 PLC连接断开" };

        /// <summary>
        /// 缺料报警
        /// </summary>
        public static ERRNO WEIGHT_ERRNO_LACK1 = new ERRNO() { Code = 0, Descrption = "No.1料仓缺料报警" };
        /// <summary>
        /// Bin n uses code n−1, so the No.2 bin shortage is 1 and No.6 is 5.
        /// </summary>
        public static ERRNO WEIGHT_ERRNO_LACK2 = new ERRNO() { Code = 1, Descrption = "No.2料仓缺料报警" };
        public static ERRNO WEIGHT_ERRNO_LACK3 = new ERRNO() { Code = 2, Descrption = "No.3料仓缺料报警" };
        public static ERRNO WEIGHT_ERRNO_LACK4 = new ERRNO() { Code = 3, Descrption = "No.4料仓缺料报警" };
        public static ERRNO WEIGHT_ERRNO_LACK5 = new ERRNO() { Code = 4, Descrption = "No.5料仓缺料报警" };
        public static ERRNO WEIGHT_ERRNO_LACK6 = new ERRNO() { Code = 5, Descrption = "No.6料仓缺料报警" };

        /// <summary>
        /// 加料异常
        /// </summary>
        public static ERRNO WEIGHT_ERRNO_ADD1 = new ERRNO() { Code = 10, Descrption = "No.1料斗加料异常" };
        /// <summary>
        /// Hopper n uses code 10 + (n−1), so No.2 maps to 11 and No.6 to 15, which keeps this range
        /// clear of the bin codes 0 to 5.
        /// </summary>
        public static ERRNO WEIGHT_ERRNO_ADD2 = new ERRNO() { Code = 11, Descrption = "No.2料斗加料异常" };
        public static ERRNO WEIGHT_ERRNO_ADD3 = new ERRNO() { Code = 12, Descrption = "No.3料斗加料异常" };
        public static ERRNO WEIGHT_ERRNO_ADD4 = new ERRNO() { Code = 13, Descrption = "No.4料斗加料异常" };
        public static ERRNO WEIGHT_ERRNO_ADD5 = new ERRNO() { Code = 14, Descrption = "No.5料斗加料异常" };
        public static ERRNO WEIGHT_ERRNO_ADD6 = new ERRNO() { Code = 15, Descrption = "No.6料斗加料异常" };

        /// <summary>
        /// 螺杆缺料报警
        /// </summary>
        public static ERRNO WEIGHT_ERRNO_SCREWLACK = new ERRNO() { Code = 20, Descrption = "螺杆缺料报警" };
        /// <summary>
        /// 螺杆流量超偏差报警
        /// </summary>
        public static ERRNO WEIGHT_ERRNO_SCREWFLOW = new ERRNO() { Code = 21, Descrption = "螺杆流量超偏差报警" };
        /// <summary>
        /// 搅拌电机报警
        /// </summary>
        public static ERRNO WEIGHT_ERRNO_BLENDER = new ERRNO() { Code = 22, Descrption = "搅拌电机报警" };
        /// <summary>
        /// 急停开启
        /// </summary>
        public static ERRNO WEIGHT_ERRNO_SCRAM = new ERRNO() { Code = 23, Descrption = "急停开启" };
        /// <summary>
        /// 搅拌电机急停开启
        /// </summary>
        public static ERRNO WEIGHT_ERRNO_BLENDER2 = new ERRNO() { Code = 24, Descrption = "搅拌电机急停开启" };
        /// <summary>
        /// 搅拌电机故障
        /// </summary>
        public static ERRNO WEIGHT_ERRNO_MIXERMOTOR = new ERRNO() { Code = 25, Descrption = "搅拌电机故障" };
    }
}
