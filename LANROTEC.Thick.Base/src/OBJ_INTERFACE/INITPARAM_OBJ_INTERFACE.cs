/*
 * Defines the byte layout of the initialization parameter pack. ToBytes appends the scalar fields
 * in a fixed order with BitConverter, and TryParse reads them back in the same order while
 * checking the buffer length in stages. The write order differs from the declaration order, so the
 * order of the lines inside the two methods is what defines the format. Enum fields are sent as
 * Int32.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LANROTEC.Thick.Base.OBJ_INTERFACE
{
    public class INITPARAM_OBJ_INTERFACE
    {
        //ID号(序列化数据的标志)!!!注意添加id后需要在OBJ_INTERFACE_ID中添加对应，给个描述注释
        public const UInt32 ID = 805765121;

        //对应原OBJ中的ProtocalIds.
        public const UInt16 GET_PARAMS = 0;


        public const UInt16 SET_PARAMS = 0;

        public const UInt16 PUSH_PARAMS = 0;
        /// <summary>
        /// GET, SET and PUSH all use member 0 for this parameter pack.
        /// </summary>
        public enum MEMBERID_ENUM : ushort { PARAMS = GET_PARAMS }

        public class Pack_Params : FObjBase.IPack
        {
            public Int32 poslength;
            public Int32 auto_org_interval;
            public double encoder1_mmpp;
            public int adlag;
            public Int32 posOfGrid;
            public double speed1scale;
            public Common.FilmVSRC filmVSrc;
            public Int32 filmVThreshold;
            public double encoder2_mmpp;
            public float encoder2_comp;
            public double mmOfR;
            public Int32 inIdxOfRound;
            public Common.DATAVALIDSRC data_valid_src;
            public bool autof1f3;
            public Int32 restartDelay;
            public UInt32 vscan;
            public UInt32 vjog;
            public UInt32 vaccuracy;
            public UInt32 svelocity;
            public UInt32 atime;
            public UInt32 dtime;
            public UInt32 hvelocity1;
            public UInt32 hvelocity2;
            public bool hasProfileSample;
            public bool hasHold;


            /// <summary>
            /// The total size is 103 bytes: four Int32 values (16), two doubles (16), filmVSrc and
            /// filmVThreshold (8), encoder2_mmpp (8), encoder2_comp as a 4-byte float, mmOfR (8),
            /// data_valid_src (4), autof1f3 (1), restartDelay (4), eight UInt32 values (32) and two
            /// bools (2). adlag is written second, ahead of auto_org_interval.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> datas = new List<byte>();
                datas.AddRange(BitConverter.GetBytes(this.poslength));
                datas.AddRange(BitConverter.GetBytes(this.adlag));
                datas.AddRange(BitConverter.GetBytes(this.auto_org_interval));
                datas.AddRange(BitConverter.GetBytes(this.posOfGrid));
                datas.AddRange(BitConverter.GetBytes(this.encoder1_mmpp));
                datas.AddRange(BitConverter.GetBytes(this.speed1scale));
                // The cast fixes the enum at 4 bytes. TryParse casts the number back without a
                // range check, so a number the enum does not declare still produces an enum value.
                datas.AddRange(BitConverter.GetBytes((Int32)this.filmVSrc));
                datas.AddRange(BitConverter.GetBytes(this.filmVThreshold));
                datas.AddRange(BitConverter.GetBytes(this.encoder2_mmpp));
                datas.AddRange(BitConverter.GetBytes(this.encoder2_comp));
                datas.AddRange(BitConverter.GetBytes(this.mmOfR));
                datas.AddRange(BitConverter.GetBytes((Int32)this.data_valid_src));
                datas.AddRange(BitConverter.GetBytes(this.autof1f3));
                datas.AddRange(BitConverter.GetBytes(this.restartDelay));
                datas.AddRange(BitConverter.GetBytes(this.vscan));
                datas.AddRange(BitConverter.GetBytes(this.vjog));
                datas.AddRange(BitConverter.GetBytes(this.vaccuracy));
                datas.AddRange(BitConverter.GetBytes(this.svelocity));
                datas.AddRange(BitConverter.GetBytes(this.atime));
                datas.AddRange(BitConverter.GetBytes(this.dtime));
                datas.AddRange(BitConverter.GetBytes(this.hvelocity1));
                datas.AddRange(BitConverter.GetBytes(this.hvelocity2));
                datas.AddRange(BitConverter.GetBytes(this.hasProfileSample));
                datas.AddRange(BitConverter.GetBytes(this.hasHold));
                return datas.ToArray();
            }
            /// <summary>
            /// 解包
            /// </summary>
            public bool TryParse(byte[] value)
            {
                // The length is checked in groups at 32, 64, 69, 101 and 103 bytes, and each check
                // covers only the fields read right after it.
                int minLength = 32;
                if (value.Length < minLength) return false;
                int index = 0;
                this.poslength = BitConverter.ToInt32(value, index); index += 4;
                this.adlag = BitConverter.ToInt32(value, index); index += 4;
                this.auto_org_interval = BitConverter.ToInt32(value, index); index += 4;
                this.posOfGrid = BitConverter.ToInt32(value, index); index += 4;
                this.encoder1_mmpp = BitConverter.ToDouble(value, index); index += 8;
                this.speed1scale = BitConverter.ToDouble(value, index); index += 8;
                // Fields read before a failing check stay assigned, so a short buffer returns
                // false with the object partly updated.
                minLength += 32;
                if (value.Length < minLength) return false;
                this.filmVSrc = (Common.FilmVSRC)BitConverter.ToInt32(value, index); index += 4;
                this.filmVThreshold = BitConverter.ToInt32(value, index); index += 4;
                this.encoder2_mmpp = BitConverter.ToDouble(value, index); index += 8;
                this.encoder2_comp = BitConverter.ToSingle(value, index); index += 4;
                this.mmOfR = BitConverter.ToDouble(value, index); index += 8;
                this.data_valid_src = (Common.DATAVALIDSRC)BitConverter.ToInt32(value, index); index += 4;
                minLength += 5;
                if (value.Length < minLength) return false;
                // autof1f3 sits at offset 64, so restartDelay and everything after it start at odd
                // offsets; BitConverter reads from any offset.
                this.autof1f3 = BitConverter.ToBoolean(value, index); index += 1;
                this.restartDelay = BitConverter.ToInt32(value, index); index += 4;
                minLength += 32;
                if (value.Length < minLength) return false;
                this.vscan = BitConverter.ToUInt32(value, index); index += 4;
                this.vjog = BitConverter.ToUInt32(value, index); index += 4;
                this.vaccuracy = BitConverter.ToUInt32(value, index); index += 4;
                this.svelocity = BitConverter.ToUInt32(value, index); index += 4;
                this.atime = BitConverter.ToUInt32(value, index); index += 4;
                this.dtime = BitConverter.ToUInt32(value, index); index += 4;
                this.hvelocity1 = BitConverter.ToUInt32(value, index); index += 4;
                this.hvelocity2 = BitConverter.ToUInt32(value, index); index += 4;
                minLength += 2;
                if (value.Length < minLength) return false;
                // The last two bools are at offsets 101 and 102; any bytes after the 103rd are
                // ignored.
                this.hasProfileSample = BitConverter.ToBoolean(value, index); index += 1;
                this.hasHold = BitConverter.ToBoolean(value, index); index += 1;

                return true;
            }


        }

    }
}
