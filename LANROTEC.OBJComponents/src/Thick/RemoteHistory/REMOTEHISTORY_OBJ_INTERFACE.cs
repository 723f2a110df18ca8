/*
 * Defines the ids and binary packets that carry the history store's settings, state and remote
 * calls between RemoteHistorySerivceClient and RemoteHistory_OBJProxy. Each packet turns its
 * fields into bytes with ToBytes and back with TryParse, using BitConverter for numbers and
 * Converter for strings, and every string is preceded by its Int32 byte count. TryParse returns
 * false instead of reading past the end when data is short or a length is out of range.
 */
using System.Linq;
using System;
using System.Collections.Generic;

using FObjBase;

using Misc;

namespace LANROTEC.Thick.RemoteHistory
{
    /// <summary>
    /// Several ids share a value: GET_PARAMS, SET_PARAMS and PUSH_PARAMS are all 0, and GET_STATE,
    /// PUSH_STATE and CALL_FLUSH are all 1. A reply to a get request is therefore handled by the
    /// same case as the matching push, and an id is told apart by the channel (get, set, push or
    /// call) that carries it.
    /// </summary>
    public class REMOTEHISTORY_OBJ_INTERFACE
    {

        /// <summary>
        /// 获取对象的变量
        /// </summary>
        public const ushort GET_PARAMS = 0;
        /// <summary>
        /// 获取对象的状态
        /// </summary>
        public const ushort GET_STATE = 1;
        /// <summary>
        /// 设置对象的变量
        /// </summary>
        public const ushort SET_PARAMS = 0;
        /// <summary>
        /// 对象的变量推送
        /// </summary>
        public const ushort PUSH_PARAMS = 0;
        /// <summary>
        /// 对象的状态推送
        /// </summary>
        public const ushort PUSH_STATE = 1;
        /// <summary>
        /// 刷新对象
        /// </summary>
        public const ushort CALL_FLUSH = 1;
        /// <summary>
        /// 请求文件路径，在指定的时间范围内的数据文件
        /// </summary>
        public const ushort CALL_GETPATHS = 2;
        /// <summary>
        /// 请求根目录路径
        /// </summary>
        public const ushort CALL_GETROOTPATH = 3;

        #region PUSH_PARAM

        /// <summary>
        /// Eight bytes: keeyday then saverows, each an Int32 in the machine's byte order as
        /// BitConverter produces it.
        /// </summary>
        public class Pack_Params : IPack
        {

            /// <summary>
            /// 保存天数
            /// </summary>
            public int keeyday;
            /// <summary>
            /// 保存行数
            /// </summary>
            public int saverows;

            public byte[] ToBytes()
            {
                List<byte> _list_ = new List<byte>();
                _list_.AddRange(BitConverter.GetBytes(keeyday));
                _list_.AddRange(BitConverter.GetBytes(saverows));
                return _list_.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // Bytes beyond the first eight are ignored.
                if (value.Length < 8) return false;
                int i = 0;
                keeyday = BitConverter.ToInt32(value, i);
                i += 4;
                saverows = BitConverter.ToInt32(value, i);
                i += 4;
                return true;
            }

        }

        #endregion

        #region PUSH_STATE

        public class Pack_State : IPack
        {
            /// <summary>
            /// 当前行数
            /// </summary>
            public int currrows;
            /// <summary>
            /// 当前文件路径
            /// </summary>
            public string currpath;
            /// <summary>
            /// 当前保存天数
            /// </summary>
            public int currdays;

            public byte[] ToBytes()
            {
                List<byte> _list_ = new List<byte>();
                // The written order is currdays, currrows, then the path, not the field order;
                // TryParse reads in the same order.
                _list_.AddRange(BitConverter.GetBytes(currdays));
                _list_.AddRange(BitConverter.GetBytes(currrows));
                // A null path is sent as a zero length with no bytes, and TryParse turns any zero
                // length back into null.
                if (currpath != null)
                {
                    byte[] bs = Converter.StringToBytes(currpath);

                    int byte_count = bs.Length;
                    _list_.AddRange(BitConverter.GetBytes(byte_count));
                    _list_.AddRange(bs);

                }
                else
                {
                    int byte_count = 0;
                    _list_.AddRange(BitConverter.GetBytes(byte_count));
                }

                return _list_.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // Twelve bytes form the fixed part: two Int32 values and the path length.
                int len = 12;
                if (value.Length < len) return false;
                int i = 0;
                currdays = BitConverter.ToInt32(value, i);
                i += 4;
                currrows = BitConverter.ToInt32(value, i);
                i += 4;
                int byte_count1 = BitConverter.ToInt32(value, i);
                i += 4;
                // Comparing the length with the bytes left before adding it keeps len from
                // overflowing on a huge value and rejects negative ones; a 22-byte packet, for
                // example, allows a path length of at most 10.
                if (byte_count1 < 0 || byte_count1 > value.Length - len) return false;
                len += byte_count1;
                if (value.Length < len) return false;

                if (byte_count1 > 0)
                {
                    currpath = Converter.BytesToString(value, i, byte_count1);
                }
                else
                {
                    currpath = null;
                }

                return true;
            }
        }

