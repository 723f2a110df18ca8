/*
 * Declares the get, set, call and push numbers for the fixed-frame interface on top of
 * BLOWING_OBJ_INTERFACE, and the packets sent under them. The numbers repeat across kinds (3 is a
 * get, a set, a call and a push), so a number only identifies something together with the kind of
 * message it belongs to. Each nested packet writes its fields with BitConverter in a fixed order
 * and parses them from index 0 after checking a minimum length, ignoring any trailing bytes.
 */
using LANROTEC.Thick.Blowing.IService;
using FObjBase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Misc;

namespace LANROTEC.Thick.Blowing.OBJ_INTERFACE
{
    public class BLOWINGFIX_OBJ_INTERFACE : BLOWING_OBJ_INTERFACE
    {
        // the names the clients use for the ids below
        public new enum OBJ_ID { FLRANGE = GET_PARAMSEXT, RELEVENCY = GET_R, EPC = GET_EPC, EPCSTATE = GET_EPCSTATE }
        /// <summary>
        /// EPC_STOP has value 3, the same number as GET_PARAMSEXT and PUSH_PARAMSEXT, so values
        /// must not be cast between these enums.
        /// </summary>
        public enum FUNC_ID { CAL = CALL_CALR, EPC_START = CALL_EPCSTART, EPC_STOP = CALL_EPCSTOP }
        #region IOINFO_ID
        /// <summary>
        /// 读取膜片参数
        /// 如果设置相关值（Alarm等，参照DAT）可能更改Attribute，需要发送可读信息以更新UI.
        /// </summary>
        public const ushort GET_PARAMSEXT = 3;

        /// <summary>
        /// 读取r数据
        /// </summary>
        public const ushort GET_R = 4;

        /// <summary>
        /// 读取epc
        /// </summary>
        public const ushort GET_EPC = 5;

        /// <summary>
        /// 读取EPC状态
        /// </summary>
        public const ushort GET_EPCSTATE = 6;
        
        /// <summary>
        /// 设置膜片参数
        /// 如果设置相关值（Alarm等，参照DAT）可能更改Attribute，需要发送可读信息以更新UI.
        /// </summary>
        public const ushort SET_PARAMSEXT = 3;

        /// <summary>
        /// 设置EPC
        /// </summary>
        public const ushort SET_EPC = 5;

        #endregion

        /// <summary>
        /// 标定r
        /// </summary>
        public const ushort CALL_CALR = 1;


        /// <summary>
        /// 启动EPC
        /// </summary>
        public const ushort CALL_EPCSTART = 2;

        /// <summary>
        /// 停止EPC
        /// </summary>
        public const ushort CALL_EPCSTOP = 3;

        /// <summary>
        /// 推送膜片参数
        /// </summary>
        public const ushort PUSH_PARAMSEXT = 3;

        /// <summary>
        /// 推送r数据
        /// </summary>
        public const ushort PUSH_R = 4;

        /// <summary>
        /// 推送epc
        /// </summary>
        public const ushort PUSH_EPC = 5;

        /// <summary>
        /// 推送EPC状态
        /// </summary>
        public const ushort PUSH_EPCSTATE = 6;

        /// <summary>
        /// Holds one double, filmLenRange, as 8 bytes; Pack_CalR has the identical layout, so each
        /// can parse the other's bytes.
        /// </summary>
        public class Pack_ParamsExt : IPack
        {
            public double filmLenRange;

            public byte[] ToBytes()
            {
                List<byte> listbyte = new List<byte>();
                listbyte.AddRange(BitConverter.GetBytes(filmLenRange));
                return listbyte.ToArray();
            }

            /// <summary>
            /// Reads from index 0 only and reports no consumed length, so this packet cannot be
            /// read from the middle of a larger buffer.
            /// </summary>
            public bool TryParse(byte[] value)
            {
                if (value.Length < 8)
                    return false;

                int index = 0;
                filmLenRange = BitConverter.ToDouble(value, index);
                index += 8;

                return true;
            }
        }

        /// <summary>
        /// Same single 8-byte double as Pack_ParamsExt, kept as a separate type.
        /// </summary>
        public class Pack_CalR : IPack
        {
            public double filmLenRange;

