/*
 * Implements a Modbus TCP slave station that answers a remote master from an IModbusRegister
 * store. The constructor opens a TCPListen with ParsePacketInServer as its data callback. That
 * method splits received bytes into Pack_Proto frames and hands each to ParsePacket, which
 * dispatches on the function code to a Do_ handler and then stamps LastCommDT. Each handler
 * validates the request, reads or writes the store, and replies on the same connection with either
 * a normal frame or an exception from Do_Exception, reusing the request's transaction and unit
 * ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net;

using TCPManager;

namespace LANROTEC.ModbusModule
{
    public enum ModbusClient_Errno
    {
        OK = 0,
        TOO_MUCH_TRANS = -1,
    }

    /// <summary>
    /// Enum values are not function codes: ServerTCP uses Out_Coils for functions 01, 05 and 0F,
    /// and Holding_Register for functions 03, 06 and 10.
    /// </summary>
    public enum Modbus_DataArea
    {
        Out_Coils = 0,//1
        Input_Coils = 1,//2
        Input_Register = 3,//4
        Holding_Register = 4,//3
        Unknown = -1
    }

    /// <summary>
    /// MODBUS Slave Station
    /// </summary>
    public class ServerTCP : System.ComponentModel.INotifyPropertyChanged
    {        
        IModbusRegister mPLCRegs;
        TCPListen mTCPListen;

        DateTime lastcommdt = DateTime.MinValue;
        /// <summary>
        /// Stamped after every dispatched frame, including ones answered with an exception; the
        /// setter raises PropertyChanged only when the value actually differs.
        /// </summary>
        public DateTime LastCommDT
        {
            get { return lastcommdt; }
            set
            {
                if (lastcommdt != value)
                {
                    lastcommdt = value;
                    NotifyPropertyChanged("LastCommDT");
                }
            }
        }

        /// <summary>
        /// Uses port 502, the registered Modbus TCP port.
        /// </summary>
        public ServerTCP(IModbusRegister plcRegs)
            : this(plcRegs, 502)            
        {

        }

        /// <summary>
        /// The listener binds every local interface and is enabled immediately, so mPLCRegs is
        /// assigned first to be ready for any request that arrives once listening starts.
        /// </summary>
        public ServerTCP(IModbusRegister plcRegs,ushort port)
        {
            this.mPLCRegs=plcRegs;
            mTCPListen = new TCPListen(new IPEndPoint(IPAddress.Any, port),
                ParsePacketInServer);
            mTCPListen.Enable = true;                
        }


        #region process request of remote modbus master

        /// <summary>
        /// 数据收到时的解析函数
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="inBuf"></param>
        /// <returns></returns>
        int ParsePacketInServer(TCPConn conn, byte[] inBuf)
        {
            // Returns the count of bytes consumed; when the last frame is incomplete, the loop
            // stops and that partial tail is left out. Example: a 30-byte buffer holding two
            // 12-byte frames plus 6 bytes of a third dispatches two frames and returns 24.
            int PacketLen = 0;
            do
            {
                Pack_Proto pp = new Pack_Proto();
                int l;
                // TryParse starts at offset PacketLen and reports the frame's length in l, which
                // then advances the offset to the next frame.
                if (!pp.TryParse(inBuf, PacketLen, out l))
                {
                    //the packet is not completed
                    return PacketLen;
                }
                ParsePacket(conn, pp);
                PacketLen += l;
            } while (PacketLen < inBuf.Length);
            return PacketLen;
        }                

        void ParsePacket(TCPConn conn, Pack_Proto p)
        {
            // Any function code other than 01, 03, 05, 06, 0F and 10 gets exception 1, illegal
            // function.
            switch (p.func)
            {
                case 0x03:
                    {
                        Do_03(conn, p);
                        break;
                    }
                case 0x01:
                    {
                        Do_01(conn, p);
                        break;
                    }
                case 0x10:
                    {
                        Do_10(conn, p);
                        break;
                    }
                case 0x06:
                    {
                        Do_06(conn, p);
                        break;
                    }
                case 0x05:
                    {
                        Do_05(conn, p);
                        break;
                    }
                case 0x0f:
                    {
                        Do_0f(conn, p);
                        break;
                    }
                default:
                    {
                        Do_Exception(conn,p, 1);
                        break;
                    }
            }
            LastCommDT = DateTime.Now;            
        }

        /// <summary>
        /// The exception reply carries the request's function code passed through SIGNBIT at bit 7,
        /// then the single byte e_code. Handlers use 1 for an unknown function, 2 when the store
        /// rejects the address, and 3 for a bad quantity, value or length.
        /// </summary>
        void Do_Exception(TCPConn conn, Pack_Proto p, byte e_code)
        {
            byte rspcode = p.func;
            Misc.MyBase.SIGNBIT(ref rspcode, 7);
            conn.SendPacket(new Pack_Proto()
            {
                tranid = p.tranid,
                unitid = p.unitid,
                func = rspcode,
                buf = new byte[] { e_code }
            }.ToBytes());
        }

        /// <summary>
        /// 读开出线圈的位变量
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="p"></param>
        void Do_01(TCPConn conn, Pack_Proto p)
        {
            // Request data must hold at least a 2-byte start address and a 2-byte quantity, both
            // big-endian; shorter data gets exception 3.
            if (p.buf == null || p.buf.Length < 4)
            {
                Do_Exception(conn, p, 3);
                return;
            }
            int rindex = 0;
            ushort startaddr = COMMON.ToUInt16_Big_endian(p.buf, rindex);
            rindex += 2;
            ushort num = COMMON.ToUInt16_Big_endian(p.buf, rindex);
            rindex += 2;
            // 2000 is the Modbus limit for a coil read; it keeps the reply's byte count at most
            // 250, so it fits the one-byte count field.
            if (num < 1 || num > 2000)
            {
                Do_Exception(conn, p, 3);
            }
            else
            {
                // The store must return a bool[] with at least num entries; null means the range
                // is rejected and yields exception 2.
                bool[] vals = (bool[])(mPLCRegs.GetModbusData(Modbus_DataArea.Out_Coils, startaddr, num));
                if (vals == null)
                {
                    Do_Exception(conn, p, 2);
                }
                else
                {
                    List<byte> dat = new List<byte>();
                    // Reply data is a byte count followed by packed coil bits. For num = 10 the
                    // count is 2, then one byte for coils 0 to 7 and one for coils 8 and 9.
                    dat.Add((byte)Math.Ceiling(num / 8.0f));
                    for (int i = 0, j = 0; i < num; i++)
                    {
                        // j counts bits within the current byte, and a fresh zero byte is appended
                        // each time it wraps to 0. So coil i lands in data byte i / 8 at bit
                        // position i % 8.
                        if (j == 0)
                            dat.Add(0);

                        if (vals[i])
                        {
                            dat[dat.Count - 1] = (byte)(dat[dat.Count - 1] | Misc.MyBase.BIT(i % 8));
                        }
                        j++;
                        if (j == 8)
                            j = 0;                        
                    }
                    conn.SendPacket(new Pack_Proto()
                    {
                        tranid = p.tranid,
                        unitid = p.unitid,
                        func = p.func,
                        buf = dat.ToArray()
                    }.ToBytes());
                }
            }
        }

        /// <summary>
        /// 读保持寄存器
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="p"></param>
        void Do_03(TCPConn conn, Pack_Proto p)
        {
            if (p.buf == null || p.buf.Length < 4)
            {
                Do_Exception(conn, p, 3);
                return;
            }
            int rindex = 0;
            ushort startaddr = COMMON.ToUInt16_Big_endian(p.buf, rindex);
            rindex += 2;
            ushort num = COMMON.ToUInt16_Big_endian(p.buf, rindex);
            rindex += 2;
            // 125 registers is the Modbus read limit, which keeps the byte count num * 2 at most
            // 250.
            if (num < 0x0001 || num > 0x7D)
            {
                Do_Exception(conn, p, 3);
            }
            else
            {
                // The store must return a ushort[] of at least num entries. Each register is
                // written big-endian after the byte count; num = 2 gives 04 followed by four
                // bytes.
                ushort[] vals = (ushort[])(mPLCRegs.GetModbusData(Modbus_DataArea.Holding_Register, startaddr, num));
                if (vals == null)
                {
                    Do_Exception(conn, p, 2);
                    return;
                }
                List<byte> dat = new List<byte>();

                dat.Add((byte)(num * 2));
                for (int i = 0; i < num; i++)
                {
                    dat.AddRange(COMMON.GetBytes_Big_endian(vals[i]));
                }
                conn.SendPacket(new Pack_Proto()
                {
                    tranid = p.tranid,
                    unitid = p.unitid,
                    func = p.func,
                    buf = dat.ToArray()
                }.ToBytes());
            }            
        }
        
        /// <summary>
        /// write single bit variable of outcoils
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="p"></param>
        void Do_05(TCPConn conn, Pack_Proto p)
        {
            if (p.buf == null || p.buf.Length < 4)
            {
                Do_Exception(conn, p, 3);
                return;
            }
            int rindex = 0;
            ushort startaddr = COMMON.ToUInt16_Big_endian(p.buf, rindex);
            rindex += 2;
            ushort val = COMMON.ToUInt16_Big_endian(p.buf, rindex);
            rindex += 2;

            // Modbus encodes a single coil write as 0xFF00 for on and 0x0000 for off; any other
            // value gets exception 3.
            if (val != 0xFF00 && val != 0x0000)
            {
                Do_Exception(conn, p, 3);
            }
            else
            {
                bool[] vals = { (val == 0) ? false : true };
                // The store receives a one-element bool[]. On success the request frame is echoed
                // unchanged, which is the Modbus reply to a single coil write.
                bool bRet = mPLCRegs.SetModbusData(Modbus_DataArea.Out_Coils, startaddr, vals);
                if (!bRet)
                {
                    Do_Exception(conn, p, 2);
                }
                else
                    conn.SendPacket(p.ToBytes());
            }
        }

        /// <summary>
        /// write single reg variable of holding registers
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="p"></param>
        void Do_06(TCPConn conn, Pack_Proto p)
        {
            if (p.buf == null || p.buf.Length < 4)
            {
                Do_Exception(conn, p, 3);
                return;
            }
            int rindex = 0;
            ushort startaddr = COMMON.ToUInt16_Big_endian(p.buf, rindex);
            rindex += 2;
            ushort val = COMMON.ToUInt16_Big_endian(p.buf, rindex);
            rindex += 2;
            // Any 16-bit value is accepted here. The store gets a one-element ushort[], and on
            // success the request is echoed as the reply.
            ushort[] vals = {val};
            bool bRet = mPLCRegs.SetModbusData(Modbus_DataArea.Holding_Register, startaddr, vals);
            if (!bRet)
            {
                Do_Exception(conn, p, 2);
            }
            else
                conn.SendPacket(p.ToBytes());
        }

        /// <summary>
        /// 写发送线圈的位值
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="p"></param>
        void Do_0f(TCPConn conn, Pack_Proto p)
        {
            if (p.buf == null || p.buf.Length < 4)
            {
                Do_Exception(conn, p, 3);
                return;
            }
            int rindex = 0;
            ushort startaddr = COMMON.ToUInt16_Big_endian(p.buf, rindex);
            rindex += 2;
            ushort num = COMMON.ToUInt16_Big_endian(p.buf, rindex);
            rindex += 2;

            // The data length is checked before unpacking, e.g. num = 10 needs 4 + 1 + 2 = 7 bytes
            // in buf. The count is limited here to 0x7B0 (1968) coils.
            if (num < 0x0001 || num > 0x7B0 || p.buf.Length < rindex + 1 + (num + 7) / 8)
            {
                Do_Exception(conn, p, 3);
            }
            else
            {
                byte bytes = p.buf[rindex];
                rindex += 1;
                bool[] vals = new bool[num];
                // Coil i comes from the current data byte, tested by CHECKBIT at position j.
                // rindex moves on after every eighth coil, so num = 10 reads all of the first byte
                // and positions 0 and 1 of the second.
                for (int i = 0, j = 0; i < num; i++)
                {
                    if (Misc.MyBase.CHECKBIT(p.buf[rindex], j))
                        vals[i] = true;
                    else
                        vals[i] = false;
                    j++;
                    if (j == 8)
                    {
                        j = 0;
                        rindex++;
                    }
                }

                if (!mPLCRegs.SetModbusData(Modbus_DataArea.Out_Coils, startaddr, vals))
                {
                    Do_Exception(conn, p, 2);
                }
                else
                {
                    // A successful reply carries only the start address and the coil count, both
                    // big-endian.
                    List<byte> dat = new List<byte>();
                    dat.AddRange(COMMON.GetBytes_Big_endian(startaddr));
                    dat.AddRange(COMMON.GetBytes_Big_endian(num));
                    conn.SendPacket(new Pack_Proto()
                    {
                        tranid = p.tranid,
                        unitid = p.unitid,
                        func = p.func,
                        buf = dat.ToArray()
                    }.ToBytes());
                }
            }   
        }

        /// <summary>
        /// 塞置保持寄存器的值
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="p"></param>
        void Do_10(TCPConn conn, Pack_Proto p)
        {
            if (p.buf == null || p.buf.Length < 4)
            {
                Do_Exception(conn, p, 3);
                return;
            }
            int rindex = 0;
            ushort startaddr = COMMON.ToUInt16_Big_endian(p.buf, rindex);
            rindex += 2;
            ushort num = COMMON.ToUInt16_Big_endian(p.buf, rindex);
            rindex += 2;

            // Data must hold the count byte plus two bytes per register; num = 3 needs 4 + 1 + 6 =
            // 11 bytes, and 125 is the Modbus write limit.
            if (num < 0x0001 || num > 0x7D || p.buf.Length < rindex + 1 + num * 2)
            {
                Do_Exception(conn, p, 3);
            }
            else
            {
                byte bytes = p.buf[rindex];
                rindex += 1;
                ushort[] vals = new ushort[num];
                for (int i = 0; i < num; i++)
                {
                    // Registers are read big-endian, two bytes at a time, starting just after the
                    // count byte.
                    vals[i] = COMMON.ToUInt16_Big_endian(p.buf, rindex);
                    rindex += 2;
                }

                if (!mPLCRegs.SetModbusData(Modbus_DataArea.Holding_Register, startaddr, vals))
                {
                    Do_Exception(conn, p, 2);
                }
                else
                {
                    // As with function 0F, the reply repeats only the start address and the
                    // register count.
                    List<byte> dat = new List<byte>();
                    dat.AddRange(COMMON.GetBytes_Big_endian(startaddr));
                    dat.AddRange(COMMON.GetBytes_Big_endian(num));
                    conn.SendPacket(new Pack_Proto()
                    {
                        tranid = p.tranid,
                        unitid = p.unitid,
                        func = p.func,
                        buf = dat.ToArray()
                    }.ToBytes());
                }
            }
            
        }

        #endregion

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when a handler is attached, so the LastCommDT setter can call it
        /// even with no listeners.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this,
                    new System.ComponentModel.PropertyChangedEventArgs(propertyname));
            }
        }
    }
}
