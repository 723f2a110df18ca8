/*
 * Defines the command ids and packet layouts exchanged with a motion card: SYS_DATA_INTERFACE
 * holds request/response packs for addressing, parameters, status and zero position, and
 * PUSH_DATA_INTERFACE holds the packs the card pushes (positions, AD values, IO, grids, status).
 * Every pack turns its fields into a flat byte array with BitConverter in host byte order, and
 * TryParse reads the same offsets back, returning false when the array is shorter than the fixed
 * layout. The _2 push packs extend a base pack: they let the base parse its prefix first, then
 * read extra fields that follow it. Their TryParse_version methods also accept the shorter layout,
 * reporting version 1 and leaving the extra fields untouched, or version 2 when the extra bytes
 * are present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Misc;
using FObjBase;
using LANROTEC.Thick.Base.Common;

namespace DORRETEC
{
    /// <summary>
    /// 运动卡接口.
    /// </summary>
    public class SYS_DATA_INTERFACE
    {
        /// <summary>
        /// Object id for the motion-card data interface; PUSH_DATA_INTERFACE.ID is the id of the
        /// push interface.
        /// </summary>
        public const UInt32 ID = 0x10070004;

        /// <summary>
        /// The numeric codes repeat across the GET_, SET_ and CALL_ groups (0x0101 is GET_IP,
        /// SET_IP and CALL_INIT), so a code is only meaningful together with the kind of request it
        /// travels with.
        /// </summary>
        public const UInt16 GET_IP = 0x0101;
        public const UInt16 GET_SYSPARAM = 0x0102;         //获得设备数据采集初始化参数
        public const UInt16 GET_SYSINFO = 0x0103;          //获得设备总体状态0：正常，1：使用过，2：不可访问
        public const UInt16 GET_ZERO_POS = 0x0104;
        /// <summary>
        /// Push-data codes reuse the GET_ values one-to-one, so GETING_INIT_INFO equals GET_IP
        /// (0x0101), GETING_POS0 equals GET_ZERO_POS (0x0104), and so on.
        /// </summary>
        public static class PUSH_DATA { public const UInt16 GETING_INIT_INFO = GET_IP, GETING_PARAM = GET_SYSPARAM, GETING_INFO = GET_SYSINFO, GETING_POS0 = GET_ZERO_POS; }
        /// <summary>
        /// Address pack laid out as 6 bytes: four address bytes followed by the port as a 16-bit
        /// value.
        /// </summary>
        public class Pack_IP : IPack
        {
            public System.Net.IPEndPoint ep;

            public Byte[] ToBytes()
            {
                Byte[] ip_byte = ep.Address.GetAddressBytes();
                Byte[] buf_ip = new Byte[4];
                // Copies at most four address bytes; a longer address such as IPv6 keeps only its
                // first four, and a shorter one leaves the rest zero.
                for (int i = 0; i < buf_ip.Count() && i < ip_byte.Count(); i++)
                {
                    buf_ip[i] = ip_byte[i];
                }
                // The port is narrowed to UInt16, which holds every valid TCP/UDP port, and
                // written in host byte order.
                UInt16 port = (UInt16)ep.Port;
                List<Byte> vlist = new List<byte>();
                vlist.AddRange(buf_ip);
                vlist.AddRange(BitConverter.GetBytes(port));
                return vlist.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // Needs the full 6 bytes; trailing bytes beyond that are ignored.
                if (value.Count() < 6)
                    return false;
                UInt32 ip = BitConverter.ToUInt32(value, 0);
                UInt16 port = BitConverter.ToUInt16(value, 4);
                // The four address bytes are read as a host-order UInt32 and passed to
                // IPEndPoint's long-address constructor, which takes the lowest byte as the first
                // octet, so on a little-endian host the bytes written by ToBytes come back in the
                // same order.
                ep = new System.Net.IPEndPoint((Int64)ip, (Int32)port);
                return true;
            }
        }

        public const UInt16 SET_IP = 0x0101;
        public const UInt16 SET_SYSPARAM = 0x0102;
        public const UInt16 SET_ZERO_POS = 0x0103;
        /// <summary>
        /// Parameter pack of 14 bytes: four UInt16 values, two single bytes, then two more UInt16
        /// values, in field order.
        /// </summary>
        public class Pack_SysParam : IPack
        {
            public UInt16 posOfGrid;                //背板计算朝设备发送ad高精度位置时的偏移值。
            public UInt16 ad1_interval;
            public UInt16 ad2_interval;
            public UInt16 push_interval;
            public Byte func_setting;
            public Byte func_enable;
            public UInt16 ratio01;
            public UInt16 ratio02;

            public Byte[] ToBytes()
            {
                List<Byte> vlist = new List<byte>();
                vlist.AddRange(BitConverter.GetBytes(posOfGrid));
                vlist.AddRange(BitConverter.GetBytes(ad1_interval));
                vlist.AddRange(BitConverter.GetBytes(ad2_interval));
                vlist.AddRange(BitConverter.GetBytes(push_interval));
                vlist.Add(func_setting);
                vlist.Add(func_enable);
                vlist.AddRange(BitConverter.GetBytes(ratio01));
                vlist.AddRange(BitConverter.GetBytes(ratio02));
                return vlist.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // 2+2+2+2+1+1+2+2 = 14 bytes must be present; the index then walks the fields in
                // the same order ToBytes wrote them.
                if (value.Length < 14)
                    return false;
                int index = 0;
                posOfGrid = BitConverter.ToUInt16(value, index); index += 2;
                ad1_interval = BitConverter.ToUInt16(value, index); index += 2;
                ad2_interval = BitConverter.ToUInt16(value, index); index += 2;
                push_interval = BitConverter.ToUInt16(value, index); index += 2;
                func_setting = value[index]; index++;
                func_enable = value[index]; index++;
                ratio01 = BitConverter.ToUInt16(value, index); index += 2;
                ratio02 = BitConverter.ToUInt16(value, index); index += 2;
                return true;
            }
        }

        /// <summary>
        /// Status pack of 18 bytes: status byte, result byte, a 6-byte code, a UInt16 and an 8-byte
        /// block.
        /// </summary>
        public class Pack_SysInfo : IPack
        {
            public AREA_STATUS status;
            public AREA_ERR ret;
            /// <summary>
            /// TryParse copies into these preallocated arrays, so they must stay 6 and 8 bytes long
            /// for Array.Copy to fit and for ToBytes to produce the 18-byte layout.
            /// </summary>
            public Byte[] code = new Byte[6];
            public UInt16 surplus;
            public Byte[] access = new Byte[8];
            
            public Byte[] ToBytes()
            {
                List<Byte> vlist = new List<byte>();
                vlist.Add((Byte)status);
                vlist.Add((Byte)ret);
                vlist.AddRange(code);
                vlist.AddRange(BitConverter.GetBytes(surplus));
                vlist.AddRange(access);
                return vlist.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                if (value.Count() < 18)
                    return false;
                int index = 0;
                // Casting a byte to an enum accepts any value, including ones with no named
                // member, so callers should not assume status and ret hold a defined constant.
                status = (AREA_STATUS)value[index]; index++;
                ret = (AREA_ERR)value[index]; index++;
                Array.Copy(value, index, code, 0, 6); index += 6;
                surplus = BitConverter.ToUInt16(value, index); index += 2;
                Array.Copy(value, index, access, 0, 8); index += 8;
                return true;
            }
        }

        public const UInt16 CALL_INIT = 0x0101;
        /// <summary>
        /// Init call pack of 13 bytes: a fixed 12-character prefix followed by the area byte, which
        /// defaults to 1.
        /// </summary>
        public class Pack_Init : IPack
        {
            public Byte area = 1;

            public Byte[] ToBytes()
            {
                String str = "flymeasure@@";
                List<Byte> vlist = new List<byte>();
                for (int i = 0; i < str.Length; i++)
                {
                    // Each char is cast straight to a byte, keeping only its low 8 bits, so the
                    // prefix must stay within single-byte characters to reach the wire unchanged.
                    vlist.Add((Byte)str[i]);
                }
                vlist.Add(area);
                return vlist.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                return true;
            }
        }

        public const UInt16 CALL_ACCESS = 0x0102;
        public const UInt16 CALL_SURPLUS_SUB = 0x0104;

        /// <summary>
        /// Zero-position pack of 6 bytes: a signed 16-bit position at offset 0 and a 32-bit jog
        /// velocity at offset 2.
        /// </summary>
        public class Pack_ZeroPos : IPack
        {
            public Int16 zero_pos;
            public UInt32 jog_velocity;

            public Byte[] ToBytes()
            {
                List<Byte> vlist = new List<byte>();
                vlist.AddRange(BitConverter.GetBytes(zero_pos));
                vlist.AddRange(BitConverter.GetBytes(jog_velocity));
                return vlist.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                if (value.Count() < 6)
                    return false;
                zero_pos = BitConverter.ToInt16(value, 0);
                jog_velocity = BitConverter.ToUInt32(value, 2); 
                return true;
            }
        }
    }

    /// <summary>
    /// OBJ推送数据协议
    /// </summary>
    public class PUSH_DATA_INTERFACE
    {
        /// <summary>
        /// Object id of the push interface; the PUSH_ constants below are the push codes carried
        /// under it.
        /// </summary>
        public const UInt32 ID = 0x10080005;
        /// <summary>
        /// The _2 packs read both the short and the long layout, so their pushes keep the same ids.
        /// </summary>
        public const UInt16 PUSH_POS1_2 = PUSH_POS1, PUSH_POS2_2 = PUSH_POS2, PUSH_IO_2 = PUSH_IO, PUSH_TGRID = PUSH_TIMEGRID, PUSH_GRID_2 = PUSH_MINIGRID;

        public const UInt16 PUSH_POS1 = 0;
        /// <summary>
        /// Position pack of 8 bytes (pos1 at 0, speed1 at 4); its members are virtual so
        /// Pack_PushPos1_2 can append a systick after them.
        /// </summary>
        public class Pack_PushPos1
        {
            public Int32 pos1;
            public Int32 speed1;

            public virtual Byte[] ToBytes()
            {
                List<Byte> vlist = new List<byte>();
                vlist.AddRange(BitConverter.GetBytes(pos1));
                vlist.AddRange(BitConverter.GetBytes(speed1));
                return vlist.ToArray();
            }

            public virtual bool TryParse(byte[] value)
            {
                if (value.Length < 8)
                    return false;
                pos1 = BitConverter.ToInt32(value, 0);
                speed1 = BitConverter.ToInt32(value, 4);
                return true;
            }
        }

        public const UInt16 PUSH_AD1 = 1;
        /// <summary>
        /// Single 32-bit AD sample, 4 bytes.
        /// </summary>
        public class Pack_PushAD1 : IPack
        {
            public Int32 AD;

            /// <summary>
            /// Virtual so a derived pack can copy its own extra fields as well; this one copies
            /// only AD into the target.
            /// </summary>
            public virtual void CopyTo(Pack_PushAD1 t)
            {
                t.AD = this.AD;
            }

            public Byte[] ToBytes()
            {
                List<Byte> vlist = new List<byte>();
                vlist.AddRange(BitConverter.GetBytes(AD));
                return vlist.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                if (value.Length < 4)
                    return false;
                AD = BitConverter.ToInt32(value, 0);
                return true;
            }
        }

        public const UInt16 PUSH_IO = 2;
        /// <summary>
        /// IO pack of 4 bytes: input status word then output status word; Pack_PushIO_2 reads its
        /// extra fields from offset 4.
        /// </summary>
        public class Pack_PushIO : IPack
        {
            public UInt16 istatus;
            public UInt16 ostatus;

            public virtual Byte[] ToBytes()
            {
                List<Byte> vlist = new List<byte>();
                vlist.AddRange(BitConverter.GetBytes(istatus));
                vlist.AddRange(BitConverter.GetBytes(ostatus));
                return vlist.ToArray();
            }

            public virtual bool TryParse(byte[] value)
            {
                if (value.Length < 4)
                    return false;
                int index = 0;
                istatus = BitConverter.ToUInt16(value, index); index += 2;
                ostatus = BitConverter.ToUInt16(value, index); index += 2;
                return true;
            }
        }

        public const UInt16 PUSH_POS2 = 3;
        /// <summary>
        /// Position pack of 16 bytes: pos2, segment, distance and speed2 as Int32 values at offsets
        /// 0, 4, 8 and 12.
        /// </summary>
        public class Pack_PushPos2 : IPack
        {
            public Int32 pos2;
            public Int32 segment;		//	扫描段(后防碰将顶尖超过规定位置的，设置为扫描段的最后一段方便出段)
            public Int32 distance;		//	运动距离(相对于上段)
            public Int32 speed2;

            public virtual Byte[] ToBytes()
            {
                List<Byte> vlist = new List<byte>();
                vlist.AddRange(BitConverter.GetBytes(pos2));
                vlist.AddRange(BitConverter.GetBytes(segment));
                vlist.AddRange(BitConverter.GetBytes(distance));
                vlist.AddRange(BitConverter.GetBytes(speed2));
                return vlist.ToArray();
            }

            public virtual bool TryParse(byte[] value)
            {
                if (value.Length < 16)
                    return false;
                pos2 = BitConverter.ToInt32(value, 0);
                segment = BitConverter.ToInt32(value, 4);
                distance = BitConverter.ToInt32(value, 8);
                speed2 = BitConverter.ToInt32(value, 12);
                return true;
            }
        }

        public const UInt16 PUSH_AD2 = 4;

        public const UInt16 PUSH_TIMEGRID = 5;
        /// <summary>
        /// Variable-length pack: a UInt16 count followed by that many Int32 values, 2 + 4·count
        /// bytes in all.
        /// </summary>
        public class Pack_PushTGrid
        {
            public Int32[] data;

            public virtual Byte[] ToBytes()
            {
                List<Byte> vlist = new List<byte>();
                // The count is written as a 16-bit value, so the layout can describe at most 65535
                // entries.
                vlist.AddRange(BitConverter.GetBytes((UInt16)data.Length));
                for (int i = 0; i < data.Length; i++)
                {
                    vlist.AddRange(BitConverter.GetBytes(data[i]));
                }
                return vlist.ToArray();
            }

            public virtual bool TryParse(byte[] value)
            {
                int cnt = 2;
                int index = 0;
                if (value.Length < cnt)
                    return false;
                index = 0;
                int num = BitConverter.ToUInt16(value, index); index += 2;
                
                // The required length grows with the count read from the header; e.g. a count of 3
                // needs 2 + 3·4 = 14 bytes before any value is read.
                cnt += num * 4;
                if (value.Length < cnt)
                    return false;

                data = new int[num];
                for (int i = 0; i < num; i++)
                {
                    data[i] = BitConverter.ToInt32(value, index); index += 4;
                }
                return true;
            }

            /// <summary>
            /// Same parse as above, but reports through cnt how many bytes the pack occupies so a
            /// derived pack knows where its own fields begin; on failure cnt holds the length that
            /// was needed.
            /// </summary>
            public virtual bool TryParse(byte[] value, out int cnt)
            {
                cnt = 2;
                int index = 0;
                if (value.Length < cnt)
                    return false;
                index = 0;
                int cnt1 = BitConverter.ToUInt16(value, index); index += 2;

                cnt += cnt1 * 4;
                if (value.Length < cnt)
                    return false;

                data = new int[cnt1];
                for (int i = 0; i < cnt1; i++)
                {
                    data[i] = BitConverter.ToInt32(value, index); index += 4;
                }
                return true;
            }
        }

        public const UInt16 PUSH_GRID = 6;
        /// <summary>
        /// Grid pack: 2-byte start index, 2-byte end index, 1 direction byte, then one Int32 per
        /// grid from start to end inclusive.
        /// </summary>
        public class Pack_PushGrid
        {
            public DIRECTION direction;
            public Int32 grid_start;
            public Int32[] data;

            public virtual Byte[] ToBytes()
            {
                // The end index is derived from the data length; e.g. grid_start 10 with 4 values
                // gives grid_end 13, and an empty array gives grid_end = grid_start - 1.
                int grid_end = data.Length + grid_start - 1;
                List<Byte> vlist = new List<byte>();
                vlist.AddRange(BitConverter.GetBytes((UInt16)grid_start));
                vlist.AddRange(BitConverter.GetBytes((UInt16)grid_end));
                // Direction is one byte: 0 for FORWARD and 1 for any other value.
                if (direction == DIRECTION.FORWARD)
                    vlist.Add(0);
                else
                    vlist.Add(1);
                for (int i = 0; i < data.Length; i++)
                {
                    vlist.AddRange(BitConverter.GetBytes(data[i]));
                }
                return vlist.ToArray();
            }

            public virtual bool TryParse(byte[] value)
            {
                int cnt;
                return TryParse(value, out cnt);
            }

            /// <summary>
            /// Reads the 5-byte header, derives the entry count from the index range, and returns
            /// the total size through cnt so Pack_PushGrid_2 can continue after the data.
            /// </summary>
            public virtual bool TryParse(byte[] value, out int cnt)
            {
                cnt = 5;
                if (value.Length < cnt)
                    return false;
                int index = 0;
                grid_start = BitConverter.ToUInt16(value, index); index += 2;
                int grid_end = BitConverter.ToUInt16(value, index); index += 2;
                // Any non-zero direction byte is read as BACKWARD.
                if (value[index] == 0)
                    direction = DIRECTION.FORWARD;
                else
                    direction = DIRECTION.BACKWARD;
                index++;
                // E.g. start 10 and end 13 give 4 entries and a required length of 5 + 4·4 = 21
                // bytes; end = start - 1 gives an empty grid, and an end further below start
                // fails.
                int num = grid_end - grid_start + 1;
                if (num < 0)
                    return false;
                cnt += num * 4;
                if (value.Length < cnt)
                    return false;

                data = new int[num];
                for (int i = 0; i < num; i++)
                {
                    data[i] = BitConverter.ToInt32(value, index); index += 4;
                }
                return true;
            }
        }

        /// <summary>
        /// Long position layout of 12 bytes: the 8-byte Pack_PushPos1 body followed by a 32-bit
        /// systick.
        /// </summary>
        public class Pack_PushPos1_2 : Pack_PushPos1
        {
            public int systick;

            public override Byte[] ToBytes()
            {
                List<Byte> vlist = new List<byte>();
                vlist.AddRange(base.ToBytes());
                vlist.AddRange(BitConverter.GetBytes(systick));
                return vlist.ToArray();
            }

            public override bool TryParse(byte[] value)
            {
                // base.TryParse is a non-virtual call to the 8-byte parse, so it checks and reads
                // only the prefix; the 12-byte check below then covers systick.
                if (!base.TryParse(value))
                    return false;
                int index = 8;
                int cnt = 12;
                if (value.Length < cnt)
                    return false;
                systick = BitConverter.ToInt32(value, index); index += 4;
                return true;
            }

            /// <summary>
            /// Unlike TryParse, accepts the short 8-byte form too: version stays 1 and systick
            /// keeps its previous value when bytes 8–11 are absent, and becomes 2 when they are
            /// read.
            /// </summary>
            public bool TryParse_version(byte[] value, out int version)
            {
                version = 1;
                if (!base.TryParse(value))
                    return false;
                int index = 8;
                int cnt = 12;
                if (value.Length < cnt)
                    return true;
                version = 2;
                systick = BitConverter.ToInt32(value, index); index += 4;
                return true;
            }
        }

        /// <summary>
        /// Long IO layout of 18 bytes: the 4-byte base body, then inChange (2), pos1 (4), pos2 (4)
        /// and systick (4).
        /// </summary>
        public class Pack_PushIO_2 : Pack_PushIO
        {
            public UInt16 inChange;
            public Int32 pos1;
            public Int32 pos2;
            public Int32 systick;

            public override Byte[] ToBytes()
            {
                List<Byte> vlist = new List<byte>();
                vlist.AddRange(base.ToBytes());
                vlist.AddRange(BitConverter.GetBytes(inChange));
                vlist.AddRange(BitConverter.GetBytes(pos1));
                vlist.AddRange(BitConverter.GetBytes(pos2));
                vlist.AddRange(BitConverter.GetBytes(systick));
                return vlist.ToArray();
            }

            public override bool TryParse(byte[] value)
            {
                if (!base.TryParse(value))
                    return false;
                // Extra fields start right after the 4-byte base body; 4 + 2 + 4 + 4 + 4 = 18
                // bytes are required.
                int index = 4;
                int cnt = 18;
                if (value.Length < cnt)
                    return false;
                inChange = BitConverter.ToUInt16(value, index); index += 2;
                pos1 = BitConverter.ToInt32(value, index); index += 4;
                pos2 = BitConverter.ToInt32(value, index); index += 4;
                systick = BitConverter.ToInt32(value, index); index += 4;
                return true;
            }

            /// <summary>
            /// Returns true with version 1 for a 4- to 17-byte array, parsing only istatus and
            /// ostatus; only a full 18 bytes gives version 2 with the extra fields filled.
            /// </summary>
            public bool TryParse_version(byte[] value, out int version)
            {
                version = 1;
                if (!base.TryParse(value))
                    return false;
                int index = 4;
                int cnt = 18;
                if (value.Length < cnt)
                    return true;
                version = 2;
                inChange = BitConverter.ToUInt16(value, index); index += 2;
                pos1 = BitConverter.ToInt32(value, index); index += 4;
                pos2 = BitConverter.ToInt32(value, index); index += 4;
                systick = BitConverter.ToInt32(value, index); index += 4;
                return true;
            }
        }

        /// <summary>
        /// Long layout of 20 bytes: the 16-byte Pack_PushPos2 body followed by a 32-bit systick at
        /// offset 16.
        /// </summary>
        public class Pack_PushPos2_2 : Pack_PushPos2
        {
            public Int32 systick;

            public override Byte[] ToBytes()
            {
                List<Byte> vlist = new List<byte>();
                vlist.AddRange(base.ToBytes());
                vlist.AddRange(BitConverter.GetBytes(systick));
                return vlist.ToArray();
            }

            public override bool TryParse(byte[] value)
            {
                if (!base.TryParse(value))
                    return false;
                int index = 16;
                int cnt = 20;
                if (value.Length < cnt)
                    return false;
                systick = BitConverter.ToInt32(value, index); index += 4;
                return true;
            }

            public bool TryParse_version(byte[] value, out int version)
            {
                version = 1;
                if (!base.TryParse(value))
                    return false;
                int index = 16;
                int cnt = 20;
                if (value.Length < cnt)
                    return true;
                version = 2;
                systick = BitConverter.ToInt32(value, index); index += 4;
                return true;
            }
        }

        /// <summary>
        /// Appends a 32-bit systick after the variable-length timed grid, so its offset depends on
        /// the count; e.g. a count of 3 puts systick at byte 14 and needs 18 bytes.
        /// </summary>
        public class Pack_PushTGrid_2 : Pack_PushTGrid
        {
            public int systick = 0;

            public override byte[] ToBytes()
            {
                List<Byte> vlist = new List<byte>();
                vlist.AddRange(base.ToBytes());
                vlist.AddRange(BitConverter.GetBytes(systick));
                return vlist.ToArray();
            }

            public override bool TryParse(byte[] value)
            {
                int cnt;
                // Goes through the cnt overload, which is this class's override, so the
                // single-argument form also requires systick.
                return TryParse(value, out cnt);
            }

            public override bool TryParse(byte[] value, out Int32 cnt)
            {
                if (!base.TryParse(value, out cnt))
                    return false;
                // cnt from the base parse is the first byte after the grid values, which is where
                // systick starts.
                int index = cnt;
                cnt += 4;
                if (value.Length < cnt)
                    return false;
                systick = BitConverter.ToInt32(value, index); index += 4;
                return true;
            }

            /// <summary>
            /// Calls the base cnt overload directly, so a grid without trailing systick still
            /// parses as version 1 and systick keeps its current value.
            /// </summary>
            public virtual bool TryParse_version(byte[] value, out int version)
            {
                version = 1;
                int cnt;
                if (!base.TryParse(value, out cnt))
                    return false;
                int index = cnt;
                cnt += 4;
                if (value.Length < cnt)
                    return true;
                version = 2;
                systick = BitConverter.ToInt32(value, index); index += 4;
                return true;
            }
        }

        public const UInt16 PUSH_STATUS = 7;
        /// <summary>
        /// Status pack of 2 bytes: the order byte then the status byte, each cast to its enum.
        /// </summary>
        public class Pack_PushStatus
        {
            public BriveNia.DRIVE_MAN_ORDER order;
            public BriveNia.DRIVE_MAN_STATUS status;

            public virtual Byte[] ToBytes()
            {
                List<Byte> vlist = new List<byte>();
                vlist.Add((Byte)order);
                vlist.Add((Byte)status);
                return vlist.ToArray();
            }

            public virtual bool TryParse(byte[] value)
            {
                if (value.Length < 2)
                    return false;
                order = (BriveNia.DRIVE_MAN_ORDER)value[0];
                status = (BriveNia.DRIVE_MAN_STATUS)value[1];
                return true;
            }
        }

        /// <summary>
        /// Long status layout of 11 bytes: the 2 base bytes, a mode byte, then systick and marker
        /// as Int32 values; note systick precedes marker here, the reverse of Pack_PushGrid_2.
        /// </summary>
        public class Pack_PushStatus_2 : Pack_PushStatus
        {
            public Byte mode;
            public int systick;
            public int marker;

            public override Byte[] ToBytes()
            {
                List<Byte> vlist = new List<byte>();
                vlist.AddRange(base.ToBytes());
                vlist.Add(mode);
                vlist.AddRange(BitConverter.GetBytes(systick));
                vlist.AddRange(BitConverter.GetBytes(marker));
                return vlist.ToArray();
            }

            public override bool TryParse(byte[] value)
            {
                if (!base.TryParse(value))
                    return false;
                int index = 2;
                // mode sits at offset 2, systick at 3 and marker at 7, so 2 + 1 + 4 + 4 = 11 bytes
                // are required.
                int cnt = 11;
                if (value.Length < cnt)
                    return false;
                mode = value[index]; index++;
                systick = BitConverter.ToInt32(value, index); index += 4;
                marker = BitConverter.ToInt32(value, index); index += 4;
                return true;
            }

            /// <summary>
            /// A 2- to 10-byte array still succeeds as version 1 with only order and status
            /// updated.
            /// </summary>
            public virtual bool TryParse_version(byte[] value, out int version)
            {
                version = 1;
                if (!base.TryParse(value))
                    return false;
                int index = 2;
                int cnt = 11;
                if (value.Length < cnt)
                    return true;
                version = 2;
                mode = value[index]; index++;
                systick = BitConverter.ToInt32(value, index); index += 4;
                marker = BitConverter.ToInt32(value, index); index += 4;
                return true;
            }
        }

        public const UInt16 PUSH_MINIGRID = 8;
        /// <summary>
        /// Mini-grid pack: the Pack_PushGrid layout followed by marker then systick, 8 extra bytes
        /// after the variable-length data.
        /// </summary>
        public class Pack_PushGrid_2 : Pack_PushGrid
        {
            public int marker;
            public int systick;

            /// <summary>
            /// Declared with new rather than override, so this layout with marker and systick is
            /// produced only when ToBytes is called through a Pack_PushGrid_2 reference; a
            /// Pack_PushGrid reference to the same object yields the base layout.
            /// </summary>
            public new Byte[] ToBytes()
            {
                List<Byte> vlist = new List<byte>();
                vlist.AddRange(base.ToBytes());
                vlist.AddRange(BitConverter.GetBytes(marker));
                vlist.AddRange(BitConverter.GetBytes(systick));
                return vlist.ToArray();
            }

            public override bool TryParse(byte[] value)
            {
                int cnt;
                return TryParse(value, out cnt);
            }

            /// <summary>
            /// Starts reading at the byte count the grid parse reports; e.g. 4 grid values give cnt
            /// 21, so marker is at 21, systick at 25 and 29 bytes are needed.
            /// </summary>
            public override bool TryParse(byte[] value, out int cnt)
            {
                if (!base.TryParse(value, out cnt))
                    return false;
                int index = cnt;
                cnt += 8;
                if (value.Length < cnt)
                    return false;
                marker = BitConverter.ToInt32(value, index); index += 4;
                systick = BitConverter.ToInt32(value, index); index += 4;
                return true;
            }

            /// <summary>
            /// Uses the base grid parse directly so a plain grid pack without the 8 trailing bytes
            /// is accepted as version 1, leaving marker and systick unchanged.
            /// </summary>
            public virtual bool TryParse_version(byte[] value, out int version)
            {
                version = 1;
                int cnt;
                if (!base.TryParse(value, out cnt))
                    return false;
                int index = cnt;
                cnt += 8;
                if (value.Length < cnt)
                    return true;
                version = 2;
                marker = BitConverter.ToInt32(value, index); index += 4;
                systick = BitConverter.ToInt32(value, index); index += 4;
                return true;
            }
        }
    }
  
}
