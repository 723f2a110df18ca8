/*
 * Buffers one TCP connection's traffic and drives it through periodic OnPoll calls. Each poll
 * drains readable bytes into an input list, hands the whole list to a parse callback that reports
 * how many leading bytes it consumed, then flushes queued output. SendPacket only queues bytes,
 * and nothing reaches the socket until the next poll. A poll that fails on receive or send, or
 * that sees no input for 30 seconds, disables the connection; this closes the socket and raises
 * ConnectEvent through IsConnected. When output stays empty past the heartbeat interval,
 * OutputIsEmptyWithLongTimeEvent lets the owner queue keep-alive data.
 */
namespace TCPManager
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net.Sockets;

	using FObjBase;

	/// <summary>
	/// Receives the connection and a copy of all buffered input, and returns the count of leading
	/// bytes to drop. A result of zero or below leaves the input untouched, so a partial packet can
	/// be completed by later reads.
	/// </summary>
	public delegate int ParsePacketHandler(TCPConn conn, byte[] inBuf);

    //TCP 連結(主動或被動)
    public class TCPConn
    {
		/// <summary>
		/// Caps the input buffer at 307200 bytes; Receive_Poll stops reading once it is full.
		/// </summary>
		private const int MAX_BUFFER = 1024*300; //最大緩衝300KB
		private const int Send_Error_timer = 5000; //5 sec for user to handle over

		protected int packet_start; //封包起始位置
		protected int packet_len; //封包長度
		/// <summary>
		/// Time of the last receive that yielded bytes; OnPoll compares it against Silent_Time to
		/// detect a silent peer.
		/// </summary>
		protected DateTime comm_time; //溝通時間

		private TimeSpan Heartbeat_Interval = TimeSpan.FromSeconds(5);
		private TimeSpan Silent_Time = TimeSpan.FromSeconds(30);

		public Socket sock;
        protected List<byte> in_buffer = new List<byte>(MAX_BUFFER);
		protected List<byte> out_buffer = new List<byte>(MAX_BUFFER);

		protected DateTime heartbeat_time = DateTime.Now;

		public ParsePacketHandler ParsePacket = null;

		public event Action<TCPConn> ConnectEvent;
		public event Action<TCPConn> OutputIsEmptyWithLongTimeEvent;

		/// <summary>
		/// Makes Init reset both timers once. TCPCConn sets it again on each new connection so old
		/// timestamps cannot trigger an immediate timeout.
		/// </summary>
		protected bool first_poll = true;
		protected bool isconnected = false;
		protected bool enable = false;


		public TCPConn()
		{

		}

        public TCPConn(Socket sock)
        {
            this.sock = sock;
		}


        /// <summary>
        /// Only appends to out_buffer and returns the byte count. The data goes out on a later
        /// OnPoll, so calling this from a parse callback or a heartbeat handler is enough to reply.
        /// </summary>
        public virtual int SendPacket(byte[] buffer) //要傳送的封包
		{
			int len;

			len = buffer.Length;

			out_buffer.AddRange(buffer);

			return len;
		}

        /// <summary>
        /// Drops the first packet_start bytes and returns how many bytes remain; with packet_start
        /// at 0 or below nothing is removed.
        /// </summary>
        protected virtual int Clear_Packet() //清除已處理handle封包 會再把在in_buffer內其他資料往前移
		{
			if (packet_start > 0)
			{
				in_buffer.RemoveRange(0, packet_start);
			}

			return in_buffer.Count();
		}

		//=================================================================
		private int Send_Poll2() //送資料
		{
			/* 多久沒送才送出去向連線另一方說嗨，雖然TCP有自己保持連線的功能，但Device沒有～何況要靠OS又要跑程式Overhead有多大，心跳想想就好了～ */
			if (out_buffer.Count() == 0)
			{
				// With nothing queued, the event fires only after 5 seconds of quiet. The handler
				// may queue data, which the Send_Poll below then sends.
				if (DateTime.Now - heartbeat_time > Heartbeat_Interval)
				{
					if (OutputIsEmptyWithLongTimeEvent != null)
						OutputIsEmptyWithLongTimeEvent(this);
				}
				else
					return 0;
			}
            //有送資料"或者"(沒送資料但心跳夠久) 都要更新DateTime
			heartbeat_time = DateTime.Now;
			// Returns 0 if the heartbeat handler queued nothing. Because heartbeat_time is reset
			// after the event fires, the event repeats at most once per interval while output
			// stays empty.
			return Send_Poll();
		}

		private int Send_Poll()
		{
			int send;
			int send_result = 0;

			if (out_buffer.Count() == 0)
				return 0;

			while (out_buffer.Count() > 0)
			{
				try
				{
					// One send per call: Mono's Send(byte[]) keeps trying until all is sent, even on a
					// non-blocking socket, and so hangs the poll loop when the other end is slow.
					send = sock.Send(new List<ArraySegment<byte>>() { new ArraySegment<byte>(out_buffer.ToArray()) });
				}
				catch (SocketException err)
				{
					// WouldBlock means the send buffer is full: the unsent bytes stay queued for
					// the next poll, and the bytes already sent are still reported.
					if (err.SocketErrorCode == SocketError.WouldBlock)
						break;
					else
						return -1;
				}

				if (send > 0)
				{
					// Only the accepted prefix is removed, so a partial send of 1000 out of 4000
					// bytes leaves 3000 queued in order.
					out_buffer.RemoveRange(0, send);
					send_result += send;
				}
				else
				{
					break;
				}
			}

			return send_result; //有送任何Data出去就好
		}

		//=================================================================
		private int Receive_Poll()
		{
			int recv;
			int receive_result = 0;
			int n;

			while (true)
			{
				try
				{
					n = sock.Available;
				}
				catch (SocketException)
				{
                    // An error after some bytes were read still reports those bytes so they get
                    // parsed; -1 is returned only when nothing was read in this call.
                    if (receive_result != 0)
                        return receive_result;
                    else
                        return -1;
				}

				if (n == 0)
				{
					return receive_result;
				}

				// Reads are clipped to the free space. With 307000 bytes buffered and 500
				// available, only 200 are read, and the rest waits in the socket until the parser
				// consumes input.
				int room = MAX_BUFFER - in_buffer.Count;
				if (room <= 0)
				{
					return receive_result;
				}
				if (n > room)
				{
					n = room;
				}

				byte[] rbuf = new byte[n];
				try
				{
					recv = sock.Receive(rbuf);
				}
				catch (SocketException)
				{
                    if (receive_result != 0)
                        return receive_result;
                    else
                        return -1;
				}

				if (recv > 0)
				{
					in_buffer.AddRange(rbuf.Take(recv));
					receive_result += recv;
					// Only received bytes refresh comm_time, so outgoing traffic alone does not
					// hold off the silence timeout.
					comm_time = DateTime.Now;
				}
			}
		}

		//=====================================================================

		//= Socket input = Parse Packet = Socket output = TimeOut handle if not comm =
		protected void Init()
		{
			if (first_poll)
			{
				comm_time = DateTime.Now;

				heartbeat_time = DateTime.Now;

				first_poll = false;
			}
		}

        public virtual int OnPoll()
        {
            int ret = 0;

            Init();

            /* Input */
            int Receive_Poll_result;
            // The result is the number of bytes read, 0 when none arrived, or -1 on a socket
            // error.
            Receive_Poll_result = Receive_Poll();

            // Both -1 from receive and -2 after 30 silent seconds skip parsing and sending for
            // this poll.
            if (Receive_Poll_result < 0)
            { //recv is failure
                ret = -1;
            }
            else if (Receive_Poll_result == 0 && DateTime.Now - comm_time > Silent_Time)
            {
                ret = -2; //comm timeout = disconn by packet
            }
            else
            {
                if (Receive_Poll_result > 0)
                {//parse packet
                    // Parsing runs only in a poll that read new bytes; leftover bytes wait until
                    // more data arrives.
                    int consumedSize = ParsePacket(this, in_buffer.ToArray());

                    if (consumedSize > 0)
                    {
                        in_buffer.RemoveRange(0, consumedSize);
                    }
                }


                /* Output */
                if (Send_Poll2() < 0)
                { //send is failure
                    ret = -1;
                }
            }

            if (ret != 0)
            {
                // Any nonzero result turns Enable off, which closes the socket through Stop and
                // clears IsConnected.
                Enable = false;
            }

            return ret;
        }


        /// <summary>
        /// The setter raises ConnectEvent only when the value actually changes, so setting the same
        /// value again stays silent.
        /// </summary>
        public virtual bool IsConnected
        {
            get { return isconnected; }

            set
            {
                if (isconnected != value)
                {
                    isconnected = value;

                    //事件傳出去
                    if (ConnectEvent != null)
                        ConnectEvent(this);
                }
            }
        }

        /// <summary>
        /// Setting false calls Stop; setting true only stores the flag and reopens nothing.
        /// </summary>
        public bool Enable
        {
            get { return enable; }

            set
            {
                enable = value;
                if (!enable)
                {
                    Stop();
                }
            }
        }

        protected virtual void Stop()
        {
            if (sock != null)
                sock.Close();

            IsConnected = false;
        }

        //for User data
		public UInt32 TranID { get; set; }
	}
}
