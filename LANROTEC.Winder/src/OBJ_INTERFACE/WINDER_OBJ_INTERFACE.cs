namespace LANROTEC.Winder.OBJ_INTERFACE
{
    public class WINDER_OBJ_INTERFACE
    {

    }

    /// <summary>
    /// Object IDs shared by server and clients; both sides must use the same values.
    /// </summary>
    public class OBJ_INTERFACE
    {
        /// <summary>
        /// 报警系统ID
        /// </summary>
        public const uint WARNING_OBJ_ID = 0x1F0300;

        /// <summary>
        /// 报警系统(记录列表)ID
        /// </summary>
        public const uint WARNING_OBJ_REASONLIST_ID = WARNING_OBJ_ID + 1;

        /// <summary>
        /// 报警系统(最新列表)ID
        /// </summary>
        public const uint WARNING_OBJ_NEWESTLIST_ID = WARNING_OBJ_ID + 2;


        /// <summary>
        /// 收卷系统
        /// </summary>
        public const uint WINDER_OBJ_ID = 0x1F0200;

        /// <summary>
        /// 收卷系统下的PLC代理系统
        /// </summary>
        public const uint WINDER_OBJ_PLCOS_ID = WINDER_OBJ_ID + 0x10;
    } // end class OBJ_INTERFACE


}
