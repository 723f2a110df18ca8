/*
 * Fixed object ids; BlowingDetect_OBJProxy registers under BDETECT_ID.
 */
using System;

namespace LANROTEC.Thick.BlowingScan.OBJ_INTERFACE
{
    public class OBJ_INTERFACE_ID
    {
        public const UInt32 RENZIJIA_ID = 0x40000001;
        public const UInt32 BDETECT_ID = 0x40000002;
    }
}
