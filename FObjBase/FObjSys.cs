/*
 * Routes calls between objects of this program and objects of other programs over TCP, one frame
 * per call. Client links are shared per endpoint by the objects listed on them, and each accepted
 * server connection is wrapped in an SConn. Outgoing calls go through Send, which builds the frame
 * and adds a CRC16 when the link asks for one. Incoming bytes go through ParsePacket, which cuts
 * them into frames and hands each to Dispatch; Dispatch finds the destination object by id and
 * calls its virtual. Subscriptions (senses), pending replies keyed by magic (asyncs) and link
 * membership persist across calls, and they are trimmed when a link drops or an object is removed.
 */
namespace FObjBase
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Linq;

    /// <summary>
    /// The client end of a link to another object system; it connects by itself and again after
    /// a loss. With HasCRC the frames it sends carry a CRC16.
    /// </summary>
    public class TCPCConn : TCPManager.TCPCConn, IFConn
    {
        /// <summary>
        /// Send reads this for every frame on this link; a server end instead learns it from the
        /// first valid CRC frame it receives.
        /// </summary>
        public bool HasCRC { get; set; }

        public TCPCConn(IPEndPoint ep, TCPManager.ParsePacketHandler func) : base(ep, func)
        {
        }
    }

    /// <summary>
    /// The server end of a link, accepted by a listener.
    /// </summary>
    class SConn : IFConn
    {
        public TCPManager.TCPConn Tcp;
        /// <summary>
        /// Set by Dispatch once a frame with a valid CRC arrives from this client, so replies to it
        /// carry a CRC from then on; nothing clears it.
        /// </summary>
        public bool HasCRC;
        public bool IsConnected { get { return Tcp.IsConnected; } }
    }

    /// <summary>
    /// The object system of the program. Every call becomes one frame:
    /// len(int32, whole frame) | cmd(byte, 0x80 = CRC16 at the end) | dest(uint32) | src(uint32) |
    /// id(uint16) | magic(uint32; the mask of SENSE) | data (none = null) | [crc16].
    /// All of it runs on the thread of PollModule.
    /// </summary>
    public class FObjSys
    {
        /// <summary>
        /// Command codes, the byte after the length; 0x80 is taken by CRC_FLAG, so a code must stay
        /// below it.
        /// </summary>
        const byte GET = 1, GET_REPLY = 2, SET = 3, CALL = 4, CALL_REPLY = 5, SENSE = 6, PUSH = 7, OBJ_GONE = 8, HEARTBEAT = 9;
        const byte CRC_FLAG = 0x80;
        /// <summary>
        /// 4 (len) + 1 (cmd) + 4 (dest) + 4 (src) + 2 (id) + 4 (magic) = 19 bytes before the data.
        /// </summary>
        const int HEADER = 19;
        const int MAX_FRAME = 1024 * 300;

        class Link
        {
            public TCPCConn Conn;
            /// <summary>
            /// The objects told of this link's ups and downs; Connect_to_Another_OBJSys keeps
            /// duplicates out.
            /// </summary>
            public List<uint> IDs = new List<uint>();
        }

        /// <summary>
        /// One subscription: the remote object Subscriber on Conn wants pushes of local object
        /// ObjID for each infoid whose bit is set in Mask. It lives until the mask is empty, the
        /// link drops, or the object on either side goes.
        /// </summary>
        class Sense
        {
            public IFConn Conn;
            public uint Subscriber;
            public uint ObjID;
            public uint Mask;
        }

        /// <summary>
        /// A call awaiting its reply, stored under the magic it was sent with.
        /// </summary>
        class Async
        {
            public IFConn Conn;
            public object Delegate;
            public object State;
        }

        static FObjSys current;
        public static FObjSys Current
        {
            get
            {
                if (current == null)
                    current = new FObjSys();
                return current;
            }
        }

        List<FObj> objs = new List<FObj>();
        uint lastID = 0x80000000;
        List<Link> links = new List<Link>();
        List<uint> serverIDs = new List<uint>();
        Dictionary<TCPManager.TCPConn, SConn> sconns = new Dictionary<TCPManager.TCPConn, SConn>();
        List<Sense> senses = new List<Sense>();
        Dictionary<uint, Async> asyncs = new Dictionary<uint, Async>();
        /// <summary>
        /// Each call takes the next magic, so a reply can be matched to its call.
        /// </summary>
        uint lastMagic;

        /// <summary>
        /// Client objects count up from 0x80000000, above every fixed server id.
        /// </summary>
        internal uint NewID()
        {
            return ++lastID;
        }

        internal void ObjAdd(FObj obj)
        {
            objs.Add(obj);
        }

        FObj Find(uint id)
        {
            // Linear search; if two objects share an id, the one added first gets the frames.
            return objs.Find(o => o.ID == id);
        }

        void Notify(IEnumerable<uint> ids, IFConn conn)
        {
            // A copy, so a ConnectNotify that connects or disconnects objects, and with it changes
            // the list, does not break the loop.
            foreach (uint id in ids.ToArray())
            {
                FObj obj = Find(id);
                if (obj != null)
                    obj.ConnectNotify(conn);
            }
        }

        /// <summary>
        /// Listens at ep; the objects of ids hear of every client that connects or goes. Every
        /// object of this system answers requests, listed or not.
        /// </summary>
        public void Start_Conn_Server(IPEndPoint ep, params uint[] ids)
        {
            // Ids add up over calls, and every listener notifies the whole list.
            serverIDs.AddRange(ids);
            TCPManager.TCPListen listen = new TCPManager.TCPListen(ep, ParsePacket);
            listen.ConnectAction = ServerConnectEvent;
            // An idle output sends a HEARTBEAT frame, which Dispatch on the far end ignores, so
            // the link still shows traffic.
            listen.OutputIsEmptyWithLongTimeAction = Heartbeat;
            listen.Enable = true;
        }

        void ServerConnectEvent(TCPManager.TCPConn tcp)
        {
            SConn sconn;
            if (tcp.IsConnected)
            {
                sconn = new SConn() { Tcp = tcp };
                sconns[tcp] = sconn;
            }
            else
            {
                // A drop of a connection that was never recorded has nothing to clean up and
                // nobody to notify.
                if (!sconns.TryGetValue(tcp, out sconn))
                    return;
                sconns.Remove(tcp);
                // Subscriptions made over this link can no longer be served.
                senses.RemoveAll(s => s.Conn == sconn);
            }
            // The same SConn is passed on connect and on drop, so objects can match the two by
            // reference; on a drop its IsConnected is false.
            Notify(serverIDs, sconn);
        }

        /// <summary>
        /// One link per endpoint, shared by the objects of ids; an object added to a link that is
        /// up hears of it at once.
        /// </summary>
        public TCPCConn Connect_to_Another_OBJSys(IPEndPoint ep, params uint[] ids)
        {
            Link link = links.Find(l => l.Conn.RemoteEP.Equals(ep));
            if (link == null)
            {
                link = new Link() { Conn = new TCPCConn(ep, ParsePacket) };
                link.Conn.ConnectEvent += ClientConnectEvent;
                link.Conn.OutputIsEmptyWithLongTimeEvent += Heartbeat;
                links.Add(link);
                // The handlers are attached before Enable, so the first connect is not missed.
                link.Conn.Enable = true;
            }
            foreach (uint id in ids)
            {
                if (link.IDs.Contains(id))
                    continue;
                link.IDs.Add(id);
                // If the link is not up yet, the later ConnectEvent notifies every id on it.
                if (link.Conn.IsConnected)
                    Notify(new uint[] { id }, link.Conn);
            }
            return link.Conn;
        }

        /// <summary>
        /// Takes ids off the link to ep; the link closes when no object is left on it.
        /// </summary>
        public void Disconnect_to_Another_OBJSys(IPEndPoint ep, params uint[] ids)
        {
            Link link = links.Find(l => l.Conn.RemoteEP.Equals(ep));
            if (link == null)
                return;
            // All is true on an empty list, so a link emptied by ObjRemove closes on any later
            // call. Example: with IDs {5, 6}, removing 5 keeps the link with {6}; removing 6 then
            // closes it.
            if (link.IDs.All(id => ids.Contains(id)))
            {
                link.Conn.Enable = false;
                links.Remove(link);
            }
            // Ids that are not on the link are ignored.
            link.IDs.RemoveAll(id => ids.Contains(id));
        }

        void ClientConnectEvent(TCPManager.TCPConn tcp)
        {
            Link link = links.Find(l => l.Conn == tcp);
            if (!tcp.IsConnected)
            {
                // Replies to calls on a lost link cannot arrive, so their delegates and states are
                // dropped.
                foreach (var kv in asyncs.Where(kv => kv.Value.Conn == tcp).ToArray())
                    asyncs.Remove(kv.Key);
                // The client link is itself the IFConn, so subscriptions made over it match it by
                // reference.
                senses.RemoveAll(s => s.Conn == tcp);
            }
            // Objects hear of both the connect and the drop, after the cleanup above.
            if (link != null)
                Notify(link.IDs, link.Conn);
        }

        IFConn ConnOf(TCPManager.TCPConn tcp)
        {
            SConn sconn;
            // A client link is its own IFConn and a server link maps to its SConn; an unknown one
            // gives null, which makes Send and Dispatch do nothing.
            if (tcp is IFConn)
                return (IFConn)tcp;
            return sconns.TryGetValue(tcp, out sconn) ? sconn : null;
        }

        void Heartbeat(TCPManager.TCPConn tcp)
        {
            Send(ConnOf(tcp), HEARTBEAT, 0, 0, 0, 0, null);
        }

        public void GetValueEx(IFConn conn, uint destid, uint srcid, ushort memid)
        {
            // The answer comes back as GET_REPLY to the PushGetValue of srcid, and only if the
            // target's GetValue gave data.
            Send(conn, GET, destid, srcid, memid, 0, null);
        }

        public void SetValueEx(IFConn conn, uint destid, uint srcid, ushort memid, byte[] infodata)
        {
            Send(conn, SET, destid, srcid, memid, 0, infodata);
        }

        public void CallFunctionEx(IFConn conn, uint destid, uint srcid, ushort funcid, byte[] infodata)
        {
            // No Async is stored, so the reply reaches PushCallFunction with a null delegate and
            // state.
            Send(conn, CALL, destid, srcid, funcid, ++lastMagic, infodata);
        }

        /// <summary>
        /// The reply comes to the PushCallFunction of srcid with AsyncDelegate and AsyncState.
        /// </summary>
        public void CallFunctionEx(IFConn conn, uint destid, uint srcid, ushort funcid, byte[] infodata, object AsyncDelegate, object AsyncState)
        {
            // Checked here as well, so no Async entry is kept for a call that is never sent.
            if (conn == null || !conn.IsConnected)
                return;
            asyncs[++lastMagic] = new Async() { Conn = conn, Delegate = AsyncDelegate, State = AsyncState };
            Send(conn, CALL, destid, srcid, funcid, lastMagic, infodata);
        }

        public void PushCallFunctionEx(IFConn conn, uint destid, uint srcid, uint magic, ushort funcid, byte[] retdata)
        {
            // dest is the caller's srcid and magic is echoed from the CALL, so the caller finds
            // its Async entry.
            Send(conn, CALL_REPLY, destid, srcid, funcid, magic, retdata);
        }

        /// <summary>
        /// Pushes to every subscriber of obj whose mask has the bit of infoid.
        /// </summary>
        public void PushObjInfoEx(FObj obj, ushort infoid, byte[] infodata)
        {
            // A removed object no longer pushes, though a later object may serve its id.
            if (!objs.Contains(obj))
                return;
            foreach (Sense s in senses.ToArray())
            {
                // The bound keeps the shift inside the 32-bit mask: C# masks shift counts to five
                // bits, so infoid 32 would otherwise test bit 0.
                if (s.ObjID == obj.ID && infoid < 32 && (s.Mask & (1u << infoid)) != 0)
                    Send(s.Conn, PUSH, s.Subscriber, obj.ID, infoid, 0, infodata);
            }
        }

        public void SenseConfigEx(IFConn conn, uint destid, uint srcid, uint mask, SENSE_CONFIG cfg)
        {
            // The mask rides in the magic field and cfg in one data byte; the SENSE case of
            // Dispatch reads them back.
            Send(conn, SENSE, destid, srcid, 0, mask, new byte[] { (byte)cfg });
        }

        /// <summary>
        /// Drops obj from this system; the other end of conn stops pushing to it.
        /// </summary>
        public void ObjRemove(FObj obj, IFConn conn)
        {
            objs.Remove(obj);
            // Subscriptions to the object go, so a later object with the same id starts with none.
            senses.RemoveAll(s => s.ObjID == obj.ID);
            foreach (Link link in links)
                link.IDs.Remove(obj.ID);
            // src carries the id, so the far end drops the subscriptions this object held there;
            // with a null conn, as FObj.Dispose passes, no frame is sent.
            Send(conn, OBJ_GONE, 0, obj.ID, 0, 0, null);
        }

        void Send(IFConn conn, byte cmd, uint dest, uint src, ushort id, uint magic, byte[] data)
        {
            if (conn == null || !conn.IsConnected)
                return;
            // Any IFConn that is not a TCPCConn is taken to be an SConn.
            bool crc = (conn is TCPCConn) ? ((TCPCConn)conn).HasCRC : ((SConn)conn).HasCRC;
            // len is the whole frame. Example: 10 data bytes with CRC give 19 + 10 + 2 = 31.
            int len = HEADER + (data == null ? 0 : data.Length) + (crc ? 2 : 0);
            List<byte> frame = new List<byte>(len);
            // BitConverter writes in the machine's byte order, and Dispatch reads the fields back
            // the same way.
            frame.AddRange(BitConverter.GetBytes(len));
            frame.Add(crc ? (byte)(cmd | CRC_FLAG) : cmd);
            frame.AddRange(BitConverter.GetBytes(dest));
            frame.AddRange(BitConverter.GetBytes(src));
            frame.AddRange(BitConverter.GetBytes(id));
            frame.AddRange(BitConverter.GetBytes(magic));
            if (data != null)
                frame.AddRange(data);
            if (crc)
                frame.AddRange(BitConverter.GetBytes(CRC16(frame.ToArray(), 0, frame.Count)));
            ((conn is TCPCConn) ? (TCPManager.TCPConn)conn : ((SConn)conn).Tcp).SendPacket(frame.ToArray());
        }

        /// <summary>
        /// The Modbus CRC-16: start value 0xFFFF, reflected polynomial 0xA001, no final XOR.
        /// </summary>
        static ushort CRC16(byte[] buf, int index, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = index; i < index + count; i++)
            {
                crc ^= buf[i];
                for (int b = 0; b < 8; b++)
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
            }
            return crc;
        }

        /// <summary>
        /// Handles every whole frame in buf and returns the bytes used; a bad length drops the rest.
        /// </summary>
        int ParsePacket(TCPManager.TCPConn tcp, byte[] buf)
        {
            int pos = 0;
            // Example: 50 bytes holding a 30-byte frame and the start of a 40-byte one. The first
            // frame is handled and pos becomes 30; the 20 bytes left hold a header but not the
            // whole frame, so 30 is returned and those 20 stay unused.
            while (buf.Length - pos >= HEADER)
            {
                int len = BitConverter.ToInt32(buf, pos);
                // A length below the header or above MAX_FRAME (300 KiB) means the stream lost its
                // place; everything in buf is reported used, including any later frames in it.
                if (len < HEADER || len > MAX_FRAME)
                    return buf.Length;
                if (buf.Length - pos < len)
                    break;
                Dispatch(tcp, buf, pos, len);
                pos += len;
            }
            return pos;
        }

        void Dispatch(TCPManager.TCPConn tcp, byte[] buf, int pos, int len)
        {
            IFConn from = ConnOf(tcp);
            // Frames from a connection known as neither a client nor a server link are dropped.
            if (from == null)
                return;
            byte cmd = buf[pos + 4];
            if ((cmd & CRC_FLAG) != 0)
            {
                // The CRC sits in the last two bytes and covers the len bytes before them; a
                // mismatch drops the frame with no reply.
                len -= 2;
                if (BitConverter.ToUInt16(buf, pos + len) != CRC16(buf, pos, len))
                    return;
                // From then on, replies to this client carry a CRC too.
                if (from is SConn)
                    ((SConn)from).HasCRC = true;
            }
            uint dest = BitConverter.ToUInt32(buf, pos + 5);
            uint src = BitConverter.ToUInt32(buf, pos + 9);
            ushort id = BitConverter.ToUInt16(buf, pos + 13);
            uint magic = BitConverter.ToUInt32(buf, pos + 15);
            byte[] data = null;
            // With no payload, data stays null, which the SENSE case reads as subscribe.
            if (len > HEADER)
            {
                data = new byte[len - HEADER];
                Array.Copy(buf, pos + HEADER, data, 0, data.Length);
            }

            FObj obj = Find(dest);
            try
            {
                switch (cmd & ~CRC_FLAG)
                {
                    case GET:
                        if (obj == null) return;
                        byte[] d;
                        obj.GetValue(from, src, id, out d);
                        // The reply swaps dest and src, so it goes back to the asking object.
                        if (d != null)
                            Send(from, GET_REPLY, src, dest, id, 0, d);
                        break;
                    case GET_REPLY:
                        if (obj != null) obj.PushGetValue(from, src, id, data);
                        break;
                    case SET:
                        if (obj != null) obj.SetValue(from, src, id, data);
                        break;
                    case CALL:
                        if (obj != null) obj.CallFunction(from, src, magic, id, data);
                        break;
                    case CALL_REPLY:
                        Async a;
                        // Each magic is answered once: the entry is removed, so a second reply
                        // gets a null delegate and state.
                        if (asyncs.TryGetValue(magic, out a))
                            asyncs.Remove(magic);
                        if (obj != null) obj.PushCallFunction(from, src, magic, id, data, a == null ? null : a.Delegate, a == null ? null : a.State);
                        break;
                    case SENSE:
                        // One subscription per connection, subscriber and object; dest is not
                        // checked against objs.
                        Sense s = senses.Find(x => x.Conn == from && x.Subscriber == src && x.ObjID == dest);
                        if (s == null)
                            senses.Add(s = new Sense() { Conn = from, Subscriber = src, ObjID = dest });
                        // Example: from mask 0b0110, a DEL with 0b0010 leaves 0b0100; a DEL of
                        // 0b0100 then leaves 0, and the subscription is removed.
                        if (data != null && data[0] == (byte)SENSE_CONFIG.DEL)
                            s.Mask &= ~magic;
                        else
                            s.Mask |= magic;
                        if (s.Mask == 0)
                            senses.Remove(s);
                        break;
                    case PUSH:
                        if (obj != null) obj.PushInfo(from, src, id, data);
                        break;
                    case OBJ_GONE:
                        // The object src on the far side is gone, so the subscriptions it held
                        // over this link are dropped.
                        senses.RemoveAll(x => x.Conn == from && x.Subscriber == src);
                        break;
                }
            }
            catch (Exception ex)
            {
                // A throwing handler loses only its own frame; ParsePacket goes on with the next.
                Console.Error.WriteLine(ex);
            }
        }
    }
}
