/*
 * Defines the wire protocol of the bulk-data object: an interface ID, the function and push
 * numbers, and the packet classes that turn each request, reply and push into bytes and back. Each
 * packet's ToBytes appends its fields with BitConverter in a fixed order, and its TryParse reads
 * them back in the same order. TryParse first checks a minimum length and returns false instead of
 * throwing when the buffer is too short. Variable-length packets write an Int32 element count
 * before their elements and reject a count larger than the remaining bytes can hold. The frame and
 * trend replies derive from their request packets, so a reply echoes the request fields at its
 * front before adding results.
 */
namespace LANROTEC.Thick.BulkDataModule
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using FObjBase;

    /// <summary>
    /// Groups the interface ID, the function and push numbers, and the nested packet types, which
    /// are reached as BULKDATA_OBJ_INTERFACE.Name.
    /// </summary>
    public class BULKDATA_OBJ_INTERFACE
    {
        /// <summary>
        /// 接口ID
        /// </summary>
        public const uint ID = 3932161;

        /// <summary>
        /// 读参数 Pack_Params
        /// </summary>
        public const ushort GET_PARAMS = 15;

        /// <summary>
        /// 获取单帧信息 Pack_CallGetFrameDataParam Pack_CallGetFrameDataReturn
        /// </summary>
        public const ushort CALL_GET_FRAMEDATA = 1;
        /// <summary>
        /// 关闭推送 Pack_CallClosePushFrameData
        /// </summary>
        public const ushort CALL_CLOSE_PUSH_FRAMEDATA = 2;
        /// <summary>
        /// 获取有效bk范围内曲线 Pack_CallGetTrendDataParam Pack_CallGetTrendDataReturn
        /// </summary>
        public const ushort CALL_GET_TRENDDATA = 3;
        /// <summary>
        /// 关闭推完曲线 Pack_CallClosePushTrendData
        /// </summary>
        public const ushort CALL_CLOSE_PUSH_TRENDDATA = 4;
        /// <summary>
        /// 清空
        /// </summary>
        public const ushort CALL_CLEAR = 6;
        /// <summary>
        /// 推送最新一帧 Pack_CallPushNewFrameDataParam Pack_CallPushNewFrameDataReturn
        /// </summary>
        public const ushort CALL_PUSH_NEWFRAMEDATA = 7;
        /// <summary>
        /// 关闭推送 Pack_CallClosePushNewFrameData
        /// </summary>
        public const ushort CALL_CLOSE_PUSH_NEWFRAMEDATA = 8;
        /// <summary>
        /// 请求发送指定bookmark的帧的信息 Pack_CallGetFrameDataMixRequest Pack_CallGetFrameDataMixReponse
        /// </summary>
        public const ushort CALL_GET_FRAMEDATAMIX = 9;
        /// <summary>
        /// 结束推送 Pack_CallClosePushFrameDataMixRequest
        /// </summary>
        public const ushort CALL_CLOSE_PUSH_FRAMEDATAMIX = 10;
        /// <summary>
        /// 获取最新10个 Pack_CallGetListReponse
        /// </summary>
        public const ushort CALL_GET_LIST_NEW_10 = 11;
        /// <summary>
        /// 获取最新10个以外的其他 Pack_CallGetListReponse
        /// </summary>
        public const ushort CALL_GET_LIST_OTHER = 12;

        /// <summary>
        /// 参数推送   Pack_Params
        /// </summary>
        public const ushort PUSH_PARAMS = 15;
        /// <summary>
        /// 内容推送 Pack_PushChanged
        /// </summary>
        public const ushort PUSH_CHANGED = 16;

        // The names BulkDataServiceClient uses for the same ids.
        public const ushort funID_GetFrameData = CALL_GET_FRAMEDATA, funID_ClosePushFrameData = CALL_CLOSE_PUSH_FRAMEDATA,
            funID_GetTrendData = CALL_GET_TRENDDATA, funID_ClosePushTrendData = CALL_CLOSE_PUSH_TRENDDATA, funID_ClearAll = CALL_CLEAR,
            funID_PushNewFrameData = CALL_PUSH_NEWFRAMEDATA, funID_ClosePushNewFrameData = CALL_CLOSE_PUSH_NEWFRAMEDATA,
            funID_GetFrameData2 = CALL_GET_FRAMEDATAMIX, funID_ClosePushFrameData2 = CALL_CLOSE_PUSH_FRAMEDATAMIX,
            funID_RequestList = CALL_GET_LIST_NEW_10, funID_RequestList2 = CALL_GET_LIST_OTHER,
            infoID_Params = PUSH_PARAMS, infoID_Changed = PUSH_CHANGED;

        /// <summary>
        /// Request for CALL_PUSH_NEWFRAMEDATA, carrying only the mix mask in four bytes;
        /// Pack_CallClosePushNewFrameData reuses this exact layout.
        /// </summary>
        public class Pack_CallPushNewFrameDataParam: IPack
        {
            /// <summary>
            /// 掩码
            /// </summary>
            public Int32 mix;

            /// <summary>
            /// Produces exactly 4 bytes in the machine's byte order, which is the order
            /// BitConverter uses.
            /// </summary>
            public virtual byte[] ToBytes()
            {
                List<byte> d = new List<byte>();
                d.AddRange(BitConverter.GetBytes(mix));
                return d.ToArray();
            }

            /// <summary>
            /// Accepts any buffer of at least 4 bytes and ignores bytes after them; a shorter
            /// buffer returns false and leaves mix unchanged.
            /// </summary>
            public virtual bool TryParse(byte[] value)
            {
                int len = 4;

                if (value.Length < len)
                    return false;

                int n = 0;
                mix = BitConverter.ToInt32(value, n);
                n += 4;


                return true;
            }
        }

        /// <summary>
        /// Reply to CALL_PUSH_NEWFRAMEDATA: the echoed mix, then the frame's bookmark, time, type
        /// and Int32 values. A packet nobody filled keeps bookmark -1, dt MinValue and type
        /// INVALID.
        /// </summary>
        public class Pack_CallPushNewFrameDataReturn : Pack_CallPushNewFrameDataParam
        {
            /// <summary>
            /// 当前BK
            /// </summary>
            public Int32 bookmark = -1;

            /// <summary>
            /// 与 timemark对应
            /// </summary>
            public DateTime dt = DateTime.MinValue;

            /// <summary>
            /// 数据类型
            /// </summary>
            public FR_DATA_TYPE type = FR_DATA_TYPE.INVALID;

            public Int32[] result = null;

            /// <summary>
            /// Layout is mix(4), bookmark(4), dt ticks(8), type as one byte, count(4), then count
            /// Int32 values, so 21 bytes plus 4 per value; a null result is written as count 0. The
            /// byte cast keeps only the low 8 bits of the enum value.
            /// </summary>
            public override byte[] ToBytes()
            {
                List<byte> d = new List<byte>();
                d.AddRange(BitConverter.GetBytes(mix));
                d.AddRange(BitConverter.GetBytes(bookmark));
                d.AddRange(BitConverter.GetBytes(dt.Ticks));
                d.Add((byte)type);
                int len = 0;
                if (result != null) len = result.Length;
                d.AddRange(BitConverter.GetBytes(len));
                if (len > 0)
                {
                    foreach (Int32 item in result)
                        d.AddRange(BitConverter.GetBytes(item));
                }
                return d.ToArray();
            }

            public override bool TryParse(byte[] value)
            {
                // 21-byte fixed part, which is also the size of a reply that carries no values.
                int len = 4 + 4 + 8 + 1 + 4;
                if (value.Length < len)
                    return false;

                int n = 0;
                mix = BitConverter.ToInt32(value, n);
                n += 4;
                bookmark = BitConverter.ToInt32(value, n);
                n += 4;
                dt = new DateTime(BitConverter.ToInt64(value, n));
                n += 8;
                // Reads type from a single byte to match the byte cast in ToBytes; FR_DATA stores
                // its type in four bytes instead.
                type = (FR_DATA_TYPE)(value[n]);
                n += 1;

                int cnt = BitConverter.ToInt32(value, n);
                n += 4;

                // Rejects a count the remaining bytes cannot hold. For a 33-byte buffer, (33 - 21)
                // / 4 = 3, so a count of 3 is read and a count of 4 returns false. A negative
                // count passes this check and takes the null branch.
                if (cnt > (value.Length - len) / 4)
                    return false;

                if (cnt > 0)
                {
                    result = new Int32[cnt];
                    for (int i = 0; i < cnt; i++)
                    {
                        result[i] = BitConverter.ToInt32(value, n);
                        n += 4;
                    }
                }
                else
                {
                    // A zero or negative count gives null rather than an empty array, which
                    // mirrors ToBytes writing null as count 0.
                    result = null;
                }

                return true;
            }

        }

        /// <summary>
        /// Close request for the new-frame push; it carries only the inherited mix and serialises
        /// the same 4 bytes.
        /// </summary>
        public class Pack_CallClosePushNewFrameData: Pack_CallPushNewFrameDataParam
        {

        }

        /// <summary>
        /// Request for CALL_GET_FRAMEDATA: NeedPush plus the inherited bm and mix. NeedPush is
        /// written first, so these bytes do not begin with the base class's bm-then-mix layout.
        /// </summary>
        public class Pack_CallGetFrameDataParam : Pack_CallClosePushFrameData
        {
            /// <summary>
            /// 是否需要推送
            /// </summary>
            public Boolean NeedPush;

            /// <summary>
            /// 9 bytes: NeedPush as one byte (BitConverter writes a bool as 1 or 0), then bm, then
            /// mix.
            /// </summary>
            public override byte[] ToBytes()
            {
                List<byte> d = new List<byte>();
                d.AddRange(BitConverter.GetBytes(this.NeedPush));
                d.AddRange(BitConverter.GetBytes(bm));
                d.AddRange(BitConverter.GetBytes(mix));
                return d.ToArray();
            }

            public override bool TryParse(byte[] value)
            {
                int len = 1 + 4 + 4;
                if (value.Length < len)
                    return false;

                int n = 0;
                // BitConverter.ToBoolean treats any nonzero byte as true.
                this.NeedPush = BitConverter.ToBoolean(value, n);
                n++;

                bm = BitConverter.ToInt32(value, n);
                n += 4;

                mix = BitConverter.ToInt32(value, n);
                n += 4;
                return true;
            }

        }

        /// <summary>
        /// Reply to CALL_GET_FRAMEDATA: the 9 request bytes are echoed first, followed by the frame
        /// fields, a bolt index range and the values.
        /// </summary>
        public class Pack_CallGetFrameDataReturn : Pack_CallGetFrameDataParam
        {
            /// <summary>
            /// 当前BK
            /// </summary>
            public Int32 bookmark = -1;

            /// <summary>
            /// 与 timemark对应
            /// </summary>
            public DateTime dt = DateTime.MinValue;

            /// <summary>
            /// 数据类型
            /// </summary>
            public FR_DATA_TYPE type = FR_DATA_TYPE.INVALID;

            public Int32[] result = null;

            public Int32 fromBoltIndex = 0;
            public Int32 toBoltIndex = 0;
            /// <summary>
            /// Order is NeedPush, bm, mix, bookmark, dt ticks, fromBoltIndex, toBoltIndex, type as
            /// one byte, count, values. Here type comes after the bolt indexes, whereas in the
            /// new-frame reply it follows dt. TryParse must read in exactly this order.
            /// </summary>
            public override byte[] ToBytes()
            {
                List<byte> d = new List<byte>();

                d.AddRange(BitConverter.GetBytes(this.NeedPush));
                d.AddRange(BitConverter.GetBytes(bm));
                d.AddRange(BitConverter.GetBytes(mix));
                d.AddRange(BitConverter.GetBytes(bookmark));
                d.AddRange(BitConverter.GetBytes(dt.Ticks));
                d.AddRange(BitConverter.GetBytes(fromBoltIndex));
                d.AddRange(BitConverter.GetBytes(toBoltIndex));
                d.Add((byte)type);

                if (result != null)
                {
                    d.AddRange(BitConverter.GetBytes(result.Length));
                    foreach (Int32 item in result)
                        d.AddRange(BitConverter.GetBytes(item));
                }
                else
                {
                    d.AddRange(BitConverter.GetBytes(0));
                }
                return d.ToArray();
            }

            public override bool TryParse(byte[] value)
            {
                // 34-byte fixed part: 1 + 4 + 4 + 4 + 8 + 4 + 4 + 1 + 4.
                int len = 1 + 4 + 4 + 4 + 8 + 4 + 4 + 1+ 4 ;
                if (value.Length < len)
                    return false;

                int n = 0;


                this.NeedPush = BitConverter.ToBoolean(value, n);
                n++;

                bm = BitConverter.ToInt32(value, n);
                n += 4;

                mix = BitConverter.ToInt32(value, n);
                n += 4;

                bookmark = BitConverter.ToInt32(value, n);
                n += 4;

                dt = new DateTime(BitConverter.ToInt64(value, n));
                n += 8;

                fromBoltIndex = BitConverter.ToInt32(value, n);
                n += 4;

                toBoltIndex = BitConverter.ToInt32(value, n);
                n += 4;

                type = (FR_DATA_TYPE)(value[n]);
                n += 1;

                int cnt = BitConverter.ToInt32(value, n);
                n += 4;

                // Same bound as the new-frame reply: a 46-byte buffer allows (46 - 34) / 4 = 3
                // values, and a larger count returns false.
                if (cnt > (value.Length - len) / 4)
                    return false;

                if (cnt > 0)
                {
                    result = new Int32[cnt];
                    for (int i = 0; i < cnt; i++)
                    {
                        result[i] = BitConverter.ToInt32(value, n);
                        n += 4;
                    }
                }
                else
                {
                    // A zero or negative count leaves result null.
                    result = null;
                }

                return true;
            }
        }

        /// <summary>
        /// Close request for a frame push: bm and mix, 8 bytes. It is also the base of the frame
        /// request and reply, which reuse these two fields but write them in their own order.
        /// </summary>
        public class Pack_CallClosePushFrameData: IPack
        {
            /// <summary>
            /// BoltNo
            /// </summary>
            public Int32 bm;

            /// <summary>
            /// 掩码
            /// </summary>
            public Int32 mix;

            public virtual byte[] ToBytes()
            {
                List<byte> d = new List<byte>();
                d.AddRange(BitConverter.GetBytes(bm));
                d.AddRange(BitConverter.GetBytes(mix));
                return d.ToArray();
            }

            /// <summary>
            /// Needs at least 8 bytes and ignores any bytes after them.
            /// </summary>
            public virtual bool TryParse(byte[] value)
            {
                int len = 8;

                if (value.Length < len)
                    return false;

                int n = 0;
                bm = BitConverter.ToInt32(value, n);
                n += 4;

                mix = BitConverter.ToInt32(value, n);
                n += 4;


                return true;
            }
        }

        /// <summary>
        /// Request for CALL_GET_TRENDDATA: NeedPush, a minimum acceptable point count len, and the
        /// inherited mix and bolt number range, 17 bytes in all.
        /// </summary>
        public class Pack_CallGetTrendDataParam : Pack_CallClosePushTrendData
        {
            /// <summary>
            /// 是否需要推送
            /// </summary>
            public Boolean NeedPush;

            /// <summary>
            /// 最低可接受的点数
            /// </summary>
            public Int32 len;


            /// <summary>
            /// Field order is NeedPush, len, mix, fromBoltNo, toBoltNo, which differs from the base
            /// class's mix-first order.
            /// </summary>
            public override byte[] ToBytes()
            {
                List<byte> d = new List<byte>();

                d.AddRange(BitConverter.GetBytes(NeedPush));
                d.AddRange(BitConverter.GetBytes(len));
                d.AddRange(BitConverter.GetBytes(mix));
                d.AddRange(BitConverter.GetBytes(fromBoltNo));
                d.AddRange(BitConverter.GetBytes(toBoltNo));

                return d.ToArray();
            }

            public override bool TryParse(byte[] value)
            {
                // This local len shadows the field of the same name, which is why the field is
                // assigned through this.len below.
                int len = 1 + 4 + 4 + 4 + 4;

                if (value.Length < len)
                    return false;

                int n = 0;

                NeedPush = BitConverter.ToBoolean(value, n);
                n++;

                this.len = BitConverter.ToInt32(value, n);
                n += 4;

                mix = BitConverter.ToInt32(value, n);
                n += 4;

                fromBoltNo = BitConverter.ToInt32(value, n);
                n += 4;

                toBoltNo = BitConverter.ToInt32(value, n);
                n += 4;

                return true;
            }
        }

        /// <summary>
        /// Reply to CALL_GET_TRENDDATA: the 17 request bytes, then edit_position, then a count and
        /// that many 20-byte TrendDataCell records.
        /// </summary>
        public class Pack_CallGetTrendDataReturn : Pack_CallGetTrendDataParam
        {
            /// <summary>
            /// 对应曲线数据
            /// </summary>
            public TrendDataCell[] result = null;

            /// <summary>
            /// A new reply holds 1 here; the value travels as a plain Int32 right after toBoltNo.
            /// </summary>
            public Int32 edit_position = 1;

            /// <summary>
            /// Each cell contributes its own 20 bytes through TrendDataCell.ToBytes; a null result
            /// is written as count 0.
            /// </summary>
            public override byte[] ToBytes()
            {
                List<byte> d = new List<byte>();

                d.AddRange(BitConverter.GetBytes(NeedPush));
                d.AddRange(BitConverter.GetBytes(len));
                d.AddRange(BitConverter.GetBytes(mix));
                d.AddRange(BitConverter.GetBytes(fromBoltNo));
                d.AddRange(BitConverter.GetBytes(toBoltNo));
                d.AddRange(BitConverter.GetBytes(edit_position));


                if (result != null)
                {
                    d.AddRange(BitConverter.GetBytes(result.Length));
                    foreach (TrendDataCell item in result)
                        d.AddRange(item.ToBytes());
                }
                else
                {
                    d.AddRange(BitConverter.GetBytes(0));
                }

                return d.ToArray();
            }

            public override bool TryParse(byte[] value)
            {
                // 25-byte fixed part: the 17 request bytes, then edit_position and the count.
                int len = 1 + 4 + 4 + 4 + 4 + 4 + 4;

                if (value.Length < len)
                    return false;

                int n = 0;

                NeedPush = BitConverter.ToBoolean(value, n);
                n++;

                this.len = BitConverter.ToInt32(value, n);
                n += 4;

                mix = BitConverter.ToInt32(value, n);
                n += 4;

                fromBoltNo = BitConverter.ToInt32(value, n);
                n += 4;

                toBoltNo = BitConverter.ToInt32(value, n);
                n += 4;

                edit_position = BitConverter.ToInt32(value, n);
                n += 4;

                int cnt = BitConverter.ToInt32(value, n);
                n += 4;

                // 20 is the size of one TrendDataCell (8 tick bytes and three Int32s). For
                // example, an 85-byte buffer allows (85 - 25) / 20 = 3 cells.
                if (cnt > (value.Length - len) / 20)
                    return false;

                if (cnt > 0)
                {
                    result = new TrendDataCell[cnt];
                    for (int i = 0; i < cnt; i++)
                    {
                        result[i] = new TrendDataCell();
                        // If a cell fails to parse, the method returns false while result still
                        // holds the cells read before it.
                        if (!result[i].TryParse(value, n))
                        {
                            return false;
                        }
                        // Advances by the fixed cell size because TrendDataCell.TryParse does not
                        // report how many bytes it consumed.
                        n+=20;
                    }
                }
                else
                {
                    result = null;
                }

                return true;
            }
        }

        /// <summary>
        /// Close request for a trend push: mix and the bolt number range, 12 bytes. It is the base
        /// of the trend request and reply.
        /// </summary>
        public class Pack_CallClosePushTrendData: IPack
        {
            /// <summary>
            /// 掩码
            /// </summary>
            public Int32 mix;

            /// <summary>
            /// 推送的 换号 范围
            /// </summary>
            public Int32 fromBoltNo;
            /// <summary>
            /// 推送的 换号 范围
            /// </summary>
            public Int32 toBoltNo;

            public virtual byte[] ToBytes()
            {
                List<byte> d = new List<byte>();

                d.AddRange(BitConverter.GetBytes(mix));
                d.AddRange(BitConverter.GetBytes(fromBoltNo));
                d.AddRange(BitConverter.GetBytes(toBoltNo));

                return d.ToArray();
            }

            public virtual bool TryParse(byte[] value)
            {
                int len = 4 + 4 +4;
                if (value.Length < len)
                    return false;

                int n = 0;
                mix = BitConverter.ToInt32(value, n);
                n += 4;

                fromBoltNo = BitConverter.ToInt32(value, n);
                n += 4;

                toBoltNo = BitConverter.ToInt32(value, n);
                n += 4;

                return true;
            }
        }

        /// <summary>
        /// 返回表
        /// </summary>
        public class Pack_CallGetListReponse: IPack2
        {
            /// <summary>
            /// Entries are written and read in list order, with their count written ahead of them.
            /// </summary>
            public List<FR_DATA> list = new List<FR_DATA>();

            /// <summary>
            /// Each FR_DATA writes 20 bytes plus 4 per value, so two entries of 3 values each give
            /// 4 + 2 * 32 = 68 bytes.
            /// </summary>
            public virtual byte[] ToBytes()
            {
                List<byte> d = new List<byte>();
                d.AddRange(BitConverter.GetBytes(list.Count));
                for (int i = 0; i < list.Count; i++)
                {
                    d.AddRange(list[i].ToBytes());
                }
                return d.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                int index;
                return TryParse(value, 0, out index);
            }

            /// <summary>
            /// Reads from index and reports through cnt how many bytes were consumed, so the packet
            /// can sit inside a larger buffer. cnt starts at 4 for the count and grows by each
            /// entry's size.
            /// </summary>
            public bool TryParse(byte[] value, int index, out int cnt)
            {
                cnt = 0 + 4;
                if (value.Length < index + cnt)
                    return false;

                int n = index;

                int len = BitConverter.ToInt32(value, n);
                n += 4;
                // Clears the list first so a reused packet holds only newly parsed entries; a
                // failure partway through leaves the entries parsed before it in the list.
                list.Clear();
                // A zero or negative count yields an empty list and consumes only the 4 count
                // bytes.
                if (len <= 0)
                {
                    return true;
                }

                for (int i = 0; i < len; i++)
                {
                    int e;
                    FR_DATA tmp = new FR_DATA();
                    // Each FR_DATA reports its own length through e, because entries vary in size
                    // with their value count.
                    if (!tmp.TryParse(value, n, out e))
                        return false;
                    list.Add(tmp);
                    n += e;
                    cnt += e;
                }

                return true;
            }
        }

        /// <summary>
        /// 推送变化
        /// </summary>
        public class Pack_PushChanged : IPack2
        {
            /// <summary>
            /// Sent as an Int32 ahead of the data record.
            /// </summary>
            public NotifyDatasChangedAction Action;

            public FR_DATA data;

            /// <summary>
            /// A null data is replaced by an empty FR_DATA before writing, so every push carries a
            /// full record. An empty record is 20 bytes: zero bookmark, ticks, type and count. This
            /// also leaves data non-null on the packet afterwards.
            /// </summary>
            public virtual byte[] ToBytes()
            {
                List<byte> d = new List<byte>();
                d.AddRange(BitConverter.GetBytes((Int32)Action));

                if (data == null)
                    data = new FR_DATA();
                d.AddRange(data.ToBytes());
                return d.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                int index;
                return TryParse(value, 0, out index);
            }

            /// <summary>
            /// Reads the 4-byte action, then one FR_DATA from the following offset, and returns the
            /// total bytes consumed through cnt. data is replaced only when that record parses.
            /// </summary>
            public bool TryParse(byte[] value, int index, out int cnt)
            {
                cnt = 0 + 4;
                if (value.Length < index + cnt)
                    return false;

                int n = index;

                Action = (NotifyDatasChangedAction)BitConverter.ToInt32(value, n);
                n += 4;

                int e;
                FR_DATA tmp = new FR_DATA();
                if (!tmp.TryParse(value, n, out e))
                    return false;
                n += e;
                cnt += e;

                data = tmp;
                return true;
            }

        }

        /// <summary>
        /// 16-byte status snapshot: count, current bookmark, number of bolts and first bolt number.
        /// It is returned for GET_PARAMS and pushed with PUSH_PARAMS; the two ids share the value
        /// 15.
        /// </summary>
        public class Pack_Params
        {
            /// <summary>
            /// FrameData数量
            /// </summary>
            public Int32 count;
            /// <summary>
            /// 最新的
            /// </summary>
            public Int32 currentbookmark;

            /// <summary>
            /// 炉次
            /// </summary>
            public Int32 nbolts;

            /// <summary>
            /// 首炉
            /// </summary>
            public Int32 boltNo1st;

            public byte[] ToBytes()
            {
                List<byte> d = new List<byte>();
                d.AddRange(BitConverter.GetBytes(count));
                d.AddRange(BitConverter.GetBytes(currentbookmark));
                d.AddRange(BitConverter.GetBytes(nbolts));
                d.AddRange(BitConverter.GetBytes(boltNo1st));
               
                return d.ToArray();
            }

            /// <summary>
            /// Needs at least 16 bytes; any later bytes are ignored.
            /// </summary>
            public bool TryParse(byte[] value)
            {
                int len = 4 + 4+4+4 ;
                if (value.Length < len)
                    return false;

                int n = 0;
                count = BitConverter.ToInt32(value, n);
                n += 4;

                currentbookmark = BitConverter.ToInt32(value, n);
                n += 4;

                nbolts = BitConverter.ToInt32(value, n);
                n += 4;

                boltNo1st = BitConverter.ToInt32(value, n);
                n += 4;

                return true;
            }
        }
    }
}
