/*
 * Defines the wire packs for the drive-management object: message codes, a 24-byte speed-parameter
 * pack, an 11-byte state pack, a one-byte motor-type pack and a family of motion-order packs. Each
 * pack writes its fields in declaration order with BitConverter and reads them back at the same
 * fixed offsets, returning false and leaving fields untouched when the buffer is too short. A
 * received order is decoded by the static Pack_OrderBase.TryParse, which uses byte 0 to choose a
 * plain, run-to or sync pack. Sync orders go on to the static Pack_SyncBase.TryParse, which uses
 * byte 1 as a key into a static table of sync types, creates the matching subclass and lets it
 * parse the payload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FObjBase;
using LANROTEC.Thick.Base.Common;

namespace DORRETEC
{
    /// <summary>
    /// 轴运动管理
    /// </summary>
    public class DRIVE_MAN_INTERFACE
    {
        /// <summary>
        /// ID
        /// </summary>
        public const uint ID = (1 << 28) + (6 << 16) + 3;
  
        /// <summary>
        /// 状态推送
        /// <para><typeparamref name="Pack_DriveState"/></para>
        /// </summary>
        public const ushort GET_STATE = (1 << 8) + 1;
        /// <summary>
        /// 调速参数推送
        /// <para><typeparamref name="Pack_DriveParam"/></para>
        /// </summary>
        public const ushort GET_DRIVEPARAM = (1 << 8) + 2;
        /// <summary>
        /// Groups the two push codes under one name. GET_STATE and CALL_PXX are both 257, and
        /// GET_DRIVEPARAM and SET_DRIVEPARAM are both 258, so a bare code number identifies an
        /// operation only together with whether it is a push, a set or a call.
        /// </summary>
        public static class PUSH_DATA { public const ushort GETING_STATE = GET_STATE, GETING_PARAM = GET_DRIVEPARAM; }
        /// <summary>
        /// 设置调速参数
        /// <para><typeparamref name="Pack_DriveParam"/></para>
        /// <para>受权限控制</para>
        /// </summary>
        public const ushort SET_DRIVEPARAM = (1 << 8) + 2;

        /// <summary>
        /// 使用调速参数运行
        /// <para><typeparamref name="Pack_OrderBase"/></para>
        /// </summary>
        public const ushort CALL_PXX = (1 << 8) + 1;

        /// <summary>
        /// 调速参数
        /// </summary>
        public class Pack_DriveParam : IPack
        {
            /// <summary>
            /// 0.1个脉冲/s 不含细分 *10
            /// </summary>
            public uint Velocity;
            /// <summary>
            /// 起步速度(突跳速度) SV * vSeg
            /// </summary>
            public uint SV;
            /// <summary>
            /// 加速时间
            /// </summary>
            public uint ATime;
            /// <summary>
            /// 减速时间
            /// </summary>
            public uint DTime;

            /// <summary>
            /// Carried at offsets 16 and 20, after the four documented fields.
            /// </summary>
            public uint hspeed1;
            public uint hspeed2;

            /// <summary>
            /// Writes the six uint fields at 4 bytes each in BitConverter's platform byte order,
            /// giving 24 bytes: Velocity at 0, SV at 4, ATime at 8, DTime at 12, hspeed1 at 16 and
            /// hspeed2 at 20. TryParse reads the same offsets, so the two methods must change
            /// together.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> li = new List<byte>();
                li.AddRange(BitConverter.GetBytes(this.Velocity));
                li.AddRange(BitConverter.GetBytes(this.SV));
                li.AddRange(BitConverter.GetBytes(this.ATime));
                li.AddRange(BitConverter.GetBytes(this.DTime));
                li.AddRange(BitConverter.GetBytes(this.hspeed1));
                li.AddRange(BitConverter.GetBytes(this.hspeed2));
                return li.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // A buffer shorter than the 24 bytes that ToBytes writes is rejected before any
                // field is assigned, so the object keeps its previous values; bytes after offset
                // 23 are ignored.
                if (value.Count() < 24)
                {
                    return false;
                }
                this.Velocity = BitConverter.ToUInt32(value, 0);
                this.SV = BitConverter.ToUInt32(value, 4);
                this.ATime = BitConverter.ToUInt32(value, 8);
                this.DTime = BitConverter.ToUInt32(value, 12);
                this.hspeed1 = BitConverter.ToUInt32(value, 16);
                this.hspeed2 = BitConverter.ToUInt32(value, 20);
                return true;
            }
        }
        /// <summary>
        /// 当前状态
        /// </summary>
        public class Pack_DriveState : IPack
        {
            /// <summary>
            /// 命令
            /// </summary>
            public BriveNia.DRIVE_MAN_ORDER order;
            /// <summary>
            /// 驱动器状态
            /// </summary>
            public BriveNia.DRIVE_MAN_STATUS status;
            /// <summary>
            /// 驱动模式
            /// </summary>
            public Byte mode;
            /// <summary>
            /// 系统时间
            /// </summary>
            public int systick;
            /// <summary>
            /// 当前剩余的运行跟踪，用于精准规划打火同步。
            /// </summary>
            public int marker;

            /// <summary>
            /// Produces 11 bytes. Order, status and mode are cast to single bytes at offsets 0 to
            /// 2, systick is a 4-byte int at 3 and marker a 4-byte int at 7.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> li = new List<byte>();
                li.Add((byte)this.order);
                li.Add((byte)this.status);
                li.Add(this.mode);
                li.AddRange(BitConverter.GetBytes(this.systick));
                li.AddRange(BitConverter.GetBytes(this.marker));
                return li.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                // Requires the full 11 bytes; on a shorter buffer nothing is assigned. The idx
                // cursor walks the offsets that ToBytes writes, so systick comes from bytes 3 to 6
                // and marker from bytes 7 to 10.
                if(value.Count()<11)
                {
                    return false;
                }
                int idx = 0;
                this.order = (BriveNia.DRIVE_MAN_ORDER)value[idx];
                idx += 1;
                this.status = (BriveNia.DRIVE_MAN_STATUS)(value[idx]);
                idx += 1;
                this.mode = value[idx];
                idx += 1;
                this.systick = BitConverter.ToInt32(value, idx);
                idx += 4;
                this.marker = BitConverter.ToInt32(value, idx);
                idx += 4;
                return true;
            }
        }
        /// <summary>
        /// 马达类型
        /// </summary>
        public class Pack_MotorType : IPack
        {
            /// <summary>
            /// 马达类型
            /// </summary>
            public MOTORTYPE motortype;
            /// <summary>
            /// One byte holding the motor type cast to byte.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> li = new List<byte>();
                li.Add((byte)this.motortype);
                return li.ToArray();
            }
            public bool TryParse(byte[] value)
            {
                // An empty buffer returns false; only byte 0 is read, and any further bytes are
                // ignored.
                if (value.Count() <1)
                {
                    return false;
                }
                int idx = 0;
                this.motortype = (MOTORTYPE)value[idx];
                idx += 1;
                return true;
            }
        }

        /// <summary>
        /// 运动命令基类,但是有一些不支持：范围起点与终点控制。
        /// </summary>
        public abstract class Pack_OrderBase : IPack
        {
            /// <summary>
            /// Written as byte 0 by this class and by Pack_SyncBase and its subclasses, and read
            /// back by the static TryParse to choose the pack type; Pack_CallRunto writes the
            /// letter 'R' there instead.
            /// </summary>
            public BriveNia.DRIVE_MAN_ORDER order;

            /// <summary>
            /// The base encoding is only the order byte, and that is all Pack_CallPXX sends for
            /// BACKWORD, FORWORD, ORIGIN or STOP.
            /// </summary>
            public virtual byte[] ToBytes()
            {
                byte[] ret = new byte[1];
                ret[0] = (byte)this.order;
                return ret;
            }

            /// <summary>
            /// Reads byte 0 into order and ignores anything after it; an empty buffer returns
            /// false.
            /// </summary>
            public virtual bool TryParse(byte[] value)
            {
                if (value.Count() < 1)
                {
                    return false;
                }
                this.order = (BriveNia.DRIVE_MAN_ORDER)(value[0]);
                return true;
            }
            /// <summary>
            /// Factory decode for a received order: byte 0 picks the concrete pack, which then
            /// parses the whole buffer itself. An empty buffer or an unlisted order byte returns
            /// false with outpack null. When a pack was created but its own TryParse fails, outpack
            /// stays set, so callers must check the return value, not whether outpack is null.
            /// </summary>
            public static bool TryParse(byte[] value, out DRIVE_MAN_INTERFACE.Pack_OrderBase outpack)
            {
                outpack = null;
                if (value.Count() < 1)
                {
                    return false;
                }
                switch ((BriveNia.DRIVE_MAN_ORDER)(value[0]))
                {
                    case BriveNia.DRIVE_MAN_ORDER.BACKWORD:
                    case BriveNia.DRIVE_MAN_ORDER.FORWORD:
                    case BriveNia.DRIVE_MAN_ORDER.ORIGIN:
                    case BriveNia.DRIVE_MAN_ORDER.STOP:
                        // The four plain orders carry nothing but the order byte, so one pack type
                        // serves all of them.
                        outpack = new DRIVE_MAN_INTERFACE.Pack_CallPXX();
                        return outpack.TryParse(value);
                    // This branch succeeds only if the RUNTO value, cast to a byte, equals 'R',
                    // because Pack_CallRunto.TryParse rejects any buffer whose first byte is not
                    // 'R'.
                    case BriveNia.DRIVE_MAN_ORDER.RUNTO:
                        outpack = new DRIVE_MAN_INTERFACE.Pack_CallRunto();
                        return outpack.TryParse(value);
                    case BriveNia.DRIVE_MAN_ORDER.SYNC:
                        // Sync orders need a second dispatch on byte 1, which the Pack_SyncBase
                        // table handles.
                        return DRIVE_MAN_INTERFACE.Pack_SyncBase.TryParse(value, out outpack);
                    default:
                        return false;
                }
            }
        }
        /// <summary>
        /// 简单命令调用
        /// </summary>
        public class Pack_CallPXX : DRIVE_MAN_INTERFACE.Pack_OrderBase
        {

        }
        /// <summary>
        /// 运动到指定位置。
        /// </summary>
        public class Pack_CallRunto : DRIVE_MAN_INTERFACE.Pack_OrderBase
        {
            /// <summary>
            /// 目标位置
            /// </summary>
            public Int32 to;

            /// <summary>
            /// Sets order so that a newly built pack reports RUNTO, even though ToBytes writes 'R'
            /// in byte 0 instead of the order value.
            /// </summary>
            public Pack_CallRunto()
            {
                this.order = BriveNia.DRIVE_MAN_ORDER.RUNTO;
            }

            /// <summary>
            /// Encodes 6 bytes: the letter 'R' at 0, the target position as a 4-byte int at 1 to 4,
            /// and a constant 1 at 5. For to = 1000 on a little-endian platform the result is 52 E8
            /// 03 00 00 01.
            /// </summary>
            public override byte[] ToBytes()
            {
                byte[] ret = new byte[5+1];
                ret[0] = (byte)'R';
                BitConverter.GetBytes(this.to).CopyTo(ret, 1);
                ret[5] = (byte)1;
                return ret;
            }

            /// <summary>
            /// Needs only 5 bytes and never reads the trailing byte 5 that ToBytes adds. A first
            /// byte other than 'R' is rejected before any field changes.
            /// </summary>
            public override bool TryParse(byte[] value)
            {
                if (value.Count() < 5)
                {
                    return false;
                }
                if (value[0] != (byte)'R')
                {
                    return false;
                }
                this.order = BriveNia.DRIVE_MAN_ORDER.RUNTO;
                this.to = BitConverter.ToInt32(value, 1);
                return true;
            }
        }
 
        /// <summary>
        /// 运动同步命令
        /// </summary>
        public abstract class Pack_SyncBase : DRIVE_MAN_INTERFACE.Pack_OrderBase
        {
            /// <summary>
            /// 同步命令类型
            /// </summary>
            public Byte syncnnum;

            /// <summary>
            /// Maps each sync number, found in byte 1 of a sync order, to the subclass that decodes
            /// it. The static constructor fills it once; after that it is only read.
            /// </summary>
            private static Dictionary<Byte, Type> packtype;

            /// <summary>
            /// Each subclass's GetNum becomes a key. Dictionary.Add throws on a duplicate key, so a
            /// new sync pack needs a number that is not in use; the numbers in use are 1 to 5, 0x80
            /// to 0x84 and 0xE0 to 0xE4. A subclass left out of this list cannot be produced by the
            /// static TryParse.
            /// </summary>
            static Pack_SyncBase()
            {
                packtype = new Dictionary<byte, Type>();
                packtype.Add(Pack_Pos1LCShift.GetNum(), typeof(Pack_Pos1LCShift));
                packtype.Add(Pack_Pos2Shift.GetNum(), typeof(Pack_Pos2Shift));
                packtype.Add(Pack_Pos2.GetNum(), typeof(Pack_Pos2));
                packtype.Add(Pack_Pos2Comp.GetNum(), typeof(Pack_Pos2Comp));
                packtype.Add(Pack_Pos2_01.GetNum(), typeof(Pack_Pos2_01));
                packtype.Add(Pack_SyncBeginWithPos2.GetNum(), typeof(Pack_SyncBeginWithPos2));
                packtype.Add(Pack_SyncBegin.GetNum(), typeof(Pack_SyncBegin));
                packtype.Add(Pack_SyncEnd.GetNum(), typeof(Pack_SyncEnd));
                packtype.Add(Pack_SyncClear.GetNum(), typeof(Pack_SyncClear));
                packtype.Add(Pack_SyncPos2Clear.GetNum(), typeof(Pack_SyncPos2Clear));
                packtype.Add(Pack_SyncRunAtLC.GetNum(), typeof(Pack_SyncRunAtLC));
                packtype.Add(Pack_SyncOrigin.GetNum(), typeof(Pack_SyncOrigin));
                packtype.Add(Pack_SyncRunto.GetNum(), typeof(Pack_SyncRunto));
                packtype.Add(Pack_SyncRuntoLC.GetNum(), typeof(Pack_SyncRuntoLC));
                packtype.Add(Pack_SyncWait.GetNum(), typeof(Pack_SyncWait));
            }

            /// <summary>
            /// Gives every sync pack the SYNC order, so subclass constructors only need to set
            /// syncnnum.
            /// </summary>
            public Pack_SyncBase()
            {
                this.order = BriveNia.DRIVE_MAN_ORDER.SYNC;
            }
            /// <summary>
            /// Two-byte form: the order byte, then syncnnum. Pack_SyncBegin and Pack_SyncEnd use it
            /// unchanged because they carry no payload.
            /// </summary>
            public override byte[] ToBytes()
            {
                byte[] ret = new byte[2];
                ret[0] = (byte)this.order;
                ret[1] = this.syncnnum;
                return ret;
            }

            /// <summary>
            /// Reads both header bytes into the fields. Pack_SyncBegin and Pack_SyncEnd rely on
            /// this, while subclasses with a payload skip the header instead of reading it.
            /// </summary>
            public override bool TryParse(byte[] value)
            {
                if (value.Count()<2)
                {
                    return false;
                }
                this.order = (BriveNia.DRIVE_MAN_ORDER)value[0];
                this.syncnnum = value[1];
                return true;
            }
            /// <summary>
            /// Second-level decode. Byte 1 selects a type from packtype. Activator builds it
            /// through its parameterless constructor, which sets order to SYNC and syncnnum to the
            /// type's number, and the instance then parses the buffer. For example, 0xE4 in byte 1
            /// yields a Pack_SyncWait, which then needs at least 10 bytes. An unlisted number
            /// returns false with outpack null; a listed one with too few bytes returns false with
            /// outpack set.
            /// </summary>
            public new static bool TryParse(byte[] value, out DRIVE_MAN_INTERFACE.Pack_OrderBase outpack)
            {
                outpack = null;
                if (value.Count() < 2)
                {
                    return false;
                }

                byte syncnum = value[1];
                if (!packtype.ContainsKey(syncnum))
                {
                    return false;
                }
                outpack = Activator.CreateInstance(packtype[syncnum]) as DRIVE_MAN_INTERFACE.Pack_OrderBase;
                return outpack.TryParse(value);
            }
        }
        /// <summary>
        /// 行程中不接收位置变化，位置1变换某偏差值，可以用于吸附宽v规划
        /// </summary>
        public class Pack_Pos1LCShift :DRIVE_MAN_INTERFACE.Pack_SyncBase
        {
            /// <summary>
            /// 输入编码器读数需改变的偏差
            /// </summary>
            public Int32 pos1_LCShift;

            /// <summary>
            /// 获取同步命令类型
            /// </summary>
            /// <returns></returns>
            public new static Byte GetNum()
            {
                // 0x80 is the packtype key for this pack. The constructor copies it into syncnnum
                // so that ToBytes sends it as byte 1.
                return 0x80;
            }
            public Pack_Pos1LCShift()
            {
                this.syncnnum = GetNum();
            }
            /// <summary>
            /// Six bytes: the order byte, syncnnum, then pos1_LCShift as a 4-byte int at offset 2.
            /// </summary>
            public override byte[] ToBytes()
            {
                List<byte> li = new List<byte>();
                li.Add((byte)order); li.Add(this.syncnnum);
                li.AddRange(BitConverter.GetBytes(this.pos1_LCShift));
                return li.ToArray();
            }
            /// <summary>
            /// Needs 6 bytes and reads only the payload at offset 2. Order and syncnnum are not
            /// re-read and keep the values the constructor set.
            /// </summary>
            public override bool TryParse(byte[] value)
            {
                if (value.Count() < 2+4)
                {
                    return false;
                }
                int idx = 0;
                idx += 2; //与基类重复解析,因为字段有复用,这样避免了一个字段还要将对象往上传递...
                pos1_LCShift = BitConverter.ToInt32(value, idx);
                idx += 4;
                return true;
            }
        }
        /// <summary>
        /// 行程中不接收位置偏移，位置2变换某偏差值
        /// </summary>
        public class Pack_Pos2Shift : DRIVE_MAN_INTERFACE.Pack_SyncBase
        {
              /// <summary>
            /// 输入合成距离需改变的偏差
            /// </summary>
            public Int32 pos2_shift;

              /// <summary>
            /// 获取同步命令类型
            /// </summary>
            /// <returns></returns>
            public new static Byte GetNum()
            {
                // Sync number 0x81, the packtype key for this pack.
                return 0x81;
            }
            public Pack_Pos2Shift()
            {
                this.syncnnum = GetNum();
            }
            /// <summary>
            /// Same 6-byte layout as Pack_Pos1LCShift, with pos2_shift at offset 2.
            /// </summary>
            public override byte[] ToBytes()
            {
                List<byte> li = new List<byte>();
                li.Add((byte)order); li.Add(this.syncnnum);
                li.AddRange(BitConverter.GetBytes(this.pos2_shift));
                return li.ToArray();
            }
            /// <summary>
            /// Rejects buffers shorter than 6 bytes. The two header bytes are skipped, not checked
            /// against 0x81.
            /// </summary>
            public override bool TryParse(byte[] value)
            {
                if (value.Count() < 2+4)
                {
                    return false;
                }
                int idx = 0;
                idx += 2; //与基类重复解析,因为字段有复用,这样避免了一个字段还要将对象往上传递...
                pos2_shift = BitConverter.ToInt32(value, idx);
                idx += 4;
                return true;
            }
        }
        /// <summary>
        /// 行程中接收位置1的变化
        /// </summary>
        public class Pack_Pos2 : DRIVE_MAN_INTERFACE.Pack_SyncBase
        {
            /// <summary>
            /// 输入合成距离
            /// </summary>
            public Int32 pos2;

            /// <summary>
            /// 获取同步命令类型
            /// </summary>
            /// <returns></returns>
            public new static Byte GetNum()
            {
                // Sync number 0x82, the packtype key for this pack.
                return 0x82;
            }
            public Pack_Pos2()
            {
                this.syncnnum = GetNum();
            }
            /// <summary>
            /// The header, then pos2 at offset 2, 6 bytes in all.
            /// </summary>
            public override byte[] ToBytes()
            {
                List<byte> li = new List<byte>();
                li.Add((byte)order); li.Add(this.syncnnum);
                li.AddRange(BitConverter.GetBytes(this.pos2));
                return li.ToArray();
            }
            /// <summary>
            /// A buffer shorter than 6 bytes returns false; otherwise pos2 is read from offset 2.
            /// </summary>
            public override bool TryParse(byte[] value)
            {
                if (value.Count() < 2 + 4)
                {
                    return false;
                }
                int idx = 0;
                idx += 2;
                pos2 = BitConverter.ToInt32(value, idx);
                idx += 4;
                return true;
            }
        }
        /// <summary>
        /// 行程中同步比
        /// </summary>
        public class Pack_Pos2Comp : DRIVE_MAN_INTERFACE.Pack_SyncBase
        {
            /// <summary>
            /// 同步比
            /// </summary>
            public float comp;

            /// <summary>
            /// 获取同步命令类型
            /// </summary>
            /// <returns></returns>
            public new static Byte GetNum()
            {
                // Sync number 0x83, the packtype key for this pack.
                return 0x83;
            }
            public Pack_Pos2Comp()
            {
                this.syncnnum = GetNum();
            }
            /// <summary>
            /// The header, then comp as a 4-byte IEEE single at offset 2, which TryParse reads back
            /// with ToSingle.
            /// </summary>
            public override byte[] ToBytes()
            {
                List<byte> li = new List<byte>();
                li.Add((byte)order); li.Add(this.syncnnum);
                li.AddRange(BitConverter.GetBytes(this.comp));
                return li.ToArray();
            }
            public override bool TryParse(byte[] value)
            {
                if (value.Count() < 2 + 4)
                {
                    return false;
                }
                int idx = 0;
                idx += 2;
                comp = BitConverter.ToSingle(value, idx);
                idx += 4;
                return true;
            }
        }
        /// <summary>
        /// 输入合成真值,或宽v调整
        /// </summary>
        public class Pack_Pos2_01:DRIVE_MAN_INTERFACE.Pack_SyncBase
        {
            /// <summary>
            /// 合成值
            /// </summary>
            public Int32 pos2;
            /// <summary>
            /// 是否立即修改
            /// </summary>
            public bool immediately;

             /// <summary>
             /// Sync number 0x84, the packtype key for this pack.
             /// </summary>
             public new static Byte GetNum()
            {
                return 0x84;
            }
            public Pack_Pos2_01()
             {
                 this.syncnnum = GetNum();
             }

            /// <summary>
            /// Seven bytes: the header, pos2 at offset 2, then at offset 6 the letter 'I' when
            /// immediately is true or 'N' when it is false.
            /// </summary>
            public override byte[] ToBytes()
            {
                List<byte> li = new List<byte>();
                li.Add((byte)order); li.Add(this.syncnnum);
                li.AddRange(BitConverter.GetBytes(this.pos2));
                if (this.immediately)
                {
                    li.Add((byte)'I');
                }
                else
                {
                    li.Add((byte)'N');
                }
                return li.ToArray();
            }

            public override bool TryParse(byte[] value)
            {
                // All 7 bytes are required, including the flag byte at offset 6.
                if(value.Count()<2+4+1)
                {
                    return false;
                }
                int idx = 0;
                idx += 2;
                pos2 = BitConverter.ToInt32(value, idx);
                idx += 4;
                // Only an exact 'I' sets immediately; 'N' or any other byte reads as false.
                char by = (char)(value[idx]);
                if(by=='I')
                {
                    this.immediately = true;
                }
                else
                {
                    this.immediately = false;
                }
                idx += 1; 

                return true;
            }
        }

        /// <summary>
        /// 重置合成真值，并开启位置1立即更新模式
        /// </summary>
        public class Pack_SyncBeginWithPos2:DRIVE_MAN_INTERFACE.Pack_SyncBase
        {
            /// <summary>
            /// Read from offset 2. Among the sync packs numbered below 0x80, this is the only one
            /// that carries data.
            /// </summary>
            public Int32 pos2;

             /// <summary>
             /// Returns 1, the packtype key for this pack.
             /// </summary>
             public static Byte GetNum()
        {
            return 1;
        }
            public Pack_SyncBeginWithPos2()
            {
                this.syncnnum = GetNum();
            }

            /// <summary>
            /// The header, then pos2 at offset 2, 6 bytes in all.
            /// </summary>
            public override byte[] ToBytes()
            {
                List<byte> li = new List<byte>();
                li.Add((byte)order); li.Add(this.syncnnum);
                li.AddRange(BitConverter.GetBytes(this.pos2));
                return li.ToArray();
            }

            public override bool TryParse(byte[] value)
            {
                if (value.Count() < 2 + 4)
                {
                    return false;
                }
                int idx = 0;
                idx += 2;
                pos2 = BitConverter.ToInt32(value, idx);
                idx += 4;
                return true;
            }
        }
        /// <summary>
        /// 开启位置1立即更新模式
        /// </summary>
        public class Pack_SyncBegin:DRIVE_MAN_INTERFACE.Pack_SyncBase
        {
            /// <summary>
            /// Sync number 2. The pack has no payload, so it uses the base two-byte ToBytes and
            /// TryParse.
            /// </summary>
            public new static Byte GetNum()
        {
            return 2;
        }

            public Pack_SyncBegin()
            {
                this.syncnnum = GetNum();
            }


        }
        /// <summary>
        /// 关闭位置1立即更新模式
        /// </summary>
        public class Pack_SyncEnd: DRIVE_MAN_INTERFACE.Pack_SyncBase
        {
            /// <summary>
            /// Sync number 3. Like Pack_SyncBegin, it has no payload and keeps the base encoding.
            /// </summary>
            public new static Byte GetNum()
            {
                return 3;
            }
            public Pack_SyncEnd()
            {
                this.syncnnum = GetNum();
            }
        }
        /// <summary>
        /// 清除同步数据，保存位置1
        /// </summary>
        public class Pack_SyncClear : DRIVE_MAN_INTERFACE.Pack_SyncBase
        {
            /// <summary>
            /// Sync number 4, the packtype key for this pack.
            /// </summary>
            public new static Byte GetNum()
            {
                return 4;
            }
            public Pack_SyncClear()
            {
                this.syncnnum = GetNum();
            }

            /// <summary>
            /// Only the two header bytes, the same bytes as the base encoding.
            /// </summary>
            public override byte[] ToBytes()
            {
                List<byte> li = new List<byte>();
                li.Add((byte)order); li.Add(this.syncnnum);
                return li.ToArray();
            }

            /// <summary>
            /// Checks only the length. Unlike the base TryParse, it does not re-read order or
            /// syncnnum, which keep their constructor values.
            /// </summary>
            public override bool TryParse(byte[] value)
            {
                if (value.Count() < 2)
                {
                    return false;
                }
                int idx = 0;
                idx += 2;
                return true;
            }
        }
        /// <summary>
        /// 重置位置2偏移值，下次开始时再设置,保存位置1
        /// </summary>
        public class Pack_SyncPos2Clear : DRIVE_MAN_INTERFACE.Pack_SyncBase
        {
            /// <summary>
            /// Sync number 5, the packtype key for this pack.
            /// </summary>
            public new static Byte GetNum()
            {
                return 5;
            }
            public Pack_SyncPos2Clear()
            {
                this.syncnnum = GetNum();
            }
            public override byte[] ToBytes()
            {
                List<byte> li = new List<byte>();
                li.Add((byte)order); li.Add(this.syncnnum);
                return li.ToArray();
            }
            /// <summary>
            /// A buffer shorter than 2 bytes returns false; no byte is read into a field.
            /// </summary>
            public override bool TryParse(byte[] value)
            {
                if (value.Count() < 2)
                {
                    return false;
                }
                int idx = 0;
                idx += 2;
                return true;
            }
        }
        /// <summary>
        /// 行程中标记开始的位置，标志打火范围
        /// </summary>
        public class Pack_SyncRunAtLC : DRIVE_MAN_INTERFACE.Pack_SyncBase
        {
            /// <summary>
            /// 标识进入打火区
            /// </summary>
            public Int32 pos2_begin;
            /// <summary>
            /// 标识脱离打火区
            /// </summary>
            public Int32 pos2_end;
            /// <summary>
            /// 采集卡打火位置
            /// </summary>
            public Int32 pos1lc;
            /// <summary>
            /// 是否有附属数据表格
            /// </summary>
            public bool hasDataGrid;
            /// <summary>
            /// 标识进入与脱离打火区间发的数据标志
            /// </summary>
            public Int32 marker;

            /// <summary>
            /// Sync number 0xE0, the packtype key for this pack.
            /// </summary>
            public new static Byte GetNum()
            {
                return 0xE0;
            }
            public Pack_SyncRunAtLC()
            {
                base.syncnnum = GetNum();
            }
            /// <summary>
            /// Nineteen bytes: the header, pos2_begin at 2, pos2_end at 6, pos1lc at 10,
            /// hasDataGrid as one byte at 14 (BitConverter writes 1 or 0), and marker at 15.
            /// </summary>
            public override byte[] ToBytes()
            {
                List<byte> li = new List<byte>();
                li.Add((byte)order); li.Add(this.syncnnum);
                li.AddRange(BitConverter.GetBytes(this.pos2_begin));
                li.AddRange(BitConverter.GetBytes(this.pos2_end));
                li.AddRange(BitConverter.GetBytes(this.pos1lc));
                li.AddRange(BitConverter.GetBytes(this.hasDataGrid));
                li.AddRange(BitConverter.GetBytes(this.marker));
                return li.ToArray();
            }

            /// <summary>
            /// The length check sums the same fields, 2+4+4+4+1+4 = 19. ToBoolean treats any
            /// nonzero byte at offset 14 as true.
            /// </summary>
            public override bool TryParse(byte[] value)
            {
                if (value.Count() < 2 + 4+4+4+1+4)
                {
                    return false;
                }
                int idx = 0;
                idx += 2;
                this.pos2_begin= BitConverter.ToInt32(value, idx);
                idx += 4;
                this.pos2_end = BitConverter.ToInt32(value, idx);
                idx += 4;
                this.pos1lc = BitConverter.ToInt32(value, idx);
                idx += 4;
                this.hasDataGrid = BitConverter.ToBoolean(value, idx);
                idx += 1;
                this.marker = BitConverter.ToInt32(value, idx);
                idx += 4;
                return true;
            }
        }
        /// <summary>
        /// 行程中通知归零
        /// </summary>
        public class Pack_SyncOrigin : DRIVE_MAN_INTERFACE.Pack_SyncBase
        {
            /// <summary>
            /// 识别标志
            /// </summary>
            public Int32 marker;

            public new static Byte GetNum()
            {
                // Sync number 0xE1, the packtype key for this pack.
                return 0XE1;
            }
            public Pack_SyncOrigin()
            {
                base.syncnnum = GetNum();
            }
            /// <summary>
            /// The header, then marker at offset 2, 6 bytes in all.
            /// </summary>
            public override byte[] ToBytes()
            {
                List<byte> li = new List<byte>();
                li.Add((byte)order); li.Add(this.syncnnum);
                li.AddRange(BitConverter.GetBytes(this.marker));
                return li.ToArray();
            }

            public override bool TryParse(byte[] value)
            {
                if (value.Count() < 2 + 4 )
                {
                    return false;
                }
                int idx = 0;
                idx += 2;
      
                this.marker = BitConverter.ToInt32(value, idx);
                idx += 4;
                return true;
            }
        }
        /// <summary>
        /// 行程中指定位置立即停止
        /// </summary>
        public class Pack_SyncRunto: DRIVE_MAN_INTERFACE.Pack_SyncBase
        {
            /// <summary>
            /// 目标位置1值
            /// </summary>
            public Int32 pos1;
            /// <summary>
            /// 归零速度
            /// </summary>
            public UInt32 velocity;
            /// <summary>
            /// 是否有附属数据表格
            /// </summary>
            public bool hasDataGrid;
            /// <summary>
            /// 识别标志
            /// </summary>
            public Int32 marker;

            public new static Byte GetNum()
            {
                // Sync number 0xE2, the packtype key for this pack.
                return 0XE2;
            }
            public Pack_SyncRunto()
            {
                base.syncnnum = GetNum();
            }
            /// <summary>
            /// Fifteen bytes: the header, pos1 at 2, velocity as a uint at 6, the hasDataGrid byte
            /// at 10, and marker at 11.
            /// </summary>
            public override byte[] ToBytes()
            {
                List<byte> li = new List<byte>();
                li.Add((byte)order); li.Add(this.syncnnum);
                li.AddRange(BitConverter.GetBytes(this.pos1));
                li.AddRange(BitConverter.GetBytes(this.velocity));
                li.AddRange(BitConverter.GetBytes(this.hasDataGrid));
                li.AddRange(BitConverter.GetBytes(this.marker));
                return li.ToArray();
            }

            /// <summary>
            /// Needs 15 bytes and reads the offsets that ToBytes writes; any nonzero byte at offset
            /// 10 sets hasDataGrid.
            /// </summary>
            public override bool TryParse(byte[] value)
            {
                if (value.Count() < 2+4+4+1+4)
                {
                    return false;
                }
                int idx = 0;
                idx += 2;
                this.pos1 = BitConverter.ToInt32(value, idx);
                idx += 4;
                this.velocity = BitConverter.ToUInt32(value, idx);
                idx += 4;
                this.hasDataGrid = BitConverter.ToBoolean(value, idx);
                idx += 1;
                this.marker = BitConverter.ToInt32(value, idx);
                idx += 4;
                return true;
            }
        }
        /// <summary>
        /// 行程中指定位置立即停止
        /// <para>与RUNTO命令相比，将运动流程 从开关窗-训机-启动 变为自动启动.此功能用于脱胚程序，此时Y轴未下降到训中位置，但封头距离已计算完成</para>
        /// <para>则封头机将直接进入脱胚状态,待Y轴下降到训机位置，X自动复位。</para>
        /// </summary>
        public class Pack_SyncRuntoLC : DRIVE_MAN_INTERFACE.Pack_SyncBase
        {
            /// <summary>
            /// 目标位置1值
            /// </summary>
            public Int32 pos1;
            /// <summary>
            /// 归零速度
            /// </summary>
            public UInt32 velocity;
            /// <summary>
            /// 是否有附属数据表格
            /// </summary>
            public bool hasDataGrid;
            /// <summary>
            /// 识别标志
            /// </summary>
            public Int32 marker;

            public new static Byte GetNum()
            {
                // Sync number 0xE3. It is the only thing that tells this pack apart from
                // Pack_SyncRunto on the wire.
                return 0XE3;
            }
            public Pack_SyncRuntoLC()
            {
                base.syncnnum = GetNum();
            }
            /// <summary>
            /// Same 15-byte layout as Pack_SyncRunto: pos1 at 2, velocity at 6, hasDataGrid at 10
            /// and marker at 11.
            /// </summary>
            public override byte[] ToBytes()
            {
                List<byte> li = new List<byte>();
                li.Add((byte)order); li.Add(this.syncnnum);
                li.AddRange(BitConverter.GetBytes(this.pos1));
                li.AddRange(BitConverter.GetBytes(this.velocity));
                li.AddRange(BitConverter.GetBytes(this.hasDataGrid));
                li.AddRange(BitConverter.GetBytes(this.marker));
                return li.ToArray();
            }

            /// <summary>
            /// Rejects fewer than 15 bytes, then fills the four fields at the same offsets as
            /// Pack_SyncRunto.
            /// </summary>
            public override bool TryParse(byte[] value)
            {
                if (value.Count() < 2 + 4 + 4 + 1 + 4)
                {
                    return false;
                }
                int idx = 0;
                idx += 2;
                this.pos1 = BitConverter.ToInt32(value, idx);
                idx += 4;
                this.velocity = BitConverter.ToUInt32(value, idx);
                idx += 4;
                this.hasDataGrid = BitConverter.ToBoolean(value, idx);
                idx += 1;
                this.marker = BitConverter.ToInt32(value, idx);
                idx += 4;
                return true;
            }
        }


        /// <summary>
        /// 行程中同步等待
        /// </summary>
        public class Pack_SyncWait :DRIVE_MAN_INTERFACE. Pack_SyncBase
        {
            /// <summary>
            /// 等待时间
            /// </summary>
            public Int32 ms;
            /// <summary>
            /// 识别标志
            /// </summary>
            public Int32 marker;

            public new static Byte GetNum()
            {
                // Sync number 0xE4, the packtype key for this pack.
                return 0xE4;
            }
            public Pack_SyncWait()
            {
                base.syncnnum = GetNum();
            }
            /// <summary>
            /// Ten bytes: the header, ms at offset 2 and marker at offset 6.
            /// </summary>
            public override byte[] ToBytes()
            {
                List<byte> li = new List<byte>();
                li.Add((byte)order); li.Add(this.syncnnum);
                li.AddRange(BitConverter.GetBytes(this.ms));
                li.AddRange(BitConverter.GetBytes(this.marker));
                return li.ToArray();
            }
            /// <summary>
            /// A buffer shorter than 10 bytes returns false; otherwise ms and marker are filled.
            /// </summary>
            public override bool TryParse(byte[] value)
            {
                if (value.Count() < 2+4+4)
                {
                    return false;
                }
                int idx = 0;
                idx += 2;
                this.ms = BitConverter.ToInt32(value, idx);
                idx += 4;
                this.marker = BitConverter.ToInt32(value, idx);
                idx += 4;
                return true;
            }
        }
    }
}
