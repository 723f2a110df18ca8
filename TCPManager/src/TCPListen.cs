/*
 * Accepts incoming TCP clients on a local endpoint and polls every accepted connection from the
 * same PollModule handler. Each poll accepts at most one pending client and wraps it in a TCPConn
 * that shares this listener's parse callback and event handlers. It then polls each stored
 * connection and drops those whose poll fails. Listening starts and stops through Enable, while
 * the poll handler stays registered from the constructor on.
 */
namespace TCPManager
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net.Sockets;
	using System.Net;

	using FObjBase;


    public class TCPListen
    {
        private Socket sock;
        /// <summary>
        /// Default endpoint; the constructor overwrites its address and port through LocalEP.
        /// </summary>
        private IPEndPoint ep = new IPEndPoint(IPAddress.Any, 20006);

        public IPEndPoint LocalEP
        {
            get
            {
                return new IPEndPoint(ep.Address,ep.Port);
            }
            set
            {
                // Copies into the existing endpoint rather than keeping the caller's object.
                ep.Address = value.Address;
                ep.Port = value.Port;
            }
        }
         
        //存放各連線
        private List<TCPConn> conns = new List<TCPConn>();
		public ParsePacketHandler ParsePacket = null;

        public Action<TCPConn> ConnectAction;
        public Action<TCPConn> OutputIsEmptyWithLongTimeAction;

		public TCPListen(IPEndPoint ep, ParsePacketHandler func)
		{
			LocalEP = ep;
			ParsePacket = func;

			sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			sock.Blocking = false;

			// Polling runs from construction on, but clients can only arrive after Enable set to
			// true binds and listens.
			PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.Option_Add, OnPoll, TimeSpan.FromMilliseconds(1));
        }

        public bool Enable
        {
            set
            {
                if (value)
                    StartListen();
                else
                    StopListen();
            }
        }

        private void StartListen()
        {
            sock.Bind(LocalEP);
            // Allows a backlog of up to 10 pending connections.
            sock.Listen(10);
        }

        private void StopListen()
        {
            // The closed socket is replaced with a fresh non-blocking one so that a later Enable
            // set to true can bind again.
            sock.Close();

            sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            sock.Blocking = false;
        }

        private void OnPoll()
        {
            try
            {
                //偵測有new listen connect
                List<Socket> checkRead = new List<Socket>();
                checkRead.Add(sock);

                // A zero timeout makes the check non-blocking; the list keeps the listening socket
                // only when a client is waiting.
                Socket.Select(checkRead, null, null, 0);

                if (checkRead.Count > 0)
                {
                    Socket nsock = sock.Accept();
                    TCPConn nconn = new TCPConn(nsock);
					nconn.ParsePacket = ParsePacket;
                    // Handlers are attached at accept time, so handlers assigned later reach only
                    // later connections.
                    if (ConnectAction != null) nconn.ConnectEvent += ConnectAction;
                    if (OutputIsEmptyWithLongTimeAction != null) nconn.OutputIsEmptyWithLongTimeEvent += OutputIsEmptyWithLongTimeAction;
					nconn.Enable = true;
					// IsConnected changes from false to true here, so ConnectEvent fires once for
					// the new client.
					nconn.IsConnected = true;

                    conns.Add(nconn);
                }
            }
            catch (SocketException)
            {
            }

            // Runs even when accepting threw, because socket errors there are caught and ignored
            // above.
            SConns_Poll();

            return;
        }


        //= For multi listen client =
		private void SConns_Poll()
		{
			int sconn_num = conns.Count();
			int i = 0;
			while (i < sconn_num)
			{
				TCPConn sconn = conns.ElementAt(i);
				if (sconn != null)
				{
					// A failing connection has already disabled itself in its own OnPoll. It is
					// removed, and i stays put because RemoveAt shifts the next entry into slot i.
					if (sconn.OnPoll() < 0)
					{
						sconn.Enable = false;
						conns.RemoveAt(i);
						sconn_num--;
					}
					else
						i++;
				}
				else
				{
					sconn_num--;
					conns.RemoveAt(i);
				}
			}
		}

	}
}
