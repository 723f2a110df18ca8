/*
 * Defines the shared ERRNO values for the feedback module. Each pairs a numeric code with a
 * description, and the fields are created once when the class is first used.
 */
using LANROTEC.OBJComponents.Common;

namespace LANROTEC.FeedbackRenZiJia.Common
{
    public static class ERRNOs
    {
        static ERRNOs()
        {

        }

        /// <summary>
        /// Uses code 0xff, set apart from the 0 to 4 run that the other entries take.
        /// </summary>
        public static ERRNO ERRNO_PLC_DISCONNECTED = new ERRNO() { Code = 0xff, Descrption = "风环 PLC连接断开" };
        /// <summary>
        /// The only entry that sets OffIsError.
        /// </summary>
        public static ERRNO ERRNO_NO_FAN = new ERRNO() { Code = 0, Descrption = "风机没开，不能加热", OffIsError = true };
        public static ERRNO ERRNO_OPEN_CIRCUIT = new ERRNO() { Code = 1, Descrption = "加热棒断路" };
        public static ERRNO ERRNO_SHORT_CIRCUIT = new ERRNO() { Code = 2, Descrption = "加热控制板短路" };
        public static ERRNO ERRNO_POWER_OFF = new ERRNO() { Code = 3, Descrption = "电源没开启或电流计损坏" };
        public static ERRNO ERRNO_NO_VELOCITY = new ERRNO() { Code = 4, Descrption = "线速度=0,没生产" };

    }
}
