/*
 * Fixes the wire protocol between the remote history client and its server-side proxy: member ids
 * for get, set and push, function ids for calls, and one pack class per message. Each pack writes
 * its fields with BitConverter in host byte order and writes strings as an Int32 byte length
 * followed by the bytes from Misc.Converter. TryParse reads the same layout back and returns false
 * on short or inconsistent input. Both sides must keep field order and ids in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FObjBase;
using Misc;

namespace LANROTEC.Thick.RemoteHistory
{
    public class REMOTEHISTORY_OBJ_INTERFACE
    {
        /// <summary>
        /// Get, set and push ids share values because each kind travels on its own channel. The
        /// client hands pushes to its get handler, so PUSH_PARAMS must equal GET_PARAMS and
        /// PUSH_STATE must equal GET_STATE.
        /// </summary>
        public const ushort GET_PARAMS = 0;
        public const ushort GET_STATE = 1;
        public const ushort SET_PARAMS = 0;

        public const ushort PUSH_PARAMS = 0;
        public const ushort PUSH_STATE = 1;

        public const ushort CALL_FLUSH = 1;
        public const ushort CALL_GETPATHS = 2;
        public const ushort CALL_GETROOTPATH = 3;

        // 参数
        public class Pack_Params : IPack
        {
            public int keeyday;
            public int saverows;

            /// <summary>
            /// Eight bytes: keeyday, then saverows, each a 4-byte Int32.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> byte_list = new List<byte>();
                byte_list.AddRange(BitConverter.GetBytes(keeyday));
                byte_list.AddRange(BitConverter.GetBytes(saverows));
                return byte_list.ToArray();
            }

            /// <summary>
            /// Bytes beyond the first eight are ignored.
            /// </summary>
            public bool TryParse(byte[] value)
            {
                const int LENGTH = 8;
                if (value.Length < LENGTH) return false;
                else
                {
                    int pos = 0;
                    keeyday = BitConverter.ToInt32(value, pos);
                    pos += 4;
                    saverows = BitConverter.ToInt32(value, pos);
                    pos += 4;
                    return true;
                }
            }
        }
        public class Pack_State : IPack
        {
            public int currrows;
            public string currpath;
            public int currdays;

            /// <summary>
            /// Layout: currdays, currrows, path length, path bytes, so currdays comes first despite
            /// the field order. A null path is sent as length 0 with no bytes, giving 12 bytes in
            /// total.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> byte_list = new List<byte>();
                byte_list.AddRange(BitConverter.GetBytes(currdays));
                byte_list.AddRange(BitConverter.GetBytes(currrows));
                if (currpath != null)
                {
                    byte[] pathbytes = Misc.Converter.StringToBytes(currpath);
                    int pathlength = pathbytes.Length;
                    byte_list.AddRange(BitConverter.GetBytes(pathlength));
                    byte_list.AddRange(pathbytes);
                }
                else
                {
                    int pathlength = 0;
                    byte_list.AddRange(BitConverter.GetBytes(pathlength));
                }
                return byte_list.ToArray();
            }

            /// <summary>
            /// Needs at least the three Int32 headers. The path length is bounded by the remaining
            /// bytes before it is added to the total, so a huge value cannot overflow the sum; with
            /// 12 bytes and a length of 5 it returns false. Length 0 yields null. On false,
            /// currdays and currrows may already hold the new values.
            /// </summary>
            public bool TryParse(byte[] value)
            {
                const int LENGTH = sizeof(int) * 3;
                int length = LENGTH;
                if (value.Length < length) return false;
                else
                {
                    int pos = 0;
                    currdays = BitConverter.ToInt32(value, pos);
                    pos += 4;
                    currrows = BitConverter.ToInt32(value, pos);
                    pos += 4;
                    int pathlength = BitConverter.ToInt32(value, pos);
                    pos += 4;
                    if (pathlength < 0 || pathlength > value.Length - pos) return false;
                    length += pathlength;
                    if (value.Length < length) return false;
                    else
                    {
                        if (pathlength > 0)
                        {
                            currpath = Misc.Converter.BytesToString(value, pos, pathlength);
                        }
                        else
                        {
                            currpath = null;
                        }
                        return true;
                    }
                }
            }
        }

        public class Pack_GetPathsResponse : IPack
        {
            public List<string> paths;
            /// <summary>
            /// Layout: an Int32 count, then each path as an Int32 byte length followed by its
            /// bytes.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> bytes = new List<byte>();
                bytes.AddRange(BitConverter.GetBytes(paths.Count()));
                byte[] t;
                for (int i = 0; i < paths.Count(); i++)
                {
                    t = Misc.Converter.StringToBytes(paths[i]);
                    bytes.AddRange(BitConverter.GetBytes(t.Count()));
                    bytes.AddRange(t);
                }
                return bytes.ToArray();
            }

            /// <summary>
            /// Each entry needs at least its 4-byte length prefix, so count is capped by the
            /// remaining bytes divided by 4: 20 bytes leave 16, allowing at most 4 entries. length
            /// then tracks the minimum total size as each entry is read. An existing list is reused
            /// and cleared, and on false it holds the entries parsed so far.
            /// </summary>
            public bool TryParse(byte[] value)
            {
                const int LENGTH = sizeof(int);
                int length = LENGTH;
                if (value.Length < length) return false;
                else
                {
                    int pos = 0;
                    int count = BitConverter.ToInt32(value, pos);
                    pos += 4;
                    if (count < 0 || count > (value.Length - pos) / 4) return false;
                    length += count * 4;
                    if (value.Length < length) return false;
                    else
                    {
                        if (paths == null) paths = new List<string>();
                        paths.Clear();
                        for (int i = 0; i < count; i++)
                        {
                            int bytelength = BitConverter.ToInt32(value, pos);
                            pos += 4;
                            if (bytelength < 0 || bytelength > value.Length - pos) return false;
                            length += bytelength;
                            if (value.Length < length) return false;
                            string path = Misc.Converter.BytesToString(value, pos, bytelength);
                            pos += bytelength;
                            paths.Add(path);
                        }
                        return true;
                    }
                }
            }
        }

        public class Pack_GetPathsRequest : IPack // 开始时间 + 结束时间 + 产品名称的长度 + 产品名称
        {
            public DateTime dt_begin;
            public DateTime dt_end;
            public string profilename;
            /// <summary>
            /// Times are sent as DateTime.Ticks, so DateTimeKind is not carried and arrives as
            /// Unspecified. A null or empty name is sent as length 0.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> bytes = new List<byte>();
                bytes.AddRange(BitConverter.GetBytes(dt_begin.Ticks));
                bytes.AddRange(BitConverter.GetBytes(dt_end.Ticks));
                if (!string.IsNullOrEmpty(profilename))
                {
                    var bs = Misc.Converter.StringToBytes(profilename);
                    int length = bs.Count();
                    bytes.AddRange(BitConverter.GetBytes(length));
                    bytes.AddRange(bs);
                }
                else
                {
                    int length = 0;
                    bytes.AddRange(BitConverter.GetBytes(length));
                }
                return bytes.ToArray();
            }

            /// <summary>
            /// Length 0 leaves profilename untouched, so a fresh pack reads back null. An empty
            /// name sent by a client therefore reaches GetPaths as null, which selects the looser
            /// file-name pattern.
            /// </summary>
            public bool TryParse(byte[] value)
            {
                const int LENGTH = 2 * sizeof(long) + sizeof(int);
                int length = LENGTH;
                if (value.Length < length) return false;
                else
                {
                    int pos = 0;
                    dt_begin = new DateTime(BitConverter.ToInt64(value, pos));
                    pos += 8;
                    dt_end = new DateTime(BitConverter.ToInt64(value, pos));
                    pos += 8;
                    int strlength = BitConverter.ToInt32(value, pos);
                    pos += 4;
                    if (strlength < 0 || strlength > value.Length - pos) return false;
                    length += strlength;
                    if (value.Length < length) return false;
                    else
                    {
                        if (strlength > 0)
                        {
                            profilename = Misc.Converter.BytesToString(value, pos, strlength);
                            pos += strlength;
                        }
                        return true;
                    }
                }
            }
        }

        public class Pack_GetRootPathResponse : IPack
        {
            public string rootpath;
            /// <summary>
            /// Layout: an Int32 byte length followed by the path bytes.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> bytes = new List<byte>();
                var rootbytes = Misc.Converter.StringToBytes(rootpath);
                bytes.AddRange(BitConverter.GetBytes(rootbytes.Count()));
                bytes.AddRange(rootbytes);
                return bytes.ToArray();
            }

            /// <summary>
            /// Bytes after the path are ignored.
            /// </summary>
            public bool TryParse(byte[] value)
            {
                const int LENGTH = sizeof(int);
                int length = LENGTH;
                if (value.Length < length) return false;
                else
                {
                    int pos = 0;
                    int count = BitConverter.ToInt32(value, pos);
                    pos += 4;
                    if (count < 0 || count > value.Length - pos) return false;
                    length += count;
                    if (value.Length < length) return false;
                    else
                    {
                        rootpath = Misc.Converter.BytesToString(value, pos, count);
                        pos += count;
                        return true;
                    }
                }
            }
        }
    }
}