            public byte[] ToBytes()
            {
                List<byte> listbyte = new List<byte>();
                listbyte.AddRange(BitConverter.GetBytes(filmLenRange));
                return listbyte.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                if (value.Length < 8)
                    return false;

                int index = 0;
                filmLenRange = BitConverter.ToDouble(value, index);
                index += 8;

                return true;
            }
        }


        public class Pack_Relevency : IPack
        {
            public double max_relevency;
            public double max_filmLength;
            public string calstate;
            /// <summary>
            /// Layout is max_relevency (8), max_filmLength (8), the byte length of calstate (4),
            /// then the bytes from Converter.StringToBytes; a 5-byte string gives 25 bytes in all.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> retbylist = new List<byte>();
                retbylist.AddRange(BitConverter.GetBytes(max_relevency));
                retbylist.AddRange(BitConverter.GetBytes(max_filmLength));
                byte[] ba = Converter.StringToBytes(calstate);
                retbylist.AddRange(BitConverter.GetBytes(ba.Length));
                retbylist.AddRange(ba);

                return retbylist.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // 20 covers the two doubles and the length field; the string bytes are checked
                // separately below.
                if (value.Length < 20)
                    return false;

                int index = 0;
                max_relevency = BitConverter.ToDouble(value, index);
                index += 8;
                max_filmLength = BitConverter.ToDouble(value, index);
                index += 8;
                int blen = BitConverter.ToInt32(value, index);
                index += 4;

                // A negative length, or one longer than what remains after offset 20, fails the
                // parse: with 30 bytes, blen may be at most 10.
                if (blen < 0 || value.Length - index < blen)
                    return false;

                byte[] ba = new byte[blen];
                Array.Copy(value, index, ba, 0, blen);
                calstate = Converter.BytesToString(ba);

                return true;
            }
        }

        public class Pack_EPC : IPack
        {
            public RenZiJiaFixEPCType epctype;
            public TimeSpan sampleconsume;
            public TimeSpan sampleinterval;
            public TimeSpan backedgewait;
            public bool isBtnSelfHold;
            /// <summary>
            /// Always 29 bytes: epctype as int (4), three TimeSpan tick counts (8 each),
            /// isBtnSelfHold (1).
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> listbyte = new List<byte>();
                listbyte.AddRange(BitConverter.GetBytes((int)epctype));
                listbyte.AddRange(BitConverter.GetBytes(sampleconsume.Ticks));
                listbyte.AddRange(BitConverter.GetBytes(sampleinterval.Ticks));
                listbyte.AddRange(BitConverter.GetBytes(backedgewait.Ticks));
                listbyte.AddRange(BitConverter.GetBytes(isBtnSelfHold));

                return listbyte.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                if (value.Length < 29)
                    return false;
                int index = 0;
                // The int is cast without checking that it names a defined RenZiJiaFixEPCType
                // value.
                epctype = (RenZiJiaFixEPCType)BitConverter.ToInt32(value, index);
                index += 4;
                sampleconsume = new TimeSpan(BitConverter.ToInt64(value, index));
                index += 8;
                sampleinterval = new TimeSpan(BitConverter.ToInt64(value, index));
                index += 8;
                backedgewait = new TimeSpan(BitConverter.ToInt64(value, index));
                index += 8;
                isBtnSelfHold = BitConverter.ToBoolean(value, index);
                index += 1;

                return true;
            }
        }

        public class Pack_EPCState : IPack
        {
            public TimeSpan sampletimer;
            public bool isrunning;
            public int samplead;
            /// <summary>
            /// Always 13 bytes: sampletimer ticks (8), isrunning (1), samplead (4); because the
            /// bool comes first, samplead starts at offset 9.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> listbyte = new List<byte>();
                listbyte.AddRange(BitConverter.GetBytes(sampletimer.Ticks));
                listbyte.AddRange(BitConverter.GetBytes(isrunning));
                listbyte.AddRange(BitConverter.GetBytes(samplead));

                return listbyte.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                if (value.Length < 13)
                    return false;
                int index = 0;
                sampletimer = new TimeSpan(BitConverter.ToInt64(value, index));
                index += 8;
                isrunning = BitConverter.ToBoolean(value, index);
                index += 1;
                samplead = BitConverter.ToInt32(value, index);
                index += 4;

                return true;
            }
        }
    }
}
