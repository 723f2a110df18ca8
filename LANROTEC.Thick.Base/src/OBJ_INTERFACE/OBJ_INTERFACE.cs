/*
 * Defines the message identifiers and the binary packet classes for four object interfaces: a
 * dynamic area, a fixed area, a parameter set and a gauge-info object. Each interface holds a
 * numeric object ID plus GET, SET, CALL or PUSH codes. The nested IPack classes turn their public
 * fields into bytes in a fixed order with BitConverter, so the layout uses the host machine's byte
 * order and writes a bool as one byte. Each TryParse must read fields in exactly the order its
 * ToBytes writes them. Variable-length parts (strings, endpoints, arrays) are written as an int
 * length followed by the bytes.
 */
using FObjBase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Misc;

namespace LANROTEC.Thick.Base.OBJ_INTERFACE
{
    #region DYNAREA
    public class DYNAREA_OBJ_INTERFACE
    {
        public const UInt32 ID = 3866625;
        public const UInt16 GET_ADPOS = 0;
        public const UInt16 GET_SCANINFO = 1;
        public const UInt16 GET_CONTROLLER_STATE = 2;
        public const UInt16 GET_IO = 4;
        public const UInt16 GET_SYSTEM = 5;
        public const UInt16 GET_PROFILE = 6;
        public const UInt16 GET_BOLTMAP = 7;
        public const UInt16 GET_POSITION2 = 8;

        /// <summary>
        /// The PUSH codes reuse the GET code numbers one for one, so a code number alone does not
        /// show whether a message is a request or a push.
        /// </summary>
        public const UInt16 PUSH_ADPOS = 0;
        public const UInt16 PUSH_SCANINFO = 1;
        public const UInt16 PUSH_CONTROLLER_STATE = 2;
        public const UInt16 PUSH_IO = 4;
        public const UInt16 PUSH_SYSTEM = 5;
        public const UInt16 PUSH_PROFILE = 6;
        public const UInt16 PUSH_BOLTMAP = 7;
        public const UInt16 PUSH_POSITION2 = 8;

        /// <summary>
        /// Fixed 16-byte layout: thick at offset 0, position at 4, boltIndex at 8 and ad at 12,
        /// each a 4-byte int.
        /// </summary>
        public class Pack_GetADPos : IPack
        {
            public int thick;
            public int position;
            public int boltIndex;
            public int ad;

            public byte[] ToBytes()
            {
                List<byte> bs = new List<byte>();

                bs.AddRange(BitConverter.GetBytes(thick));
                bs.AddRange(BitConverter.GetBytes(position));
                bs.AddRange(BitConverter.GetBytes(boltIndex));
                bs.AddRange(BitConverter.GetBytes(ad));

                return bs.ToArray();
            }

            /// <summary>
            /// Reads without checking the length first, so an array shorter than 16 bytes makes
            /// BitConverter throw instead of making this return false.
            /// </summary>
            public bool TryParse(byte[] value)
            {
                int i = 0;

                thick = BitConverter.ToInt32(value, i);
                i += 4;

                position = BitConverter.ToInt32(value, i);
                i += 4;

                boltIndex = BitConverter.ToInt32(value, i);
                i += 4;

                ad = BitConverter.ToInt32(value, i);
                i += 4;

                return true;
            }
        }

        /// <summary>
        /// 当前的position因为,Host状态中没有,需要从DYNAREA获得
        /// </summary>
        public class Pack_Position2 : IPack
        {
            public int position;

            /// <summary>
            /// Output is exactly the 4 bytes of position.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> bs = new List<byte>();

                bs.AddRange(BitConverter.GetBytes(position));

                return bs.ToArray();
            }

            /// <summary>
            /// Reads only offset 0, so any bytes after the first four are ignored, and an array
            /// shorter than four bytes throws.
            /// </summary>
            public bool TryParse(byte[] value)
            {
                position = BitConverter.ToInt32(value, 0);

                return true;
            }
        }

