/*
 * Declares the ids of the blowing object and the two packets it exchanges: channel parameters and
 * the bolt map. OBJ_ID and INFO give client-side names to the same numbers. GET_PARAMS, SET_PARAMS
 * and PUSH_PARAMS all equal 1, the map ids all equal 2, and real-time data pushes use 10. Both
 * packets serialise with BitConverter in host byte order and parse back in the same field order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LANROTEC.Thick.Blowing.IService;
using FObjBase;
using Misc;

namespace LANROTEC.Thick.Blowing.OBJ_INTERFACE
{
    public class BLOWING_OBJ_INTERFACE
    {
        // the names the clients use for the ids below
        public enum OBJ_ID { BLOWINGPARAM = GET_PARAMS, BOLTMAP = GET_MAP }
        public enum INFO { DATAEVT = PUSH_DATA }
        /// <summary>
        /// 获取参数。获取参数包(Pack_Params)[out]
        /// </summary>
        public const ushort GET_PARAMS = 1;

        /// <summary>
        /// 获取斑马表。获取斑马表(Pack_Map)[out]
        /// </summary>
        public const ushort GET_MAP = 2;

        /// <summary>
        /// 设置参数。设置参数包(Pack_Params)[in]
        /// </summary>
        public const ushort SET_PARAMS = 1;
        /// <summary>
        /// 设置斑马表。设置斑马表(Pack_Map)[in]
        /// </summary>
        public const ushort SET_MAP = 2;

        /// <summary>
        /// 推送主要设置参数(Pack_Params)
        /// </summary>
        public const ushort PUSH_PARAMS = 1;
        /// <summary>
        /// 推送当前的制灰斑马表(Pack_Map)
        /// </summary>
        public const ushort PUSH_MAP = 2;
        /// <summary>
        /// 推送实时数据。
        /// </summary>
        public const ushort PUSH_DATA = 10;

        /// <summary>
        /// The packet is 12 bytes: channelcnt, bpc and orgBolt as consecutive 4-byte ints. TryParse
        /// rejects anything shorter without touching the fields.
        /// </summary>
        public class Pack_Params : IPack
        {
            //通道数量
            public int channelcnt;
            public int bpc;
            public int orgBolt;

            public byte[] ToBytes()
            {
                var lst = new List<byte>();
                lst.AddRange(BitConverter.GetBytes(channelcnt));
                lst.AddRange(BitConverter.GetBytes(bpc));
                lst.AddRange(BitConverter.GetBytes(orgBolt));

                return lst.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                if (value.Length < 12) return false;
                int cnt = 0;
                channelcnt = BitConverter.ToInt32(value, cnt); cnt += 4;
                bpc = BitConverter.ToInt32(value, cnt); cnt += 4;
                orgBolt = BitConverter.ToInt32(value, cnt); cnt += 4;

                return true;
            }
        }

        public class Pack_Map : IPack
        {
            public bool IsUsedMap;
            public List<BoltMapCell> Map;

            /// <summary>
            /// Layout: one bool byte for IsUsedMap, a 4-byte count, then each cell's own bytes. A
            /// null Map is written with count 0, so it parses back as an empty list rather than
            /// null.
            /// </summary>
            public byte[] ToBytes()
            {
                var lst = new List<byte>();
                lst.AddRange(BitConverter.GetBytes(IsUsedMap));
                if (Map != null)
                {
                    int cnt = Map.Count();
                    lst.AddRange(BitConverter.GetBytes(cnt));
                    for (int i = 0; i < cnt; i++)
                    {
                        lst.AddRange(Map[i].ToBytes());
                    }
                }
                else
                {
                    lst.AddRange(BitConverter.GetBytes(0));
                }
                return lst.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // len tracks the minimum buffer size needed so far. IsUsedMap is assigned before
                // the count is checked, so a buffer of 1 to 4 bytes returns false with IsUsedMap
                // already changed.
                int len = 1;
                if (value.Length < len) return false;
                int cnt = 0;
                IsUsedMap = BitConverter.ToBoolean(value, cnt); cnt++;

                len += 4;
                if (value.Length < len) return false;
                int list_count = BitConverter.ToInt32(value, cnt); cnt += 4;
                if (list_count > 0)
                {
                    // The count is compared against how many 8-byte cells the remaining bytes can
                    // hold, before any multiplication. So a huge count cannot overflow list_count
                    // * 8 or build a large list. Example: a 21-byte buffer leaves (21 - 5) / 8 =
                    // 2, so counts up to 2 pass and 3 returns false.
                    if (list_count > (value.Length - len) / (4 + 4)) return false;
                    len += list_count * (4+4);
                    if (value.Length < len) return false;

                    var lst = new List<BoltMapCell>();
                    for (int i = 0; i < list_count; i++)
                    {
                        lst.Add(new BoltMapCell());
                        // Cell i starts at offset 5 + 8 * i. The offset advances by 8 whatever the
                        // cell's TryParse reads.
                        lst[i].TryParse(value, cnt);
                        cnt += 8;
                    }
                    Map = lst;
                }
                else
                {
                    // A zero or negative count gives an empty list, so Map is non-null after every
                    // successful parse.
                    Map = new List<BoltMapCell>();
                }

                return true;
            }
        }
    }
}
