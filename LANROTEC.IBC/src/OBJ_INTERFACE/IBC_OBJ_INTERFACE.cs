/*
 * Numeric object IDs that the object system uses to address the IBC server object, its sub-proxies
 * and the warning system. Each sub-ID is an offset from its base ID.
 */
using System;
namespace LANROTEC.IBC.OBJ_INTERFACE
{
    public class IBC_OBJ_INTERFACE
    {
    }
    public class OBJ_INTERFACE
    {
        public const UInt32 WARNING_OBJ_ID = 0x1F0300;//2032384
        #region 子给父的
        public const UInt32 WARNING_OBJ_REASONLIST_ID = WARNING_OBJ_ID + 1;//2032385
        public const UInt32 WARNING_OBJ_NEWESTLIST_ID = WARNING_OBJ_ID + 2;//2032386
        #endregion


        public const UInt32 IBC_OBJ_ID = 0x1F0200;//2032128
        /// <summary>
        /// Sub-IDs sit at fixed offsets from IBC_OBJ_ID. The sync-property proxy separately takes
        /// IBC_OBJ_ID + 1, so the offsets used here must not collide with it.
        /// </summary>
        public const UInt32 IBC_OBJ_PLCOS_ID = IBC_OBJ_ID + 16;//2032144
        public const UInt32 IBC_OBJ_CTRLLIST_ID = IBC_OBJ_ID + 32;//2032160
    }

}