        /// <summary>
        /// Wire layout of 43 bytes: three 4-byte sample values, two 1-byte bools, a 4-byte
        /// rolldown, a 1-byte direction and three 8-byte doubles.
        /// </summary>
        public class Pack_GetScanInfo : IPack
        {
            public int[] sampleAD = new int[3];
            public bool tempState;
            public bool datavalid;
            public int rolldown;
            public Misc.DIRECTION direction;
            public double width;
            public double filmVelocity;
            public double velocity;

            public byte[] ToBytes()
            {
                List<byte> bs = new List<byte>();
                for (int i = 0; i < 3; i++)
                {
                    bs.AddRange(BitConverter.GetBytes(sampleAD[i]));
                }
                bs.AddRange(BitConverter.GetBytes(tempState));
                bs.AddRange(BitConverter.GetBytes(datavalid));
                bs.AddRange(BitConverter.GetBytes(rolldown));
                // Direction is narrowed to one byte here, while Pack_GetGridRequest writes a
                // DIRECTION as a 4-byte int, so the two packs are not interchangeable on the wire.
                bs.Add((byte)direction);
                bs.AddRange(BitConverter.GetBytes(width));
                bs.AddRange(BitConverter.GetBytes(filmVelocity));
                bs.AddRange(BitConverter.GetBytes(velocity));
                return bs.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // 12 + 1 + 1 + 4 + 1 + 24 = 43, the exact size ToBytes produces. Longer input is
                // accepted and its extra bytes are ignored.
                if (value.Length < 3 * 4 + 1 + 1 + 4 + 1 + 8 + 8 + 8)
                    return false;

                int index = 0;
                for (int i = 0; i < 3; i++)
                {
                    sampleAD[i] = BitConverter.ToInt32(value, index);
                    index += 4;
                }
                tempState = BitConverter.ToBoolean(value, index);
                index += 1;
                datavalid = BitConverter.ToBoolean(value, index);
                index += 1;
                rolldown = BitConverter.ToInt32(value, index);
                index += 4;
                // The byte is cast without range checking, so any value from 0 to 255 becomes a
                // DIRECTION, even one the enum does not define.
                direction = (Misc.DIRECTION)value[index];
                index += 1;
                width = BitConverter.ToDouble(value, index);
                index += 8;
                filmVelocity = BitConverter.ToDouble(value, index);
                index += 8;
                velocity = BitConverter.ToDouble(value, index);
                index += 8;

                return true;
            }
        }

        public class Pack_GetControllerState : IPack
        {
            public Common.CTRL_STATE controller_state;
            public int autoscan_counter;

            /// <summary>
            /// 8 bytes: the state enum widened to a 4-byte int, then the counter.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> bs = new List<byte>();
                bs.AddRange(BitConverter.GetBytes((int)controller_state));
                bs.AddRange(BitConverter.GetBytes(autoscan_counter));

                return bs.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                if (value.Length < 4 + 4)
                    return false;

                int i = 0;

                // Any int is accepted as a CTRL_STATE, whether or not the enum defines it.
                controller_state = (Common.CTRL_STATE)BitConverter.ToInt32(value, i);
                i += 4;

                autoscan_counter = BitConverter.ToInt32(value, i);
                i += 4;

