/*
 * Constant and computed object IDs; the weighing client and server build their proxies from the
 * WEIGHTS entries.
 */
namespace LANROTEC.Weight.OBJ_INTERFACE
{
    public class OBJ_INTERFACE
    {
        public const uint WARNING_OBJ_ID = 0x300;
        public const uint WARNING_OBJ_REASONLIST_ID = 0x301;
        public const uint WARNING_OBJ_NEWESTLIST_ID = 0x302;

        //称的设备ID分配,同一个modbus.slave的物料点必须是连续分配的,即使没有用的也可以占位.
        public const uint WEIGHTS_OBJ_ID            = 0x200;
        public const uint WEIGHTS_OBJ_SYNCPROP_ID   = WEIGHTS_OBJ_ID + 1;
        public const uint WEIGHTS_OBJ_PLCOS_ID      = WEIGHTS_OBJ_ID + 2;
        public const uint WEIGHTS_OBJ_PLCOS_SYNCPROP_ID = WEIGHTS_OBJ_ID + 3;
        public const uint WEIGHTS_OBJ_FLOW_ID       = WEIGHTS_OBJ_ID + 4;
        /// <summary>
        /// Mix IDs start at 0x205 and roll-mix IDs at 0x214, so index 2 gives 0x207 and 0x216. Mix
        /// IDs stay below 0x214 for indexes 0 through 14.
        /// </summary>
        public static uint WEIGHTS_OBJ_MIX_ID(int idx) { return WEIGHTS_OBJ_ID + 5 + (uint)idx; }
        public static uint WEIGHTS_OBJ_ROLLMIX_ID(int idx) { return (WEIGHTS_OBJ_ID + 20 + (uint)idx); }
    }

    public class WEIGHT_OBJ_INTERFACE
    {
    }
}
