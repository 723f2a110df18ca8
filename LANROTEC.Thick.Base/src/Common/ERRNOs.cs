/*
 * Holds the known alarm codes as shared ERRNO instances, each with a category in Type, a number in
 * Code and a display text in Descrption. The block comment above lists the same names with their
 * codes. Type 0 covers general device states, Type 1 the scan alarm and Type 2 the segment alarm.
 */
using System;

namespace LANROTEC.Thick.Base.Common
{
    /*
     *<globalErr code="0">BASE_ERRNO_NORMAL</globalErr> 
     *<globalErr code="1">BASE_ERRNO_RINGTEST</globalErr> 
     *<globalErr code="2">BASE_ERRNO_AD_MIN</globalErr> 
     *<globalErr code="3">BASE_ERRNO_AD_MAX</globalErr>  
     *<globalErr code="4">BASE_ERRNO_EMERGENCY</globalErr>  
     *<globalErr code="5">BASE_ERRNO_LIMIT</globalErr>  
     *<globalErr code="6">BASE_ERRNO_QUAVIVO7DISCONNECTED</globalErr>  
     *<globalErr code="7">BASE_ERRNO_LICENSE_TIP</globalErr>  
     *<globalErr code="8">BASE_ERRNO_LICENSE</globalErr>  
     *<globalErr code="9">BASE_ERRNO_FILE_ERR_RESTORE</globalErr>  
     *<globalErr code="10">BASE_ERRNO_FILE_RESTORE</globalErr>  
     * 
     *<scanErr code = "1">SCAN_ERRNO_OVERRUN</scanErr>
     * 
     *<segmentErr code = "1">SEGMENT_ERRNO_OVERRUN</segmentErr>  
     */
    public static class ERRNOs
    {
        /// <summary>
        /// Code is unique only within a Type: Code 1 appears under Type 0, 1 and 2, so matching a
        /// received error needs both values.
        /// </summary>
        public static ERRNO BASE_ERRNO_NORMAL = new ERRNO() { Type = 0, Code = 0, Descrption = "正常"};
        public static ERRNO BASE_ERRNO_RINGTEST = new ERRNO() { Type = 0, Code = 1, Descrption = "报警测试" };
        public static ERRNO BASE_ERRNO_AD_MIN = new ERRNO() { Type = 0, Code = 2, Descrption = "AD值太小" };
        public static ERRNO BASE_ERRNO_AD_MAX = new ERRNO() { Type = 0, Code = 3, Descrption = "AD值太大" };
        public static ERRNO BASE_ERRNO_EMERGENCY = new ERRNO() { Type = 0, Code = 4, Descrption = "急停" };
        public static ERRNO BASE_ERRNO_LIMIT = new ERRNO() { Type = 0, Code = 5, Descrption = "限位" };
        public static ERRNO BASE_ERRNO_QUAVIVO7DISCONNECTED = new ERRNO() { Type = 0, Code = 6, Descrption = "Contoso控制器连接断开" };
        public static ERRNO BASE_ERRNO_LICENSE_TIP = new ERRNO() { Type = 0, Code = 7, Descrption = "授权将要过期" };
        public static ERRNO BASE_ERRNO_LICENSE = new ERRNO() { Type = 0, Code = 8, Descrption = "授权限制" };
        public static ERRNO BASE_ERRNO_FILE_ERR_RESTORE = new ERRNO() { Type = 0, Code = 9, Descrption = "数据文件异常，恢复不成功" };
        public static ERRNO BASE_ERRNO_FILE_RESTORE = new ERRNO() { Type = 0, Code = 10, Descrption = "数据文件异常，恢复成功" };

        /// <summary>
        /// Scan alarms use Type 1, and Code 1 is the only scan code defined here.
        /// </summary>
        public static ERRNO SCAN_ERRNO_OVERRUN = new ERRNO() { Type = 1, Code = 1, Descrption = "扫描报警" };

        /// <summary>
        /// Segment alarms use Type 2, again with Code 1 as the only entry.
        /// </summary>
        public static ERRNO SEGMENT_ERRNO_OVERRUN = new ERRNO() { Type = 2, Code = 1, Descrption = "段长报警" };
    }
}
