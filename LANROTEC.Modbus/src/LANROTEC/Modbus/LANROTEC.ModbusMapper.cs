/*
 * Implements a Modbus TCP client and a mapper that keeps a local image of a device's coils and
 * registers up to date. ClientTCP builds request frames for function codes 1, 3, 5, 15 and 16 and
 * tags each with a transaction id. It stores each request as a pending entry and matches incoming
 * replies to that entry by id, then decodes the reply and calls back. ModbusMapper_Client runs
 * from a poll tick and keeps at most one exchange in flight: queued writes go first, then on each
 * update interval it walks the read plans of every area. Each reply callback stores the data and
 * starts the next step, and a disconnect resets that cycle. Two event-args classes carry change
 * notifications for named data and for address ranges.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Sockets;
using System.Timers;

using Misc;

using TCPManager;
using TCPCConn = TCPManager.TCPCConn;

using FObjBase;

namespace LANROTEC.Modbus
{
    #region ClientTCP
    /// <summary>
    /// Client side of one Modbus TCP connection; requests are asynchronous, and results arrive
    /// through the delegate given to each Do_ method.
    /// </summary>
    public class ClientTCP : IModbusClient, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised with the reply packet when its function code has the high bit set, which Modbus
        /// uses to mark an exception response; that transaction is then dropped without its
        /// completion callback.
        /// </summary>
        public event Action<Pack_Proto> ErrorEvent;

        private TCPCConn mTCPCConn;
        /// <summary>
        /// Read straight from the underlying connection; a change is announced as "IsConnected"
        /// from the connect event handler.
        /// </summary>
        public bool IsConnected
        {
            get { return mTCPCConn.IsConnected; }
        }

        private int maxConCurrTrans = 1;
        /// <summary>
        /// Upper bound on pending transactions; every Do_ method refuses with TOO_MUCH_TRANS,
        /// without sending anything, once Transactions holds this many.
        /// </summary>
        public int MaxConCurrTrans
        {
            get { return maxConCurrTrans; }
            set
            {
                if (maxConCurrTrans == value) return;
                maxConCurrTrans = value;
                NotifyPropertyChanged("MaxConCurrTrans");
            }
        }
        public int ConCurrTrans { get { return Transactions.Count(); } }
        /// <summary>
        /// Unit identifier copied into the header of every request; the constructors default it to
        /// 1.
        /// </summary>
        public byte UnitID = 1;

        /// <summary>
        /// Port 502 is the standard Modbus TCP port.
        /// </summary>
        public ClientTCP(IPAddress ip)
            : this(new IPEndPoint(ip, 502)) { }
        public ClientTCP(IPEndPoint ep)
            : this(ep, 0x01) { }
        public ClientTCP(IPEndPoint ep, byte unitid)
        {
            // ParsePacketInClient is handed to the connection as its receive callback, so all
            // reply handling starts there.
            mTCPCConn = new TCPCConn(ep, ParsePacketInClient);
            mTCPCConn.Enable = true;
            mTCPCConn.ConnectEvent += new Action<TCPConn>(mTCPCConn_ConnectEvent);
            // With the limit at 1, only one request can be outstanding at a time unless a caller
            // raises it.
            MaxConCurrTrans = 1;
            UnitID = unitid;
        }
        /// <summary>
        /// Runs on connection changes; clearing Transactions means requests pending at that moment
        /// never get their callbacks, and listeners such as ModbusMapper_Client learn of the change
        /// through "IsConnected".
        /// </summary>
        void mTCPCConn_ConnectEvent(TCPConn obj)
        {
            Transactions.Clear();
            NotifyPropertyChanged("IsConnected");
        }
        public override string ToString()
        {
            return mTCPCConn.RemoteEP.ToString();
        }
        /// <summary>
        /// Consumes as many whole frames as TryParse accepts from the start of inBuf and returns
        /// the number of bytes used; parsing stops at the first frame that fails to parse, so a
        /// partial frame at the end is not counted.
        /// </summary>
        private int ParsePacketInClient(TCPConn conn, byte[] inBuf)
        {
            int usedLen = 0;
            do
            {
                Pack_Proto p = new Pack_Proto();
                int packLen;
                if (p.TryParse(inBuf, usedLen, out packLen))
                {
                    ParsePacket(conn, p);
                    usedLen += packLen;
                }
                else
                    break;
            } while (usedLen < inBuf.Length);
            return usedLen;
        }
        /// <summary>
        /// Routes one reply by transaction id. An exception reply raises ErrorEvent and removes the
        /// entry first, so the lookup below finds nothing and no completion callback runs.
        /// </summary>
        private void ParsePacket(TCPConn conn, Pack_Proto p)
        {
            if (MyBase.CHECKBIT(p.func, 7))
            {
                if (ErrorEvent != null) ErrorEvent(p);
                Transactions.RemoveAll(_t => _t.tranid == p.tranid);
            }
            // Only the first pending entry with this id gets the packet; removing every match
            // afterwards also clears the entry when its own handler returned early because the
            // function code did not match.
            var lst = Transactions.Where(_t => _t.tranid == p.tranid);
            if (lst.Count() > 0)
            {
                var t = lst.First();
                t.ParsePacket(p);
                Transactions.RemoveAll(_t => _t.tranid == p.tranid);
            }

        }

        /// <summary>
        /// Pending requests, each keyed by the transaction id it was sent with; its count is what
        /// MaxConCurrTrans limits.
        /// </summary>
        List<Transaction> Transactions = new List<Transaction>();
        /// <summary>
        /// Ties a sent request to the code that decodes its reply: ParsePacket is a closure built
        /// by the Do_ method, and AsyncDelegate and AsyncState are handed back to the caller when
        /// it finishes.
        /// </summary>
        class Transaction
        {
            public ushort tranid;
            public object AsyncDelegate;
            public object AsyncState;
            public Action<Pack_Proto> ParsePacket;
        }
        /// <summary>
        /// Starts at 12, so the first request carries id 13; in the default unchecked context the
        /// ushort wraps from 65535 to 0.
        /// </summary>
        ushort tranid = 12;
        private ushort GetFreeTranID()
        {
            tranid++;
            return tranid;
        }
        #region to actions

        #region 01
        /// <summary>
        /// Read coils (function 1): the request body is the start address followed by the coil
        /// count, both as two big-endian bytes, and AsyncDelegate receives the decoded bits
        /// together with AsyncState.
        /// </summary>
        public ModbusClient_Errno Do_01(ushort addr, ushort cnt, Action<bool[], object> AsyncDelegate, object AsyncState)
        {
            if (Transactions.Count() >= MaxConCurrTrans)
                return ModbusClient_Errno.TOO_MUCH_TRANS;
            var buf = new List<byte>();
            buf.AddRange(COMMON.GetBytes_Big_endian(addr));
            buf.AddRange(COMMON.GetBytes_Big_endian(cnt));

            // Declared before assignment so the ParsePacket closure can refer to its own
            // transaction when it removes itself.
            Transaction trans = null;
            trans = new Transaction()
            {
                tranid = GetFreeTranID(),
                AsyncDelegate = AsyncDelegate,
                AsyncState = AsyncState,
                ParsePacket = p =>
                {
                    if (p.func != 1)
                        return;
                    var bs = new List<bool>();
                    // The first reply byte is the byte count; clamping it to the bytes actually
                    // present keeps a short reply from indexing past the buffer, and an empty
                    // buffer yields no data.
                    int dat_num = (p.buf.Count() > 0) ? Math.Min((int)p.buf[0], p.buf.Count() - 1) : 0;
                    int dat_idx = 1;
                    for (int i = 0; i < dat_num; i++)
                    {
                        // Bits of each data byte are taken in index order 0 to 7, and the loop
                        // stops as soon as cnt values are collected; e.g. cnt 10 with two data
                        // bytes gives all 8 bits of the first byte and bits 0 and 1 of the second.
                        for (int j = 0; j < 8; j++)
                        {
                            if (MyBase.CHECKBIT(p.buf[dat_idx], j)) bs.Add(true);
                            else bs.Add(false);
                            if (bs.Count() >= cnt)
                            {
                                i = dat_num;
                                break;
                            }
                        }
                        dat_idx++;
                    }
                    // The entry is removed before the callback runs, so a callback that sends the
                    // next request already finds a free slot under MaxConCurrTrans.
                    Transactions.Remove(trans);
                    ((Action<bool[], object>)trans.AsyncDelegate).Invoke(bs.ToArray(), trans.AsyncState);
                }
            };
            Transactions.Add(trans);
            Pack_Proto pack = new Pack_Proto()
            {
                tranid = trans.tranid,
                unitid = UnitID,
                func = (byte)1,
                buf = buf.ToArray()
            };
            mTCPCConn.SendPacket(pack.ToBytes());
            return ModbusClient_Errno.OK;
        }

        #endregion
        #region 03
        /// <summary>
        /// Read holding registers (function 3): same request layout as Do_01, and the reply is
        /// decoded into 16-bit values.
        /// </summary>
        public ModbusClient_Errno Do_03(ushort addr, ushort cnt, Action<ushort[], object> AsyncDelegate, object AsyncState)
        {
            if (Transactions.Count() >= MaxConCurrTrans)
                return ModbusClient_Errno.TOO_MUCH_TRANS;
            var buf = new List<byte>();
            buf.AddRange(COMMON.GetBytes_Big_endian(addr));
            buf.AddRange(COMMON.GetBytes_Big_endian(cnt));

            Transaction trans = null;
            trans = new Transaction()
            {
                tranid = GetFreeTranID(),
                AsyncDelegate = AsyncDelegate,
                AsyncState = AsyncState,
                ParsePacket = p =>
                {
                    if (p.func != 3)
                        return;
                    var bs = new List<UInt16>();

                    int dat_idx = 1;

                    // Starts after the byte-count byte and reads one big-endian value per whole
                    // pair that remains; e.g. buf [4, 0x00, 0x0A, 0x01, 0x00] gives 10 and 256,
                    // and a lone trailing byte is ignored.
                    while (dat_idx + 1 < p.buf.Count())
                    {
                        bs.Add(COMMON.ToUInt16_Big_endian(p.buf, dat_idx));
                        dat_idx += 2;
                    }

                    Transactions.Remove(trans);
                    ((Action<ushort[], object>)trans.AsyncDelegate).Invoke(bs.ToArray(), trans.AsyncState);
                }
            };
            Transactions.Add(trans);
            Pack_Proto pack = new Pack_Proto()
            {
                tranid = trans.tranid,
                unitid = UnitID,
                func = (byte)3,
                buf = buf.ToArray()
            };
            mTCPCConn.SendPacket(pack.ToBytes());
            return ModbusClient_Errno.OK;
        }
        #endregion
        #region 05
        /// <summary>
        /// Write single coil (function 5) with no completion callback; the reply only clears the
        /// pending entry.
        /// </summary>
        public ModbusClient_Errno Do_05(ushort addr, bool dat)
        {
            if (Transactions.Count() >= MaxConCurrTrans)
                return ModbusClient_Errno.TOO_MUCH_TRANS;
            var buf = new List<byte>();
            buf.AddRange(COMMON.GetBytes_Big_endian(addr));
            // Modbus encodes ON as 0xFF 0x00 and OFF as 0x00 0x00 in the value field.
            if (dat) buf.Add(0xFF); else buf.Add(0x00);
            buf.Add(0x00);
            Transaction trans = null;
            trans = new Transaction()
            {
                tranid = GetFreeTranID(),
                AsyncDelegate = null,
                AsyncState = null,
                ParsePacket = p =>
                {
                    if (p.func != 5)
                        return;
                    Transactions.Remove(trans);
                }
            };
            Transactions.Add(trans);
            Pack_Proto pack = new Pack_Proto()
            {
                tranid = trans.tranid,
                unitid = UnitID,
                func = (byte)5,
                buf = buf.ToArray()
            };
            mTCPCConn.SendPacket(pack.ToBytes());
            return ModbusClient_Errno.OK;
        }
        /// <summary>
        /// Same request as the overload above, but AsyncDelegate is called with AsyncState once the
        /// echo reply arrives.
        /// </summary>
        public ModbusClient_Errno Do_05(ushort addr, bool dat, Action<object> AsyncDelegate, object AsyncState)
        {
            if (Transactions.Count() >= MaxConCurrTrans)
                return ModbusClient_Errno.TOO_MUCH_TRANS;
            var buf = new List<byte>();
            buf.AddRange(COMMON.GetBytes_Big_endian(addr));
            if (dat) buf.Add(0xFF); else buf.Add(0x00);
            buf.Add(0x00);
            Transaction trans = null;
            trans = new Transaction()
            {
                tranid = GetFreeTranID(),
                AsyncDelegate = AsyncDelegate,
                AsyncState = AsyncState,
                ParsePacket = p =>
                {
                    if (p.func != 5)
                        return;
                    Transactions.Remove(trans);
                    ((Action<object>)trans.AsyncDelegate).Invoke(trans.AsyncState);
                }
            };
            Transactions.Add(trans);
            Pack_Proto pack = new Pack_Proto()
            {
                tranid = trans.tranid,
                unitid = UnitID,
                func = (byte)5,
                buf = buf.ToArray()
            };
            mTCPCConn.SendPacket(pack.ToBytes());
            return ModbusClient_Errno.OK;
        }

        #endregion
        #region 0F
        /// <summary>
        /// Write multiple coils (function 15) without a completion callback.
        /// </summary>
        public ModbusClient_Errno Do_0F(ushort addr, bool[] datas)
        {
            if (Transactions.Count() >= MaxConCurrTrans)
                return ModbusClient_Errno.TOO_MUCH_TRANS;
            var buf = new List<byte>();
            buf.AddRange(COMMON.GetBytes_Big_endian(addr));
            buf.AddRange(COMMON.GetBytes_Big_endian((ushort)datas.Count()));
            // The byte count is the number of coils rounded up to whole bytes; e.g. 10 coils need
            // 2 bytes, and an empty array gives a count of 0 and no data bytes.
            buf.Add((byte)Math.Ceiling((double)datas.Count() / 8));

            // Packs coils eight per byte, coil idx going to bit step; a partly filled last byte is
            // sent after the loop, so for 10 coils the second byte holds bits 0 and 1.
            byte n_8dat = 0x00;
            int step = 0;
            for (int idx = 0; idx < datas.Count(); idx++)
            {
                if (datas[idx]) MyBase.SIGNBIT(ref n_8dat, step);
                step++;
                if (step == 8)
                {
                    buf.Add(n_8dat);
                    n_8dat = 0x00;
                    step = 0;
                }
            }
            if (step != 0) buf.Add(n_8dat);
            Transaction trans = null;
            trans = new Transaction()
            {
                tranid = GetFreeTranID(),
                AsyncDelegate = null,
                AsyncState = null,
                ParsePacket = p =>
                {
                    if (p.func != 16)
                        return;
                    Transactions.Remove(trans);

                }
            };
            Transactions.Add(trans);
            Pack_Proto pack = new Pack_Proto()
            {
                tranid = trans.tranid,
                unitid = UnitID,
                func = (byte)15,
                buf = buf.ToArray()
            };
            mTCPCConn.SendPacket(pack.ToBytes());
            return ModbusClient_Errno.OK;
        }
        /// <summary>
        /// Same frame as the overload above; AsyncDelegate is called with AsyncState when a
        /// function-15 reply arrives.
        /// </summary>
        public ModbusClient_Errno Do_0F(ushort addr, bool[] datas, Action<object> AsyncDelegate, object AsyncState)
        {
            if (Transactions.Count() >= MaxConCurrTrans)
                return ModbusClient_Errno.TOO_MUCH_TRANS;
            var buf = new List<byte>();
            buf.AddRange(COMMON.GetBytes_Big_endian(addr));
            buf.AddRange(COMMON.GetBytes_Big_endian((ushort)datas.Count()));
            buf.Add((byte)Math.Ceiling((double)datas.Count() / 8));

            byte n_8dat = 0x00;
            int step = 0;
            for (int idx = 0; idx < datas.Count(); idx++)
            {
                if (datas[idx]) MyBase.SIGNBIT(ref n_8dat, step);
                step++;
                if (step == 8)
                {
                    buf.Add(n_8dat);
                    n_8dat = 0x00;
                    step = 0;
                }
            }
            if (step != 0) buf.Add(n_8dat);
            Transaction trans = null;
            trans = new Transaction()
            {
                tranid = GetFreeTranID(),
                AsyncDelegate = AsyncDelegate,
                AsyncState = AsyncState,
                ParsePacket = p =>
                {
                    if (p.func != 15)
                        return;
                    Transactions.Remove(trans);
                    ((Action<object>)trans.AsyncDelegate).Invoke(trans.AsyncState);

                }
            };
            Transactions.Add(trans);
            Pack_Proto pack = new Pack_Proto()
            {
                tranid = trans.tranid,
                unitid = UnitID,
                func = (byte)15,
                buf = buf.ToArray()
            };
            mTCPCConn.SendPacket(pack.ToBytes());
            return ModbusClient_Errno.OK;
        }

        #endregion
        #region 10
        /// <summary>
        /// Write multiple registers (function 16) without a completion callback; the body is start
        /// address, register count, byte count (two per register) and then each value in big-endian
        /// order.
        /// </summary>
        public ModbusClient_Errno Do_10(ushort addr, ushort[] datas)
        {
            if (Transactions.Count() >= MaxConCurrTrans)
                return ModbusClient_Errno.TOO_MUCH_TRANS;
            var buf = new List<byte>();
            buf.AddRange(COMMON.GetBytes_Big_endian(addr));
            buf.AddRange(COMMON.GetBytes_Big_endian((ushort)datas.Count()));
            buf.Add((byte)(datas.Count() * 2));
            for (int i = 0; i < datas.Count(); i++)
            {
                buf.AddRange(COMMON.GetBytes_Big_endian(datas[i]));
            }
            Transaction trans = null;
            trans = new Transaction()
            {
                tranid = GetFreeTranID(),
                AsyncDelegate = null,
                AsyncState = null,
                ParsePacket = p =>
                {
                    if (p.func != 16)
                        return;
                    Transactions.Remove(trans);
                }
            };
            Transactions.Add(trans);
            Pack_Proto pack = new Pack_Proto()
            {
                tranid = trans.tranid,
                unitid = UnitID,
                func = (byte)16,
                buf = buf.ToArray()
            };
            mTCPCConn.SendPacket(pack.ToBytes());
            return ModbusClient_Errno.OK;
        }
        /// <summary>
        /// Same frame as the overload above, with AsyncDelegate called when the function-16 reply
        /// arrives.
        /// </summary>
        public ModbusClient_Errno Do_10(ushort addr, ushort[] datas, Action<object> AsyncDelegate, object AsyncState)
        {
            if (Transactions.Count() >= MaxConCurrTrans)
                return ModbusClient_Errno.TOO_MUCH_TRANS;
            var buf = new List<byte>();
            buf.AddRange(COMMON.GetBytes_Big_endian(addr));
            buf.AddRange(COMMON.GetBytes_Big_endian((ushort)datas.Count()));
            buf.Add((byte)(datas.Count() * 2));
            for (int i = 0; i < datas.Count(); i++)
            {
                buf.AddRange(COMMON.GetBytes_Big_endian(datas[i]));
            }
            Transaction trans = null;
            trans = new Transaction()
            {
                tranid = GetFreeTranID(),
                AsyncDelegate = AsyncDelegate,
                AsyncState = AsyncState,
                ParsePacket = p =>
                {
                    if (p.func != 16)
                        return;
                    Transactions.Remove(trans);
                    ((Action<object>)trans.AsyncDelegate).Invoke(trans.AsyncState);
                }
            };
            Transactions.Add(trans);
            Pack_Proto pack = new Pack_Proto()
            {
                tranid = trans.tranid,
                unitid = UnitID,
                func = (byte)16,
                buf = buf.ToArray()
            };
            mTCPCConn.SendPacket(pack.ToBytes());
            return ModbusClient_Errno.OK;
        }

        #endregion

        #endregion


        #region INotifyPropertyChanged 成员
        /// <summary>
        /// Raises PropertyChanged on the thread that makes the call; here that is the connection's
        /// thread for "IsConnected".
        /// </summary>
        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

    }
    #endregion
    #region ModbusMapper_Client
    /// <summary>
    /// Keeps the base mapper's coil and register image in sync with a device through a ClientTCP,
    /// running everything from poll ticks and reply callbacks.
    /// </summary>
    public class ModbusMapper_Client : ModbusMapper
    {
        /// <summary>
        /// Time actually measured between the starts of two read cycles; it can exceed
        /// UpdateInterval, since a new cycle starts only on a tick after the previous cycle has
        /// finished.
        /// </summary>
        TimeSpan actUpdateInterval;
        public TimeSpan ActUpdateInterval
        {
            get { return actUpdateInterval; }
            protected set
            {
                if (actUpdateInterval == value) return;
                actUpdateInterval = value;
                FirePropertyChanged(PropertyChangedEventArgsCache.ActUpdateInterval);
            }
        }
        /// <summary>
        /// Minimum time between read cycles, in milliseconds.
        /// </summary>
        public int UpdateInterval = 200;
        public ClientTCP mclient;
        Stopwatch mStopwatch = new Stopwatch();

        /// <summary>
        /// Writes waiting to be sent, oldest first, with at most one entry per area and address.
        /// </summary>
        List<RegWrite> rws = new List<RegWrite>();
        class RegWrite
        {
            public PLCAddressArea dataArea;
            public int addr;
            public object val;

            public RegWrite(PLCAddressArea dataArea
                , int addr
                , object val)
            {
                this.dataArea = dataArea;
                this.addr = addr;
                this.val = val;
            }
        }

        /// <summary>
        /// Registers OnPoll_update with the poll module and subscribes to the client's connection
        /// and error notifications; no request is sent until a tick finds the client connected.
        /// </summary>
        public ModbusMapper_Client(ClientTCP clienttcp)
        {

            mclient = clienttcp;
            PollModule.Current.Poll_Config(new PollModule.PollHandler(OnPoll_update));
            mclient.PropertyChanged += new PropertyChangedEventHandler(Mclient_PropertyChanged);
            mclient.ErrorEvent += new Action<Pack_Proto>(Mclient_ErrorEvent);

        }

        /// <summary>
        /// On disconnect, all cycle state is reset so the next connection starts a fresh read cycle
        /// from the first area. Writes still queued are applied only to the local image before the
        /// queue is dropped, and stopping the stopwatch makes the next connected tick restart
        /// timing.
        /// </summary>
        void Mclient_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsConnected")
            {
                if (!mclient.IsConnected)
                {
                    coils.ClearPlanState();
                    registers.ClearPlanState();
                    isInCommunication = false;
                    p_doing = null;
                    isUpdating = false;
                    curr_area_idx = 0;

                    foreach (var rw in rws)
                    {
                        SetModbusData(rw.dataArea, rw.addr, rw.val);
                    }
                    rws.Clear();
                    mStopwatch.Stop();
                }
            }
        }

        /// <summary>
        /// An exception reply drops the transaction without its callback, so the exchange is ended
        /// here and the next poll tick continues the cycle.
        /// </summary>
        void Mclient_ErrorEvent(Pack_Proto p)
        {
            if (p_doing != null) p_doing.isDoing = false;
            isInCommunication = false;
        }

        /// <summary>
        /// curr_area_idx indexes mAreaManager during a read cycle; isInCommunication is true while
        /// one request awaits its reply; isUpdating is true from the start of a read cycle until
        /// every area has run out of plans.
        /// </summary>
        int curr_area_idx = 0;
        bool isInCommunication = false;
        bool isUpdating = false;

        override public string ToString()
        {
            return mclient.ToString();
        }

        /// <summary>
        /// The read plan currently on the wire; it is passed as AsyncState so the read callbacks
        /// know which address the data belongs to.
        /// </summary>
        Plan p_doing = null;
        /// <summary>
        /// A read cycle begins only when the interval has elapsed and no cycle is running; the
        /// stopwatch is restarted at that point, so the interval counts from cycle start. NextPlan
        /// runs on every tick, so queued writes go out even between cycles.
        /// </summary>
        private void OnPoll_update()
        {
            if (!mclient.IsConnected) return;
            if (!mStopwatch.IsRunning) mStopwatch.Restart();
            if (mStopwatch.ElapsedMilliseconds >= UpdateInterval)
            {
                if (!isUpdating)
                {
                    isUpdating = true;
                    ActUpdateInterval = mStopwatch.Elapsed;
                    mStopwatch.Restart();
                }
            }
            NextPlan();
        }

        /// <summary>
        /// Starts at most one request per call. Pending writes go first; the second
        /// isInCommunication check stops a read from following a write that was just sent. With no
        /// write in flight, the next read plan of the current area is sent. When an area has no
        /// more plans, the index moves on and the call recurses until a plan is found or every area
        /// has been visited, which ends the cycle.
        /// </summary>
        void NextPlan()
        {
            if (isInCommunication) return;
            if (rws.Count() > 0) UpdateWriteData();
            if (isInCommunication) return;
            if (isUpdating)
            {
                p_doing = mAreaManager[curr_area_idx].GetNextPlan();
                if (p_doing != null)
                {
                    p_doing.isDoing = false;
                    UpdateReadData();
                }
                else
                {
                    curr_area_idx++;
                    if (curr_area_idx >= mAreaManager.Count())
                    {
                        isUpdating = false;
                        curr_area_idx = 0;
                    }
                    else
                    {
                        NextPlan();
                    }
                }
            }
        }

        /// <summary>
        /// Called by ClientTCP after a coil read; stores the bits at the plan's start address,
        /// frees the channel and chains straight into the next step, so a cycle runs from reply to
        /// reply rather than from tick to tick.
        /// </summary>
        void Do_01_callback(bool[] val, object obj)
        {
            var p = obj as Plan;
            p.isDoing = false;
            SetModbusData(PLCAddressArea.Coil, p.addr, val);
            isInCommunication = false;
            NextPlan();
        }
        /// <summary>
        /// Same flow as Do_01_callback for a register read, with values stored in the register
        /// area.
        /// </summary>
        void Do_03_callback(ushort[] val, object obj)
        {
            var p = obj as Plan;
            p.isDoing = false;
            SetModbusData(PLCAddressArea.Register, p.addr, val);
            isInCommunication = false;
            NextPlan();
        }
        /// <summary>
        /// Write completions carry no state; they only free the channel and continue.
        /// </summary>
        void Do_0F_callback(object obj)
        {
            isInCommunication = false;
            NextPlan();
        }
        void Do_10_callback(object obj)
        {
            isInCommunication = false;
            NextPlan();
        }
        /// <summary>
        /// Queues a write instead of sending it: an older pending write for the same area and
        /// address is replaced, and the new value goes to the end of the queue. The value is
        /// converted to bools or registers now, and only coil and register areas are accepted; any
        /// other area returns false.
        /// </summary>
        public override bool SetNameData(DataToRegs dr, object val)
        {
            RegWrite rw;
            switch (dr.dataArea)
            {
                case PLCAddressArea.Coil:
                    rw = rws.Find(c => c.addr == dr.addr && c.dataArea == PLCAddressArea.Coil);
                    if (rw != null) rws.Remove(rw);
                    rws.Add(new RegWrite(dr.dataArea, dr.addr, dr.ToBools(val)));
                    return true;
                case PLCAddressArea.Register:
                    rw = rws.Find(c => c.addr == dr.addr && c.dataArea == PLCAddressArea.Register);
                    if (rw != null) rws.Remove(rw);
                    rws.Add(new RegWrite(dr.dataArea, dr.addr, dr.ToRegs(val)));
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Sends the oldest queued write. If the client refuses, for example with TOO_MUCH_TRANS,
        /// the entry stays queued and the flags are unchanged, so a later call retries it. Once the
        /// request is sent, the local image takes the written values right away, without waiting
        /// for the reply.
        /// </summary>
        private void UpdateWriteData()
        {
            var rw = rws.First();
            switch (rw.dataArea)
            {
                case PLCAddressArea.Coil:
                    if (mclient.Do_0F((ushort)rw.addr, (bool[])rw.val, Do_0F_callback, null) != ModbusClient_Errno.OK) return;
                    SetModbusData(rw.dataArea, rw.addr, rw.val);
                    break;
                case PLCAddressArea.Register:
                    if (mclient.Do_10((ushort)rw.addr, (ushort[])rw.val, Do_10_callback, null) != ModbusClient_Errno.OK) return;
                    SetModbusData(rw.dataArea, rw.addr, rw.val);
                    break;
            }
            SetModbusData(rw.dataArea, rw.addr, rw.val);
            rws.Remove(rw);
            isInCommunication = true;
        }
        /// <summary>
        /// Sends the read for p_doing and marks both the plan and the mapper as busy until the
        /// reply callback clears them.
        /// </summary>
        private void UpdateReadData()
        {
            switch (p_doing.area)
            {
                case PLCAddressArea.Coil:
                    mclient.Do_01((ushort)p_doing.addr, (ushort)p_doing.num, Do_01_callback, p_doing); break;
                case PLCAddressArea.Register:
                    mclient.Do_03((ushort)p_doing.addr, (ushort)p_doing.num, Do_03_callback, p_doing); break;
            }
            p_doing.isDoing = true;
            isInCommunication = true;

        }

    }
    #endregion




    #region NameDataChangedEventArgs
    /// <summary>
    /// Event data naming the object and property of a named data value that changed.
    /// </summary>
    public class NameDataChangedEventArgs : EventArgs
    {
        object owner;
        string propertyName;
        public NameDataChangedEventArgs(
            object owner,
            string propertyName
            )
        {
            this.owner = owner;
            this.propertyName = propertyName;
        }
        public object Owener { get { return owner; } }
        public string PropertyName { get { return propertyName; } }
    }
    #endregion
    #region ModbusDataChangedEventArgs
    /// <summary>
    /// Event data describing a changed block of Modbus data: its area, its first address and the
    /// number of items; the properties are virtual so subclasses can supply their own values.
    /// </summary>
    public class ModbusDataChangedEventArgs : EventArgs
    {
        PLCAddressArea dataarea;
        int addr;
        int num;
        public ModbusDataChangedEventArgs(
            PLCAddressArea dataarea,
            int addr,
            int num
            )
        {
            this.dataarea = dataarea;
            this.addr = addr;
            this.num = num;
        }
        public virtual PLCAddressArea DataArea { get { return dataarea; } }
        public virtual int Addr { get { return addr; } }
        public virtual int Num { get { return num; } }
    }
    #endregion
}