                return true;
            }
        }

        public class Pack_GetIO : IPack
        {
            public UInt16 iStatus;
            public UInt16 oStatus;

            /// <summary>
            /// 4 bytes: input status word at offset 0, output status word at offset 2.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> bs = new List<byte>();
                bs.AddRange(BitConverter.GetBytes(iStatus));
                bs.AddRange(BitConverter.GetBytes(oStatus));
                return bs.ToArray();
            }

            /// <summary>
            /// Has no length check, so fewer than 4 bytes makes BitConverter throw.
            /// </summary>
            public bool TryParse(byte[] value)
            {
                iStatus = BitConverter.ToUInt16(value, 0);
                oStatus = BitConverter.ToUInt16(value, 2);

                return true;
            }
        }

        public class Pack_GetSystem : IPack
        {
            public bool isConnect;
            public bool secuteLock;
            public int hrs;
            public string version;
            public Common.GAGE_TYPE gagetype;

            /// <summary>
            /// Layout: two bools, hrs, a length-prefixed version string, then gagetype. Because the
            /// string sits in the middle, the offset of gagetype depends on the string's byte
            /// length.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> bs = new List<byte>();
                bs.AddRange(BitConverter.GetBytes(isConnect));
                bs.AddRange(BitConverter.GetBytes(secuteLock));
                bs.AddRange(BitConverter.GetBytes(hrs));
                // The byte length comes from Converter.StringToBytes, so the prefix counts encoded
                // bytes, not characters.
                byte[] str = Converter.StringToBytes(version);
                bs.AddRange(BitConverter.GetBytes(str.Length));
                bs.AddRange(str);
                bs.AddRange(BitConverter.GetBytes((int)gagetype));

                return bs.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // 14 bytes is the size with an empty version: two bools (2), hrs (4), the length
                // prefix (4) and gagetype (4).
                int minLength = 1 + 1 + 4 + 4 + 4;
                if (value.Length < minLength)
                    return false;

                int i = 0;

                isConnect = BitConverter.ToBoolean(value, i);
                i += 1;

                secuteLock = BitConverter.ToBoolean(value, i);
                i += 1;

                hrs = BitConverter.ToInt32(value, i);
                i += 4;

                int len = BitConverter.ToInt32(value, i);
                i += 4;

                // Rejects negative lengths and lengths larger than the space left after the fixed
                // parts. For example, with a 17-byte input len may be at most 3. This runs before
                // the array is allocated, so a corrupt prefix cannot cause a huge allocation.
                if (len < 0 || len > value.Length - minLength)
                    return false;

                minLength += len;

                if (value.Length < minLength)
                    return false;

                byte[] str = new byte[len];
                Array.Copy(value, i, str, 0, len);
                i += len;

                version = Converter.BytesToString(str);

                // The read is at offset 10 + len. With len = 3 it reads bytes 13 to 16 of a
                // 17-byte input, which the checks above ensure are present.
                gagetype = (Common.GAGE_TYPE)BitConverter.ToInt32(value, i);
                i += 4;

                return true;
            }
        }

        public class Pack_GetProfile : IPack
        {
            public string ProductName;
            public int Target;
            public int Alarm;
            public int DataBoltNoBegin;
            public int DataBoltNoEnd;
            public int ScanBoltNoBegin;
            public int ScanBoltNoEnd;
            public double Comp;
            public int Shift;

            /// <summary>
            /// The write order differs from the field declaration order: the six ints come first,
            /// then Comp and Shift, and ProductName goes last, after its length prefix.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> bs = new List<byte>();
                bs.AddRange(BitConverter.GetBytes(Target));
                bs.AddRange(BitConverter.GetBytes(Alarm));
                bs.AddRange(BitConverter.GetBytes(DataBoltNoBegin));
                bs.AddRange(BitConverter.GetBytes(DataBoltNoEnd));
                bs.AddRange(BitConverter.GetBytes(ScanBoltNoBegin));
                bs.AddRange(BitConverter.GetBytes(ScanBoltNoEnd));
                bs.AddRange(BitConverter.GetBytes(Comp));
                bs.AddRange(BitConverter.GetBytes(Shift));
                byte[] str = Converter.StringToBytes(ProductName);
                bs.AddRange(BitConverter.GetBytes(str.Length));
                bs.AddRange(str);

                return bs.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // 40 bytes is the size with an empty name: six ints (24), Comp (8), Shift (4) and
                // the name length prefix (4).
                if (value.Length < 4 * 6 + 8 + 4 + 4)
                    return false;

                int i = 0;
                Target = BitConverter.ToInt32(value, i);
                i += 4;
                Alarm = BitConverter.ToInt32(value, i);
                i += 4;
                DataBoltNoBegin = BitConverter.ToInt32(value, i);
                i += 4;
                DataBoltNoEnd = BitConverter.ToInt32(value, i);
                i += 4;
                ScanBoltNoBegin = BitConverter.ToInt32(value, i);
                i += 4;
                ScanBoltNoEnd = BitConverter.ToInt32(value, i);
                i += 4;
                Comp = BitConverter.ToDouble(value, i);
                i += 8;
                Shift = BitConverter.ToInt32(value, i);
                i += 4;
                int len = BitConverter.ToInt32(value, i);
                i += 4;
                // At this point i is 40, so the name must fit in the bytes after the prefix. Any
                // trailing bytes beyond it are ignored.
                if (len < 0 || len > value.Length - i)
                    return false;
                byte[] str = new byte[len];
                Array.Copy(value, i, str, 0, len);
                i += len;
                ProductName = Converter.BytesToString(str);

                return true;
            }
        }

        /// <summary>
        /// 8 bytes: the bolt count, then the first bolt number.
        /// </summary>
        public class Pack_GetBoltmap : IPack
        {
            public int NBolts;
            public int FirstBoltNo;

            public byte[] ToBytes()
            {
                List<byte> bs = new List<byte>();
                bs.AddRange(BitConverter.GetBytes(NBolts));
                bs.AddRange(BitConverter.GetBytes(FirstBoltNo));
                return bs.ToArray();
            }

            /// <summary>
            /// Has no length check, so an input under 8 bytes throws from BitConverter.
            /// </summary>
            public bool TryParse(byte[] value)
            {
                NBolts = BitConverter.ToInt32(value, 0);
                FirstBoltNo = BitConverter.ToInt32(value, 4);

                return true;
            }
        }
    }
    #endregion

    #region FIXAREA 固定区线程的接口
    /// <summary>
    /// 固定区线程的接口
    /// </summary>
    public class FIX_OBJ_INTERFACE
    {
        /// <summary>
        /// This class carries only an object ID and one push code; it defines no packet classes.
        /// </summary>
        public const UInt32 ID = 806354945;
        public const UInt16 PUSH_TIMEGRID = 1;
    }
    #endregion

    #region QuaviVo 基本参数
    /// <summary>
    /// QuaviVo 基本参数
    /// </summary>
    public class QUAVIVO_OBJ_INTERFACE
    {
        public const UInt32 ID = 806289409;
        /// <summary>
        /// The GET, SET and PUSH parameter codes all share the value 0, so the message kind must be
        /// known apart from the code.
        /// </summary>
        public const UInt16 GET_PARAMS = 0;
        public const UInt16 SET_PARAMS = 0;
        public const UInt16 PUSH_PARAMS = 0;
        public const UInt16 CALL_GETACCESSINFO = 8;
        public const UInt16 CALL_SETACCESS = 9;
        public const UInt16 CALL_GETGRID = 10;

        /// <summary>
        /// Layout: a length-prefixed endpoint encoding followed by fixed fields totalling 23 bytes.
        /// These are the 4-byte poslen, five 2-byte values, the 4-byte jogvelocity, the 1-byte
        /// hasCRC and the 4-byte gridsmooth.
        /// </summary>
        public class Pack_Params : IPack
        {
            public IPEndPoint ep;
            public int poslen;
            public Common.MOTORTYPE motortype;
            public UInt16 posofgrid;
            public UInt16 ratio01;
            public UInt16 ratio02;
            public Int16 posoffset;
            public UInt32 jogvelocity;
            public bool hasCRC;
            public int gridsmooth;

            public byte[] ToBytes()
            {
                List<byte> res = new List<byte>();
                // The endpoint's byte form comes from Misc.Converter. Its length is written first
                // so that TryParse knows where the fixed fields start.
                byte[] str = Misc.Converter.IPEndPoint2Bytes(ep);
                res.AddRange(BitConverter.GetBytes(str.Length));
                res.AddRange(str);
                res.AddRange(BitConverter.GetBytes(poslen));
                // The motor type is narrowed to 2 bytes, and TryParse reads it back with ToUInt16.
                res.AddRange(BitConverter.GetBytes((ushort)motortype));
                res.AddRange(BitConverter.GetBytes(posofgrid));
                res.AddRange(BitConverter.GetBytes(ratio01));
                res.AddRange(BitConverter.GetBytes(ratio02));
                res.AddRange(BitConverter.GetBytes(posoffset));
                res.AddRange(BitConverter.GetBytes(jogvelocity));
                res.AddRange(BitConverter.GetBytes(hasCRC));
                res.AddRange(BitConverter.GetBytes(gridsmooth));

                return res.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // 27 bytes is the size when the endpoint encoding is empty: the 4-byte length
                // prefix plus the 23 bytes of fixed fields.
                int minLength = 4 + 4 + 2 + 2 + 2 + 2 + 2 + 4 + 1 + 4;
                if (value.Length < minLength)
                    return false;

                int i = 0;
                int len = BitConverter.ToInt32(value, i);
                i += 4;
                // Rejects a negative length, and any length that would leave too little room for
                // the fixed fields after the endpoint. For example, a 33-byte input allows len up
                // to 6.
                if (len < 0 || len > value.Length - minLength)
                    return false;
                minLength += len;
                if (value.Length < minLength)
                    return false;

                // The endpoint is decoded from the len bytes starting at offset 4. How they are
                // decoded is up to Misc.Converter.
                ep = Misc.Converter.Bytes2IPEndPoint(value, i, len);
                i += len;

                poslen = BitConverter.ToInt32(value, i);
                i += 4;

                motortype = (Common.MOTORTYPE)BitConverter.ToUInt16(value, i);
                i += 2;

                posofgrid = BitConverter.ToUInt16(value, i);
                i += 2;

                ratio01 = BitConverter.ToUInt16(value, i);
                i += 2;

                ratio02 = BitConverter.ToUInt16(value, i);
                i += 2;

                posoffset = BitConverter.ToInt16(value, i);
                i += 2;

                jogvelocity = BitConverter.ToUInt32(value, i);
                i += 4;

                hasCRC = BitConverter.ToBoolean(value, i);
                i += 1;

                gridsmooth = BitConverter.ToInt32(value, i);
                i += 1;

                return true;
            }
        }

        /// <summary>
        /// Carries an opaque byte block as a 4-byte length followed by the bytes.
        /// </summary>
        public class Pack_SetAccessRequest : IPack
        {
            public byte[] data;

            public byte[] ToBytes()
            {
                List<byte> bs = new List<byte>();
                // ToBytes needs data to be set; it reads data.Length directly.
                bs.AddRange(BitConverter.GetBytes(data.Length));
                bs.AddRange(data);

                return bs.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                if (value.Length < 4)
                    return false;

                int i = 0;
                int len = BitConverter.ToInt32(value, i);
                i += 4;

                // The block must fit in the bytes after the prefix. With a 10-byte input, len may
                // be 0 to 6, and any bytes beyond 4 + len are ignored.
                if (len < 0 || value.Length - 4 < len)
                    return false;

                data = new byte[len];
                Array.Copy(value, i, data, 0, len);
                i += len;

                return true;
            }
        }

        /// <summary>
        /// 4 bytes: the direction enum written as an int.
        /// </summary>
        public class Pack_GetGridRequest : IPack
        {
            public Misc.DIRECTION direction;

            public byte[] ToBytes()
            {
                List<byte> bs = new List<byte>();
                bs.AddRange(BitConverter.GetBytes((int)direction));
                return bs.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                if (value.Length < 4)
                    return false;

                int i = 0;
                // Any int is accepted as a DIRECTION, with no range check.
                direction = (Misc.DIRECTION)BitConverter.ToInt32(value, i);
                i += 4;

                return true;
            }
        }
    }
    #endregion

    #region GaugeInfo
    /// <summary>
    /// The GET, CALL and PUSH groups each reuse the numbers 1 and 2, so each code is only
    /// meaningful together with its message kind.
    /// </summary>
    public class GAGEINFO_OBJ_INTERFACE
    {
        public const uint ID = 806223873;
        public const UInt16 GET_STATE = 1;
        public const UInt16 GET_DATA = 2;

        public const UInt16 CALL_START = 1;
        public const UInt16 CALL_STOP = 2;

        public const UInt16 PUSH_STATE = 1;
        public const UInt16 PUSH_DATA = 2;

        /// <summary>
        /// 6 bytes: the 4-byte progress, then two 1-byte flags.
        /// </summary>
        public class Pack_State : IPack
        {
            public int progress;
            public bool ing;
            public bool dataOk;

            public byte[] ToBytes()
            {
                List<byte> bs = new List<byte>();
                bs.AddRange(BitConverter.GetBytes(progress));
                bs.AddRange(BitConverter.GetBytes(ing));
                bs.AddRange(BitConverter.GetBytes(dataOk));
                return bs.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                if (value.Length < 6)
                    return false;

                int i = 0;

                progress = BitConverter.ToInt32(value, i);
                i += 4;
                ing = BitConverter.ToBoolean(value, i);
                i += 1;
                dataOk = BitConverter.ToBoolean(value, i);
                i += 1;

                return true;
            }
        }

        /// <summary>
        /// Layout: posLen, posOfGrid, then the forward count and its ints, then the backward count
        /// and its ints. ToBytes reads both array lengths, so both arrays must be set before it is
        /// called.
        /// </summary>
        public class Pack_Data : IPack
        {
            public int posLen;
            public int posOfGrid;
            public int[] forwData;
            public int[] backwData;

            public byte[] ToBytes()
            {
                List<byte> bs = new List<byte>();
                bs.AddRange(BitConverter.GetBytes(posLen));
                bs.AddRange(BitConverter.GetBytes(posOfGrid));

                bs.AddRange(BitConverter.GetBytes(forwData.Length));
                for (int i = 0; i < forwData.Length; i++)
                {
                    bs.AddRange(BitConverter.GetBytes(forwData[i]));
                }

                bs.AddRange(BitConverter.GetBytes(backwData.Length));
                for (int i = 0; i < backwData.Length; i++)
                {
                    bs.AddRange(BitConverter.GetBytes(backwData[i]));
                }

                return bs.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // 16 bytes is the size with both arrays empty: posLen, posOfGrid and the two count
                // fields.
                int minLength = 16;

                if (value.Length < minLength)
                    return false;

                int i = 0;

                posLen = BitConverter.ToInt32(value, i);
                i += 4;

                posOfGrid = BitConverter.ToInt32(value, i);
                i += 4;

                int len = BitConverter.ToInt32(value, i);
                i += 4;

                // Compares the count in ints, not bytes. Worked example: 2 forward and 1 backward
                // value make a 28-byte input. The first len is 2, which is at most (28 - 16) / 4 =
                // 3, so minLength becomes 24.
                if (len < 0 || len > (value.Length - minLength) / 4)
                    return false;

                minLength += len * 4;
                if (value.Length < minLength)
                    return false;

                // A zero count leaves the array null rather than empty.
                forwData = null;
                if (len > 0)
                {
                    forwData = new int[len];
                    for (int j = 0; j < len; j++)
                    {
                        forwData[j] = BitConverter.ToInt32(value, i);
                        i += 4;
                    }
                }

                // The backward count is read straight after the forward ints. In the 28-byte
                // example i is 20 here, and the count is 1.
                len = BitConverter.ToInt32(value, i);
                i += 4;

                // minLength already includes the forward ints, so only the remaining bytes count.
                // In the example, (28 - 24) / 4 = 1 allows len = 1, and minLength becomes 28.
                if (len < 0 || len > (value.Length - minLength) / 4)
                    return false;

                minLength += len * 4;
                if (value.Length < minLength)
                    return false;

                // As with the forward data, a count of 0 leaves backwData null.
                backwData = null;
                if (len > 0)
                {
                    backwData = new int[len];
                    for (int j = 0; j < len; j++)
                    {
                        backwData[j] = BitConverter.ToInt32(value, i);
                        i += 4;
                    }
                }

                // Bytes after the backward data are not checked and are ignored.
                return true;
            }
        }
    }
    #endregion
}
