/*
 * Acts as a Modbus TCP client for one remote endpoint. Each Do_ method encodes a request body,
 * records a pending transaction under a fresh transaction ID, and sends the framed packet through
 * a TCPCConn. Incoming bytes go to ParsePacketInClient, which splits them into complete packets
 * and passes each one to ParsePacket. ParsePacket matches the reply to its pending transaction by
 * ID and runs that transaction's decoder and the caller's callback. The Transactions list is the
 * shared state: its length gates new requests against MaxConCurrTrans, and it is emptied on every
 * connect event. Exception replies are raised through ErrorEvent and drop their transaction
 * without calling back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using TCPManager;
using System.ComponentModel;

namespace LANROTEC.ModbusModule
{
    public class ClientTCP:IModbusClient ,INotifyPropertyChanged //  一个TCP对端代表一个ClientTCP，不同连接目标使用不同ClientTCP
    {
        TCPCConn mTCPCConn;

        /// <summary>
        /// Upper bound on pending transactions. Every Do_ method returns TOO_MUCH_TRANS once
        /// Transactions holds this many. With the value 1 set by the constructor, only one request
        /// is outstanding at a time, and a caller must retry after the reply arrives.
        /// </summary>
        private int maxConCurrTrans = 1;       //单个对端并发事务数
        public int MaxConCurrTrans
        {
            get { return maxConCurrTrans; }
            set { maxConCurrTrans = value; }
        }
        public int ConCurrTrans { get { return Transactions.Count(); } }    //当前并发事务数

        /// <summary>
        /// Raised with the raw reply when its function code carries the exception flag in bit 7,
        /// before the matching transaction is dropped.
        /// </summary>
        public event Action<Pack_Proto> ErrorEvent;

        /// <summary>
        /// Copied into the unit ID field of every request header; the constructor overwrites this
        /// default with its argument.
        /// </summary>
        public byte UnitID = 1;

        #region Transaction 内部 


        /// <summary>
        /// One outstanding request. Dispatch uses only tranid and ParsePacket; the caller's
        /// delegate and state are also captured by the ParsePacket closure.
        /// </summary>
        class Transaction
        {
            public ushort tranid;
            public object AsyncDelegate;
            public object AsyncState;

            /// <summary>
            /// Reply handler built by each Do_ method. It ignores a reply whose function code
            /// differs, decodes the body, removes its own transaction and then runs the caller's
            /// callback if one was given.
            /// </summary>
            public Action<Pack_Proto> ParsePacket;
        }
        List<Transaction> Transactions = new List<Transaction>();
        /// <summary>
        /// Last ID handed out. It starts at 12, so the first request carries 13; after 65535 the
        /// increment wraps to 0 in the default unchecked context.
        /// </summary>
        ushort tranid = 12;

        /// <summary>
        /// 取一个新的事务ID
        /// </summary>
        /// <returns></returns>
        private ushort GetFreeTranID() 
        {
            tranid++;           //环形计数，可正常回转

            return tranid; 
        }
        #endregion


        #region 构造函数
        /// <summary>
        /// Uses TCP port 502, the registered Modbus TCP port, and unit ID 1 through the chained
        /// constructors.
        /// </summary>
        public ClientTCP(IPAddress ip): this(new IPEndPoint(ip, 502))
        {

        }
        public ClientTCP(IPEndPoint ep) : this(ep, 1) { }                //默认UnitID = 1
        public ClientTCP(IPEndPoint ep,byte unitid)
        {
            // ParsePacketInClient becomes the connection's receive parser, and the connect event
            // is hooked so that IsConnected changes reach property listeners.
            mTCPCConn = new TCPCConn(ep, ParsePacketInClient);
            mTCPCConn.Enable = true;
            mTCPCConn.ConnectEvent += mTCPCConn_ConnectEvent;
            MaxConCurrTrans = 1;
            UnitID = unitid;
        }

        #endregion

        #region 公共函数
        public override string ToString()
        {
            return mTCPCConn.RemoteEP.ToString();
        }
        public bool IsConnected
        {
            get { return mTCPCConn.IsConnected; }
        }

        #endregion

        #region 核心例程
        /// <summary>
        /// Emptying the list on every connect event means replies to requests sent earlier never
        /// find a transaction, so their callbacks never run. The concurrency count also starts
        /// again from zero.
        /// </summary>
        private void mTCPCConn_ConnectEvent(TCPConn obj)    //更新this.IsConnect等
        {
            Transactions.Clear();
            NotifyPropertyChanged("IsConnected");   //用于更新　Mapper
        }

        /// <summary>
        /// 每次收到对端发来的数据，该例程被调用一次
        /// 该例程作用：处理一个完整的Modbus包，如果该完整的Modbus包包含多个Modbus命令应答，那么该例程每次处理完
        /// 一个应答，并返回处理命令的内容长度。
        /// </summary>
        /// <param name="inBuf"></param>
        /// <returns></returns>
        private int ParsePacketInClient(TCPConn conn, byte[] inBuf)
        {
            int returnUsedLen = 0;          //返回本次调用共使用数据数量

            // Several replies can share one buffer, so parsing resumes at the end of the last
            // complete packet. Example: two 11-byte replies plus 5 bytes of a third. The first two
            // parse, returnUsedLen becomes 22, the third TryParse fails, and 22 is returned with
            // the 5-byte tail not counted as used.
            do
            {

                Pack_Proto p = new Pack_Proto();    //构造函数后即该新对象的所有属性全部设置为默认值，因此属性默认值非常重要

                int pl;
                if (!p.TryParse(inBuf, returnUsedLen, out pl))           //不完整则等待后续数据
                {
                    return returnUsedLen;
                }

                ParsePacket(conn, p);

                returnUsedLen += pl;

            } while (returnUsedLen < inBuf.Length);

            return returnUsedLen;
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="p"></param>
        private void ParsePacket(TCPConn conn, Pack_Proto p)        //本处只会遇到：1.已知包（Modbus规范），ACK Response；2。错误Response；
        {

            // When CHECKBIT reports bit 7 of the function code set (the Modbus exception form,
            // e.g. 0x83 for a failed 03 request), the transaction is removed first. The lookup
            // below then finds nothing, and no callback runs.
            if (Misc.MyBase.CHECKBIT(p.func, 7))                                 //错误Response
            {
                if (ErrorEvent != null) ErrorEvent(p);

                Transactions.RemoveAll(_t => _t.tranid == p.tranid);   //错误response也直接删掉
            }
            var ts = Transactions.Where(_t => _t.tranid == p.tranid);
            if (ts.Count() > 0)            //Response可能出现滞后，从List中找不到
            {
                Transaction t = ts.First();
                t.ParsePacket(p);
                // A handler removes its own transaction only when the function code matches. This
                // RemoveAll also drops it when the handler returned early on a mismatched code, so
                // a stray reply cannot keep holding a concurrency slot.
                Transactions.RemoveAll(_t => _t.tranid == p.tranid);           //执行后拿掉
            }
        }

        #endregion

        #region 与Modbus自身相关的函数

        public ModbusClient_Errno Do_01(ushort addr, ushort cnt, Action<bool[], object> AsyncDelegate, object AsyncState)   //读线圈状态。01Hex。cnt个状态
        {
            // The request is refused before anything is queued or sent, so a TOO_MUCH_TRANS result
            // leaves no state behind; the same check opens every Do_ method.
            if (Transactions.Count() >= MaxConCurrTrans) return ModbusClient_Errno.TOO_MUCH_TRANS;

            List<byte> buf = new List<byte>();
            buf.AddRange(COMMON.GetBytes_Big_endian(addr));                  // 自动 转 网络端字节顺序        大端类型
            buf.AddRange(COMMON.GetBytes_Big_endian(cnt));

            Transaction t;
            t = new Transaction();
            t.tranid = GetFreeTranID();
            t.AsyncDelegate = AsyncDelegate;
            t.AsyncState = AsyncState;
            t.ParsePacket = (Pack_Proto p) =>  
            {
                if (p.func != 0x01) return;
                List<bool> bs = new List<bool>();
                // The reply body is a byte count followed by packed coil bits. buflen is capped by
                // the bytes actually present, and decoding stops after cnt bits, so padding bits
                // in the last byte are dropped. Example, reading CHECKBIT(b, n) as a test of bit
                // n: cnt = 10 with body [2, 0x05, 0x03] gives
                // true,false,true,false,false,false,false,false from 0x05, then true,true from
                // 0x03. A short reply yields fewer than cnt values.
                int buflen = p.buf.Count() > 0 ? Math.Min((int)p.buf[0], p.buf.Count() - 1) : 0;   //字节数不超过实际收到的数据
                int j1 = 1;
                for (int ij = 0; ij < buflen; ij++)
                {
                    for (int ji = 0; ji < 8; ji++)                       //最多8位
                    {
                        if (Misc.MyBase.CHECKBIT(p.buf[j1], ji)) bs.Add(true);
                        else bs.Add(false);

                        if (bs.Count() >= cnt)
                        {
                            ij = buflen;                                //停止外层循环
                            break;                              //停止当前循环
                        }
                    }
                    j1++;
                }
                // Removing first also frees the concurrency slot, so a callback that starts
                // another request is not refused with TOO_MUCH_TRANS.
                Transactions.Remove(t);  //先做删除，防止回调方法比较久
                AsyncDelegate(bs.ToArray(), AsyncState);
            };
            Transactions.Add(t);

            Pack_Proto pp = new Pack_Proto();
            pp.tranid = t.tranid;
            pp.unitid = UnitID;
            pp.func = 0x01;
            pp.buf = buf.ToArray();

            mTCPCConn.SendPacket(pp.ToBytes());

            return ModbusClient_Errno.OK;
        }

        public ModbusClient_Errno Do_03(ushort addr, ushort cnt, Action<UInt16[], object> AsyncDelegate,object AsyncState) //读寄存器。03Hex。cnt个寄存器
        {
            #region BODY
            if (Transactions.Count() >= MaxConCurrTrans) return ModbusClient_Errno.TOO_MUCH_TRANS;

            var buf = new List<byte>();

            buf.AddRange(COMMON.GetBytes_Big_endian(addr));                  // 自动 转 网络端字节顺序        大端类型
            buf.AddRange(COMMON.GetBytes_Big_endian(cnt));

            Transaction t;
            t = new Transaction();
            t.tranid = GetFreeTranID();
            t.AsyncDelegate = AsyncDelegate;
            t.AsyncState = AsyncState;
            t.ParsePacket = (Pack_Proto p) =>
            {
                if (p.func != 0x03) return;
                List<UInt16> regs = new List<UInt16>();
                // The count byte at index 0 is skipped, and registers are read in pairs until
                // fewer than two bytes remain, so the result length follows the bytes received
                // rather than cnt. Example: body [4, 0x01, 0x02, 0x00, 0x0A] gives 258 and 10; a
                // trailing odd byte is ignored.
                for (int ix = 1; ix + 1 < p.buf.Count(); ) //第一位是长度
                {
                    regs.Add(COMMON.ToUInt16_Big_endian(p.buf, ix));         //根据大小端自动转换
                    ix += 2;
                }
                Transactions.Remove(t);     //先做删除，防止回调方法比较久
                AsyncDelegate(regs.ToArray(), AsyncState);
            };
            Transactions.Add(t);                  //保存本次事务

            Pack_Proto pp = new Pack_Proto();
            pp.tranid = t.tranid;
            pp.unitid = UnitID;
            pp.func = 0x03;
            pp.buf = buf.ToArray();

            mTCPCConn.SendPacket(pp.ToBytes());

            return ModbusClient_Errno.OK;
            #endregion
        }

        public ModbusClient_Errno Do_05(ushort addr, bool dat)   //写单个线圈状态。05Hex
        {
            #region BODY
            if (Transactions.Count() >= MaxConCurrTrans) return ModbusClient_Errno.TOO_MUCH_TRANS;

            List<byte> buf = new List<byte>();
            buf.AddRange(COMMON.GetBytes_Big_endian(addr));

            // The coil value is sent as 0xFF00 for on and 0x0000 for off, the two values Modbus
            // function 05 defines.
            if (dat) buf.Add(0xFF); else buf.Add(0x00);
            buf.Add(0x00);

            Transaction t;
            t = new Transaction();
            t.tranid = GetFreeTranID();
            // There is no callback, so the reply only clears the transaction and frees its slot.
            t.AsyncDelegate = null;
            t.AsyncState = null;
            t.ParsePacket = (Pack_Proto p) =>
            {
                if (p.func != 0x05) return;
                Transactions.Remove(t);                
            };
            Transactions.Add(t);

            Pack_Proto pp = new Pack_Proto();
            pp.tranid = t.tranid;
            pp.unitid = UnitID;
            pp.func = 0x05;
            pp.buf = buf.ToArray();

            mTCPCConn.SendPacket(pp.ToBytes());

            return ModbusClient_Errno.OK;
            #endregion
        }

        public ModbusClient_Errno Do_05(ushort addr, bool dat, Action<object> AsyncDelegate, object AsyncState)   //写单个线圈状态。05Hex
        {
            #region BODY
            if (Transactions.Count() >= MaxConCurrTrans) return ModbusClient_Errno.TOO_MUCH_TRANS;

            List<byte> buf = new List<byte>();
            buf.AddRange(COMMON.GetBytes_Big_endian(addr));

            if (dat) buf.Add(0xFF); else buf.Add(0x00);
            buf.Add(0x00);

            Transaction t;
            t = new Transaction();
            t.tranid = GetFreeTranID();
            t.AsyncDelegate = AsyncDelegate;
            t.AsyncState = AsyncState;
            t.ParsePacket = (Pack_Proto p) =>
            {
                if (p.func != 0x05) return;
                Transactions.Remove(t);
                // The callback receives only the state; the echoed reply body is not examined.
                AsyncDelegate(AsyncState);
            };
            Transactions.Add(t);

            Pack_Proto pp = new Pack_Proto();
            pp.tranid = t.tranid;
            pp.unitid = UnitID;
            pp.func = 0x05;
            pp.buf = buf.ToArray();

            mTCPCConn.SendPacket(pp.ToBytes());

            return ModbusClient_Errno.OK;
            #endregion
        }

        public ModbusClient_Errno Do_0F(ushort addr, bool[] datas)    //写多个线圈状态。0FHex
        {
            #region BODY
            if (Transactions.Count() >= MaxConCurrTrans) return ModbusClient_Errno.TOO_MUCH_TRANS;

            var buf = new List<byte>();

            buf.AddRange(COMMON.GetBytes_Big_endian(addr));                  // 自动 转 网络端字节顺序        大端类型
            buf.AddRange(COMMON.GetBytes_Big_endian((ushort)datas.Count()));

            // The byte count of packed data is rounded up, so 10 coils need 2 bytes and an empty
            // array gives 0 with no data bytes following.
            buf.Add((byte)Math.Ceiling(datas.Count() / 8.0));

            // Each value is passed to SIGNBIT with its position 0 to 7 inside the current byte.
            // Every eight values the byte is appended and reset, and a partial last byte is
            // appended after the loop. This gives exactly as many data bytes as the count byte
            // states.
            byte bitbuf = 0;
            int bitcnt = 0;
            for (int i = 0; i < datas.Count(); i++)
            {
                if (datas[i]) Misc.MyBase.SIGNBIT(ref bitbuf, bitcnt);
                
                bitcnt++;

                if (bitcnt == 8)
                {
                    buf.Add(bitbuf);
                    bitbuf = 0;
                    bitcnt = 0;
                }
            }
            if (bitcnt != 0) buf.Add(bitbuf);        //最后一个

            Transaction t;
            t = new Transaction();
            t.tranid = GetFreeTranID();
            t.AsyncDelegate = null;
            t.AsyncState = null;
            t.ParsePacket = (Pack_Proto p) =>
            {
                if (p.func != 0x0F) return;
                Transactions.Remove(t);
            };
            Transactions.Add(t);                  //保存本次事务

            Pack_Proto pp = new Pack_Proto();
            pp.tranid = t.tranid;
            pp.unitid = UnitID;
            pp.func = 0x0F;
            pp.buf = buf.ToArray();

            mTCPCConn.SendPacket(pp.ToBytes());

            return ModbusClient_Errno.OK;
            #endregion
        }

        public ModbusClient_Errno Do_0F(ushort addr, bool[] datas, Action<UInt16[], object> AsyncDelegate, object AsyncState)    //写多个线圈状态。0FHex
        {
            #region BODY
            if (Transactions.Count() >= MaxConCurrTrans) return ModbusClient_Errno.TOO_MUCH_TRANS;

            List<byte> buf = new List<byte>();
            buf.AddRange(COMMON.GetBytes_Big_endian(addr));                  // 自动 转 网络端字节顺序        大端类型
            buf.AddRange(COMMON.GetBytes_Big_endian((ushort)datas.Count()));

            buf.Add((byte)Math.Ceiling(datas.Count() / 8.0));

            byte bitbuf = 0;
            int bitcnt = 0;
            for (int i = 0; i < datas.Count(); i++)
            {
                if (datas[i]) Misc.MyBase.SIGNBIT(ref bitbuf, bitcnt);

                bitcnt++;

                if (bitcnt == 8)
                {
                    buf.Add(bitbuf);
                    bitbuf = 0;
                    bitcnt = 0;
                }
            }
            if (bitcnt != 0) buf.Add(bitbuf);        //最后一个

            Transaction t;
            t = new Transaction();
            t.tranid = GetFreeTranID();
            t.AsyncDelegate = AsyncDelegate;
            t.AsyncState = AsyncState;
            t.ParsePacket = (Pack_Proto p) =>
            {
                if (p.func != 0x0F) return;
                Transactions.Remove(t);
                // The UInt16[] argument is always null here; the callback only signals that the
                // write was acknowledged.
                AsyncDelegate(null, AsyncState);

            };
            Transactions.Add(t);

            Pack_Proto pp = new Pack_Proto();
            pp.tranid = t.tranid;
            pp.unitid = UnitID;
            pp.func = 0x0F;
            pp.buf = buf.ToArray();

            mTCPCConn.SendPacket(pp.ToBytes());
            
            return ModbusClient_Errno.OK;
            #endregion
        }

        public ModbusClient_Errno Do_10(ushort addr, ushort[] datas) //写多个寄存器。10Hex
        {
            if (Transactions.Count() >= MaxConCurrTrans) return ModbusClient_Errno.TOO_MUCH_TRANS;

            List<byte> buf = new List<byte>();

            buf.AddRange(COMMON.GetBytes_Big_endian(addr));                  // 自动 转 网络端字节顺序        大端类型
            buf.AddRange(COMMON.GetBytes_Big_endian((ushort)datas.Count()));

            // The byte count is two per register, and each value follows high byte first. Example:
            // addr 0x0010 and datas {0x1234, 5} give the body 00 10 00 02 04 12 34 00 05.
            buf.Add((byte)(datas.Count() * 2));
            for (int i = 0; i < datas.Count(); i++)
            {
                buf.AddRange(COMMON.GetBytes_Big_endian(datas[i]));
            }

            Transaction t;
            t = new Transaction();
            t.tranid = GetFreeTranID();
            t.AsyncDelegate = null;
            t.AsyncState = null;
            t.ParsePacket = (Pack_Proto p) =>
            {
                if (p.func != 0x10) return;
                Transactions.Remove(t);
            };
            Transactions.Add(t);                  //保存本次事务

            Pack_Proto pp = new Pack_Proto();
            pp.tranid = t.tranid;
            pp.unitid = UnitID;
            pp.func = 0x10;
            pp.buf = buf.ToArray();

            mTCPCConn.SendPacket(pp.ToBytes());

            return ModbusClient_Errno.OK;
        }

        public ModbusClient_Errno Do_10(ushort addr, ushort[] datas, Action<UInt16[], object> AsyncDelegate, object AsyncState) //写多个寄存器。10Hex
        {
            #region BODY
            if (Transactions.Count() >= MaxConCurrTrans) return ModbusClient_Errno.TOO_MUCH_TRANS;

            List<byte> buf = new List<byte>();

            buf.AddRange(COMMON.GetBytes_Big_endian(addr));                  // 自动 转 网络端字节顺序        大端类型
            buf.AddRange(COMMON.GetBytes_Big_endian((ushort)datas.Count()));

            buf.Add((byte)(datas.Count() * 2));
            for (int i = 0; i < datas.Count(); i++)
            {
                buf.AddRange(COMMON.GetBytes_Big_endian(datas[i]));
            }

            Transaction t;
            t = new Transaction();
            t.tranid = GetFreeTranID();
            t.AsyncDelegate = AsyncDelegate;
            t.AsyncState = AsyncState;
            t.ParsePacket = (Pack_Proto p) =>
            {
                if (p.func != 0x10) return;
                Transactions.Remove(t);
                // As in the coil write with a callback, only completion is reported, and the array
                // argument is null.
                AsyncDelegate(null, AsyncState);
            };
            Transactions.Add(t);                  //保存本次事务

            Pack_Proto pp = new Pack_Proto();
            pp.tranid = t.tranid;
            pp.unitid = UnitID;
            pp.func = 0x10;
            pp.buf = buf.ToArray();

            mTCPCConn.SendPacket(pp.ToBytes());

            


            return ModbusClient_Errno.OK;
            #endregion
        }
        #endregion

        #region INotifyPropertyChanged 成员
        /// <summary>
        /// Raised for IsConnected by the connect handler, which is how the mapper learns of
        /// reconnects.
        /// </summary>
        protected void NotifyPropertyChanged(String propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
