/*
 * Ids and byte layouts for the scanner object, plus enums that give client-side names to some of
 * those ids. Pack_Params carries six ints in 24 bytes in declaration order; Pack_BM carries the
 * buffer bounds as two ints. GET, SET and PUSH of params share id 1, and CALL_GETBUF is also 1 in
 * the separate call id space. Buffer info is 3 for both get and push, and pushed data is 6.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FObjBase;

namespace LANROTEC.Thick.BlowingScan.OBJ_INTERFACE
{
    public class BLOWING_SCAN_OBJ_INTERFACE
    {
        public const UInt16 GET_PARAMS = 1;
        public const UInt16 GET_BUFINFO = 3;
        public const UInt16 SET_PARAMS = 1;
        public const UInt16 CALL_GETBUF = 1;
        public const UInt16 PUSH_PARAMS = 1;
        public const UInt16 PUSH_BUFINFO = 3;
        public const UInt16 PUSH_DATA = 6;

        public class Pack_Params : IPack
        {
            public int channelcnt;
            public int bpc;
            public int orgBolt;
            public int solveCnt;
            public int sensorWidth;
            public int smooth;

            public byte[] ToBytes()
            {
                List<byte> buf = new List<byte>();
                buf.AddRange(BitConverter.GetBytes(channelcnt));
                buf.AddRange(BitConverter.GetBytes(bpc));
                buf.AddRange(BitConverter.GetBytes(orgBolt));
                buf.AddRange(BitConverter.GetBytes(solveCnt));
                buf.AddRange(BitConverter.GetBytes(sensorWidth));
                buf.AddRange(BitConverter.GetBytes(smooth));

                return buf.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // 24 = 6×4. Shorter input returns false without touching any field, and extra
                // trailing bytes are ignored.
                if (value.Length < 24) return false;
                int index = 0;
                channelcnt = BitConverter.ToInt32(value, index); index += 4;
                bpc = BitConverter.ToInt32(value, index); index += 4;
                orgBolt = BitConverter.ToInt32(value, index); index += 4;
                solveCnt = BitConverter.ToInt32(value, index); index += 4;
                sensorWidth = BitConverter.ToInt32(value, index); index += 4;
                smooth = BitConverter.ToInt32(value, index); index += 4;
                return true;
            }


        }
        /// <summary>
        /// Same 8-byte layout as the detector's Pack_BM: firstbm, then lastbm.
        /// </summary>
        public class Pack_BM : IPack
        {
            public int firstbm;
            public int lastbm;

            public byte[] ToBytes()
            {
                List<byte> buf = new List<byte>();
                buf.AddRange(BitConverter.GetBytes(firstbm));
                buf.AddRange(BitConverter.GetBytes(lastbm));

                return buf.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                if (value.Length < 8) return false;
                int index = 0;
                firstbm = BitConverter.ToInt32(value, index); index += 4;
                lastbm = BitConverter.ToInt32(value, index); index += 4;
                return true;
            }
        }
    }
    // the names the client uses for the ids above
    public enum UPDATEVALUE_MEMID { MEMID_PARAMS_BLOWING_SCAN_EX = BLOWING_SCAN_OBJ_INTERFACE.GET_PARAMS, MEMID_BM_BLOWING_SCAN = BLOWING_SCAN_OBJ_INTERFACE.GET_BUFINFO }
    /// <summary>
    /// These enum members take their values straight from the constants, so changing a constant
    /// also changes what the client name means.
    /// </summary>
    public enum INFOPUSH_INFOID { INFOID_BLOWING_REN_ZI_JIA_DATA = BLOWING_SCAN_OBJ_INTERFACE.PUSH_DATA }
    public enum CALLFUNC_FUNCID { FUNCID_BUFLIST = BLOWING_SCAN_OBJ_INTERFACE.CALL_GETBUF }
}
