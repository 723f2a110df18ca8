/*
 * Defines the byte formats for a sample object: a parameter pack that describes sample cells and
 * features, and a state pack that carries the measured values for them. Each pack type has a
 * ToBytes that appends its fields in a fixed order with BitConverter, in host byte order, and a
 * TryParse that reads them back in the same order, so the two methods must always change together.
 * The top-level packs write an Int32 element count before each array and hand each element to its
 * nested type. Their parsers check every count against the bytes left in the buffer before they
 * allocate an array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LANROTEC.Thick.Base.OBJ_INTERFACE
{
    public class GETSAMPLE_OBJ_INTERFACE
    {
        //ID号(序列化数据的标志)!!!注意添加id后需要在OBJ_INTERFACE_ID中添加对应，给个描述注释
        public const UInt32 ID = 805502977;

        //对应原OBJ中的ProtocalIds.
        public const UInt16 GET_PARAMS = 0;
        public const UInt16 GET_STATE = 1;

        public const UInt16 SET_PARAMS = 0;

        public const UInt16 PUSH_PARAMS = 0;
        public const UInt16 PUSH_STATE = 1;
        /// <summary>
        /// MEMBERID_ENUM takes its values from the GET constants, and the SET and PUSH constants
        /// repeat the same numbers (PARAMS 0, STATE 1), so renumbering a member means changing it
        /// in every group.
        /// </summary>
        public enum MEMBERID_ENUM : ushort { PARAMS = GET_PARAMS, STATE = GET_STATE }


        //SampleCell
        public class Pack_Params_SampleCell
        {
            public bool enable;
            public bool justForCheck;
            public Int32 orgad;
            public Int32 position;


            /// <summary>
            /// Always 10 bytes: enable (1), justForCheck (1), orgad (4), position (4).
            /// Pack_Params.TryParse relies on this fixed size when it steps through the cells.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> datas = new List<byte>();
                datas.AddRange(BitConverter.GetBytes(this.enable));
                datas.AddRange(BitConverter.GetBytes(this.justForCheck));
                datas.AddRange(BitConverter.GetBytes(this.orgad));
                datas.AddRange(BitConverter.GetBytes(this.position));
                return datas.ToArray();
            }
            /// <summary>
            /// Reads one 10-byte cell at startIndex, and returns false without touching any field
            /// when fewer than 10 bytes remain.
            /// </summary>
            public bool TryParse(byte[] value, int startIndex)
            {
                if (value.Length - startIndex < 10) return false;
                int index = startIndex;
                this.enable = BitConverter.ToBoolean(value, index); index += 1;
                this.justForCheck = BitConverter.ToBoolean(value, index); index += 1;
                this.orgad = BitConverter.ToInt32(value, index); index += 4;
                this.position = BitConverter.ToInt32(value, index); index += 4;
                return true;
            }
        }
        /// <summary>
        /// Fixed 9-byte record: enable (1), startpos (4), endpos (4).
        /// </summary>
        public class Pack_Params_SampleFeature
        {
            public bool enable;
            public Int32 startpos;
            public Int32 endpos;

            public byte[] ToBytes()
            {
                List<byte> datas = new List<byte>();
                datas.AddRange(BitConverter.GetBytes(this.enable));
                datas.AddRange(BitConverter.GetBytes(this.startpos));
                datas.AddRange(BitConverter.GetBytes(this.endpos));
                return datas.ToArray();
            }
            /// <summary>
            /// Reads one 9-byte feature at startIndex; when fewer than 9 bytes remain it returns
            /// false and the fields keep their old values.
            /// </summary>
            public bool TryParse(byte[] value, int startIndex)
            {
                if (value.Length - startIndex < 9) return false;
                int index = startIndex;
                this.enable = BitConverter.ToBoolean(value, index); index += 1;
                this.startpos = BitConverter.ToInt32(value, index); index += 4;
                this.endpos = BitConverter.ToInt32(value, index); index += 4;
                return true;
            }

        }

        //参数
        public class Pack_Params : FObjBase.IPack
        {
            public bool enable;
            public Int32 interval;
            public UInt32 velocity;
            public Int32 range;
            public Int32 window;
            public Pack_Params_SampleCell[] samples;
            public Int32 search;
            public Pack_Params_SampleFeature[] features;

            /// <summary>
            /// The layout is six scalars (21 bytes), then the sample count and the 10-byte samples,
            /// then the feature count and the 9-byte features. search is written before the arrays
            /// even though it is declared after samples. Both arrays must be non-null because their
            /// Length is read. Example: 2 samples and 1 feature give 21 + 4 + 20 + 4 + 9 = 58
            /// bytes.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> datas = new List<byte>();
                datas.AddRange(BitConverter.GetBytes(this.enable));
                datas.AddRange(BitConverter.GetBytes(this.interval));
                datas.AddRange(BitConverter.GetBytes(this.velocity));
                datas.AddRange(BitConverter.GetBytes(this.range));
                datas.AddRange(BitConverter.GetBytes(this.window));
                datas.AddRange(BitConverter.GetBytes(this.search));
                datas.AddRange(BitConverter.GetBytes(this.samples.Length));
                foreach (var s in samples)
                {
                    datas.AddRange(s.ToBytes());
                }
                datas.AddRange(BitConverter.GetBytes(this.features.Length));
                foreach (var f in features)
                {
                    datas.AddRange(f.ToBytes());
                }
                return datas.ToArray();
            }
            public bool TryParse(byte[] value)
            {
                // 29 is the size when both arrays are empty: 21 bytes of scalars plus the two
                // 4-byte counts.
                int minLength = 29;
                if (value.Length < minLength) return false;
                int index = 0;
                this.enable = BitConverter.ToBoolean(value, index); index += 1;
                this.interval = BitConverter.ToInt32(value, index); index += 4;
                this.velocity = BitConverter.ToUInt32(value, index); index += 4;
                this.range = BitConverter.ToInt32(value, index); index += 4;
                this.window = BitConverter.ToInt32(value, index); index += 4;
                this.search = BitConverter.ToInt32(value, index); index += 4;
                // Once this point is reached, a false return leaves the scalars, and possibly
                // samples, already overwritten.
                Int32 cnt = BitConverter.ToInt32(value, index); index += 4;
                // The count is limited to the number of 10-byte cells that could fit after the
                // fixed 29 bytes, and this is checked before any multiplication. A negative or
                // corrupt count therefore cannot overflow cnt * 10 or cause a huge allocation.
                // With a 58-byte buffer the limit is (58 - 29) / 10 = 2.
                if (cnt < 0 || cnt > (value.Length - minLength) / 10) return false;
                // minLength now covers the sample block and the feature count that is still to be
                // read, so the ToInt32 after the loop stays in range.
                minLength += cnt * (10);
                if (value.Length < minLength) return false;
                samples = new Pack_Params_SampleCell[cnt];
                for (int i = 0; i < cnt; i++)
                {
                    this.samples[i] = new Pack_Params_SampleCell();
                    // The length test above has already guaranteed the 10 bytes, so the cell's own
                    // result does not need checking here.
                    this.samples[i].TryParse(value, index);
                    index += 10;
                }

                cnt = BitConverter.ToInt32(value, index); index += 4;
                // Same bound for the features, taken from the bytes left after the samples. In the
                // 58-byte example minLength is 49 at this point, so at most (58 - 49) / 9 = 1
                // feature is allowed.
                if (cnt < 0 || cnt > (value.Length - minLength) / 9) return false;
                minLength += cnt * 9;
                if (value.Length < minLength) return false;
                features = new Pack_Params_SampleFeature[cnt];
                for (int i = 0; i < cnt; i++)
                {
                    this.features[i] = new Pack_Params_SampleFeature();
                    this.features[i].TryParse(value, index);
                    index += 9;
                }
                // Bytes after the last feature are ignored.
                return true;
            }

        }
        //状态
        public class Pack_State_SampleCell
        {
            public Int32 ad;
            public Int32 value;
            /// <summary>
            /// Fixed 8 bytes: ad, then value.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> datas = new List<byte>();
                datas.AddRange(BitConverter.GetBytes(this.ad));
                datas.AddRange(BitConverter.GetBytes(this.value));
                return datas.ToArray();
            }
            /// <summary>
            /// cnt is always 8 and is set before the length check; Pack_State adds it to its index
            /// after each successful read.
            /// </summary>
            public bool TryParse(byte[] value, int startIndex, out int cnt)
            {
                cnt = 8;
                if (value.Length - startIndex < cnt) return false;
                int index = startIndex;
                this.ad = BitConverter.ToInt32(value, index); index += 4;
                this.value = BitConverter.ToInt32(value, index); index += 4;
                return true;
            }

        }
        public class Pack_State_SampleFeature
        {
            public double maxRelevancy;
            public Int32 maxOffset;
            public int[] scanData;
            /// <summary>
            /// Variable size: maxRelevancy (8), maxOffset (4), an Int32 count, then that many Int32
            /// values. A null scanData is written as count 0, and TryParse turns a count of 0 back
            /// into null. So null and an empty array produce the same bytes, and both read back as
            /// null.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> datas = new List<byte>();
                datas.AddRange(BitConverter.GetBytes(this.maxRelevancy));
                datas.AddRange(BitConverter.GetBytes(this.maxOffset));
                if (this.scanData == null)
                {
                    datas.AddRange(BitConverter.GetBytes(0));
                }
                else
                {
                    datas.AddRange(BitConverter.GetBytes(this.scanData.Length));
                    for (int i = 0; i < this.scanData.Length; i++)
                    {
                        datas.AddRange(BitConverter.GetBytes(this.scanData[i]));
                    }
                }
                return datas.ToArray();
            }
            public bool TryParse(byte[] value, int startIndex, out int cnt)
            {
                // cnt starts as the 16-byte header size; on success it becomes the whole record
                // size, which the caller uses to advance.
                cnt = 16;
                if (value.Length - startIndex < cnt) return false;
                int index = startIndex;
                this.maxRelevancy = BitConverter.ToDouble(value, index); index += 8;
                this.maxOffset = BitConverter.ToInt32(value, index); index += 4;
                int tcnt = BitConverter.ToInt32(value, index); index += 4;
                // The value count is checked against the bytes after the header before it is
                // multiplied. Example: 40 bytes from startIndex allow at most (40 - 16) / 4 = 6
                // values, and cnt then becomes 16 + 24 = 40. If this check fails, maxRelevancy and
                // maxOffset have already been assigned.
                if (tcnt < 0 || tcnt > (value.Length - startIndex - cnt) / 4) return false;
                cnt = cnt + tcnt * 4;
                if (value.Length - startIndex < cnt) return false;
                if (tcnt > 0)
                {
                    this.scanData = new int[tcnt];
                    for (int i = 0; i < tcnt; i++)
                    {
                        this.scanData[i] = BitConverter.ToInt32(value, index); index += 4;
                    }
                }
                else
                {
                    this.scanData = null;
                }

                return true;
            }

        }
        public class Pack_State
        {

            public Int32 posOfGrid;
            public Pack_State_SampleCell[] samples;
            public Pack_State_SampleFeature[] features;
            /// <summary>
            /// Writes posOfGrid, the sample count, the 8-byte samples, the feature count, then the
            /// variable-length features. Both arrays must be non-null.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> datas = new List<byte>();
                datas.AddRange(BitConverter.GetBytes(this.posOfGrid));
                datas.AddRange(BitConverter.GetBytes(this.samples.Length));
                for (int i = 0; i < this.samples.Length; i++)
                {
                    datas.AddRange(this.samples[i].ToBytes());
                }
                datas.AddRange(BitConverter.GetBytes(this.features.Length));
                for (int i = 0; i < this.features.Length; i++)
                {
                    datas.AddRange(this.features[i].ToBytes());
                }
                return datas.ToArray();
            }
            /// <summary>
            /// 解包
            /// </summary>
            public bool TryParse(byte[] value)
            {
                int startIndex = 0;
                // 12 bytes is posOfGrid plus both counts, which is the size when there are no
                // elements.
                int cnt = 12;
                if ((value.Length - startIndex) < cnt) return false;
                int index = startIndex;
                this.posOfGrid = BitConverter.ToInt32(value, index); index += 4;
                Int32 slen = BitConverter.ToInt32(value, index); index += 4;
                // Each sample needs 8 bytes, so the count is limited by the bytes after the count
                // field.
                if (slen < 0 || slen > (value.Length - index) / 8) return false;
                samples = new Pack_State_SampleCell[slen];
                for (int i = 0; i < slen; i++)
                {
                    this.samples[i] = new Pack_State_SampleCell();
                    int clen;
                    // Here each element's result is checked, and the size it reports moves index
                    // forward. This is needed because features vary in length.
                    if (!samples[i].TryParse(value, index, out clen)) return false;
                    index += clen;
                    cnt += clen;
                }
                // The sample bound only proves that the samples fit, so the feature count needs
                // its own 4-byte check.
                if (value.Length - index < 4) return false;
                slen = BitConverter.ToInt32(value, index); index += 4;
                // 16 is the size of the smallest feature (one with no scan data), so this is only
                // an upper bound. Each feature's real size is checked in the loop.
                if (slen < 0 || slen > (value.Length - index) / 16) return false;
                features = new Pack_State_SampleFeature[slen];
                for (int i = 0; i < slen; i++)
                {
                    this.features[i] = new Pack_State_SampleFeature();
                    int clen;
                    // A failing feature returns false with the earlier samples and features
                    // already stored.
                    if (!features[i].TryParse(value, index, out clen)) return false;
                    index += clen;
                    cnt += clen;
                }
                return true;
            }


        }


    }
}