        #endregion

        #region CALL_GETPATHS

        /// <summary>
        /// 获取文件路径函数，调用响应包   
        /// </summary>
        public class Pack_GetPathsResponse : IPack
        {
            /// <summary>
            /// 文件完整路径列表
            /// </summary>
            public List<string> paths;

            public byte[] ToBytes()
            {
                List<byte> _list_ = new List<byte>();

                // Layout: Int32 path count, then per path an Int32 byte count and the bytes; two
                // paths of 3 and 5 bytes give 4 + 4 + 3 + 4 + 5 = 20 bytes.
                _list_.AddRange(BitConverter.GetBytes(paths.Count()));
                for (int i = 0; i < paths.Count(); i++)
                {
                    byte[] bs = Converter.StringToBytes(paths[i]);
                    _list_.AddRange(BitConverter.GetBytes(bs.Count()));
                    _list_.AddRange(bs);
                }

                return _list_.ToArray();
            }

            public bool TryParse(byte[] value)
            {

                int len = 4;
                if (value.Length < len) return false;

                int i = 0;

                int count = BitConverter.ToInt32(value, i);
                i += 4;
                // Each path needs at least its 4-byte length prefix, so the count cannot exceed
                // the remaining bytes divided by 4. len first reserves all those prefixes and then
                // grows by each string's length as it is read.
                if (count < 0 || count > (value.Length - len) / 4) return false;
                len += count * 4;

                if (value.Length < len) return false;

                // An existing list is reused and cleared, so parsing into the same packet replaces
                // earlier paths; after a false return the list may hold only part of the paths.
                if (paths == null) paths = new List<string>();
                paths.Clear();

                for (int j = 0; j < count; j++)
                {
                    int bytecount = BitConverter.ToInt32(value, i);
                    i += 4;
                    if (bytecount < 0 || bytecount > value.Length - len) return false;
                    len += bytecount;
                    if (value.Length < len) return false;

                    string path = Converter.BytesToString(value, i, bytecount);
                    i += bytecount;
                    paths.Add(path);
                }

                return true;
            }
        }

        /// <summary>
        /// 获取文件路径函数，调用请求包
        /// </summary>
        public class Pack_GetPathsRequest : IPack
        {

            /// <summary>
            /// 起始时间
            /// </summary>
            public DateTime dt_begin;
            /// <summary>
            /// 结束时间
            /// </summary>
            public DateTime dt_end;
            /// <summary>
            /// 文件后缀名
            /// </summary>
            public string profilename;

            public byte[] ToBytes()
            {
                List<byte> _list_ = new List<byte>();

                // Times travel as Int64 ticks, so the DateTime Kind is not carried and parsed
                // values have Kind Unspecified.
                _list_.AddRange(BitConverter.GetBytes(dt_begin.Ticks));
                _list_.AddRange(BitConverter.GetBytes(dt_end.Ticks));

                // Null and empty names are both sent as length 0.
                if (!string.IsNullOrEmpty(profilename))
                {
                    byte[] bs = Converter.StringToBytes(profilename);
                    int byte_count = bs.Count();
                    _list_.AddRange(BitConverter.GetBytes(byte_count));
                    _list_.AddRange(bs);
                }
                else
                {
                    int byte_count = 0;
                    _list_.AddRange(BitConverter.GetBytes(byte_count));
                }

                return _list_.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                int len = 20;
                if (value.Length < len) return false;

                int i = 0;

                dt_begin = new DateTime(BitConverter.ToInt64(value, i));
                i += 8;

                dt_end = new DateTime(BitConverter.ToInt64(value, i));
                i += 8;

                int byte_count = BitConverter.ToInt32(value, i);
                i += 4;
                if (byte_count < 0 || byte_count > value.Length - len) return false;
                len += byte_count;
                if (value.Length < len) return false;

                // With length 0 profilename keeps its previous value, which is null for a fresh
                // packet, and History<T> then applies no name filter.
                if (byte_count > 0)
                {
                    profilename = Converter.BytesToString(value, i, byte_count);
                    i += byte_count;
                }

                return true;
            }

        }

        #endregion

        #region CALL_GETROOTPATH

        /// <summary>
        /// 请求根目录路径函数，调用响应包
        /// </summary>
        public class Pack_GetRootPathResponse : IPack
        {
            public string rootpath;

            public byte[] ToBytes()
            {
                List<byte> _list_ = new List<byte>();

                // Layout: Int32 byte count, then the bytes of rootpath.
                byte[] bs = Converter.StringToBytes(rootpath);
                _list_.AddRange(BitConverter.GetBytes(bs.Count()));
                _list_.AddRange(bs);

                return _list_.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                int len = 4;
                if (value.Length < len) return false;

                int i = 0;

                int byte_count = BitConverter.ToInt32(value, i);
                i += 4;
                if (byte_count < 0 || byte_count > value.Length - len) return false;
                len += byte_count;
                if (value.Length < len) return false;


                // Unlike Pack_State, a zero length is not turned into null here; the bytes go
                // straight to Converter.
                rootpath = Converter.BytesToString(value, i, byte_count);
                i += byte_count;

                return true;
            }
        }

        #endregion

    }
}
