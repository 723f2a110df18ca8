/*
 * Fixed 32-bit ids that identify served objects on the object bus.
 */
namespace LANROTEC.Thick.Blowing.OBJ_INTERFACE
{
    public class OBJ_INTERFACE_ID
    {
        public const uint BFPROFILE_ID = 0x30130001;
        public const uint RENZIJIA_ID = 0x40000001;
        public const uint BDETECT_ID = 0x40000002;
    }
}
