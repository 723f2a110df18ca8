/*
 * Holds the fixed table of warning entries the winder reports. Each ERRNO pairs a one-byte Code
 * with a description and an OffIsError flag. WinderSystem maps boolean IsError_* properties to
 * these entries and passes Code and description to the warning system, using the flag to choose a
 * happen or recover state. Codes fall in three bands: 0x00–0x07 for the two winder items,
 * 0x14–0x21 for the accessory, and 0xFF for the PLC link.
 */
namespace LANROTEC.Winder.Common
{
    using LANROTEC.OBJComponents.Common;

    public static class ERRNOs
    {
        /// <summary>
        /// No property is mapped to this entry. WinderSystem adds it directly, as happened while
        /// the PLC is disconnected and as recovered once it reconnects, so OffIsError is not read
        /// for it.
        /// </summary>
        public static ERRNO ERRNO_PLC_DISCONNECTED = new ERRNO()
        {
            Code = 0xFF,
            Descrption = "收卷 PLC连接断开",
            OffIsError = false
        };

        /// <summary>
        /// OffIsError true means the property reads true in normal running, so false raises the
        /// warning and true clears it. Both winder items use this entry, and the second item
        /// reports it at Code + 10, here 0x0A.
        /// </summary>
        public static ERRNO ERRNO_WINDER_VFD = new ERRNO()
        {
            Code = 0x00,
            Descrption = "收卷变频故障报警",
            OffIsError = true
        };

        public static ERRNO ERRNO_WINDER_FAN = new ERRNO()
        {
            Code = 0x01,
            Descrption = "收卷风机过载报警",
            OffIsError = true
        };

        public static ERRNO ERRNO_WINDER_TURNOVER = new ERRNO()
        {
            Code = 0x02,
            Descrption = "收卷翻转刀架过载报警",
            OffIsError = true
        };

        public static ERRNO ERRNO_WINDER_SCRAM = new ERRNO()
        {
            Code = 0x03,
            Descrption = "收卷急停开启",
            OffIsError = true
        };

        /// <summary>
        /// OffIsError false means the warning is raised while the property is true and cleared when
        /// it is false.
        /// </summary>
        public static ERRNO ERRNO_WINDER_AIRROLLERNOREADY = new ERRNO()
        {
            Code = 0x04,
            Descrption = "收卷换卷气涨轴检测未到位报警",
            OffIsError = false
        };

        public static ERRNO ERRNO_WINDER_MEASUREPREWARNING = new ERRNO()
        {
            Code = 0x05,
            Descrption = "收卷预警长度报警",
            OffIsError = false
        };

        public static ERRNO ERRNO_WINDER_CHANGEROLL = new ERRNO()
        {
            Code = 0x06,
            Descrption = "收卷换卷提醒报警",
            OffIsError = false
        };

        /// <summary>
        /// This is the highest winder code. The second item's shifted copy lands at 0x07 + 10 =
        /// 0x11, still below the first accessory code 0x14, so the three bands never overlap.
        /// </summary>
        public static ERRNO ERRNO_WINDER_UNLOADARM = new ERRNO()
        {
            Code = 0x07,
            Descrption = "收卷卸料臂检测报警",
            OffIsError = false
        };

        /// <summary>
        /// Accessory codes start here and are reported unchanged, because the accessory entry in
        /// WinderSystem has no rewrite hook.
        /// </summary>
        public static ERRNO ERRNO_TRACTION1FAN = new ERRNO()
        {
            Code = 0x14,
            Descrption = "主牵引风机过载报警",
            OffIsError = true
        };

        public static ERRNO ERRNO_TRACTION1VFD = new ERRNO()
        {
            Code = 0x15,
            Descrption = "主牵引变频故障报警",
            OffIsError = true
        };

        public static ERRNO ERRNO_TRACTION2VFD = new ERRNO()
        {
            Code = 0x16,
            Descrption = "二牵引变频故障报警",
            OffIsError = true
        };

        public static ERRNO ERRNO_TRACTION2FAN = new ERRNO()
        {
            Code = 0x17,
            Descrption = "二牵引风机过载报警",
            OffIsError = true
        };

        public static ERRNO ERRNO_ROTARYVFD = new ERRNO()
        {
            Code = 0x18,
            Descrption = "旋转塔变频故障报警",
            OffIsError = true
        };

        public static ERRNO ERRNO_ROTARYFAN = new ERRNO()
        {
            Code = 0x19,
            Descrption = "旋转塔风机过载报警",
            OffIsError = true
        };

        public static ERRNO ERRNO_TRACTION2SCRAM = new ERRNO()
        {
            Code = 0x1A,
            Descrption = "二牵引拉线急停开启",
            OffIsError = true
        };

        public static ERRNO ERRNO_SCRAM = new ERRNO()
        {
            Code = 0x1B,
            Descrption = "电柜急停开启",
            OffIsError = true
        };

        public static ERRNO ERRNO_TRACTION1SCRAM = new ERRNO()
        {
            Code = 0x1C,
            Descrption = "主牵引拉线急停开启",
            OffIsError = true
        };

        public static ERRNO ERRNO_CUSTOMERSCRAM = new ERRNO()
        {
            Code = 0x1D,
            Descrption = "客户急停开启",
            OffIsError = true
        };

        public static ERRNO ERRNO_ROTARYFORWLIMIT = new ERRNO()
        {
            Code = 0x1E,
            Descrption = "旋转塔正转已到极限位",
            OffIsError = true
        };

        public static ERRNO ERRNO_ROTARYBACKWLIMIT = new ERRNO()
        {
            Code = 0x1F,
            Descrption = "旋转塔反转已到极限位",
            OffIsError = true
        };

        /// <summary>
        /// The two lock entries are the only accessory entries with OffIsError false.
        /// </summary>
        public static ERRNO ERRNO_ROTARYFORWLOCK = new ERRNO()
        {
            Code = 0x20,
            Descrption = "转塔正向极限锁定",
            OffIsError = false
        };

        public static ERRNO ERRNO_ROTARYBACKWLOCK = new ERRNO()
        {
            Code = 0x21,
            Descrption = "转塔反向极限锁定",
            OffIsError = false
        };
    }
}
