/*
 * A client connection that reconnects to a remote endpoint by itself, using a non-blocking socket
 * and a state machine advanced from a poll handler registered with PollModule. It starts in
 * Not_Connect, waits in Connecting until the socket is writable and connected, then hands each
 * poll to the base class. A failed connect or a broken connection moves it to Err_Connect, which
 * waits before starting again with a fresh socket. Nothing happens until the owner sets Enable to
 * true, since OnPoll returns early while it is false.
 */
namespace TCPManager
{
	using System;
	using System.Net.Sockets;
	using System.Net;

	using FObjBase;

	//TCP 主動連結SERVER
	public class TCPCConn : TCPConn
	{
		private enum STATE
        {
			Connected,
			Not_Connect,
			Connecting,
			Err_Connect
		};
		private STATE state;
		private DateTime conn_delay_time;
		private IPEndPoint ep;

		/// <summary>
		/// Stored once so the same delegate instance can be both added to and deleted from
		/// PollModule.
		/// </summary>
		private PollModule.PollHandler onpoll_func;

        /// <summary>
        /// Getter and setter build new IPEndPoint objects, so later changes to the caller's
        /// endpoint do not reach this connection.
        /// </summary>
        public IPEndPoint RemoteEP
        {
            get
            {
                if (ep != null)
                    return new IPEndPoint(ep.Address , ep.Port);
                else
                    return null;
            }
            set
            {
                ep = new IPEndPoint(value.Address, value.Port);
            }
        }

        public TCPCConn(IPEndPoint ipep, ParsePacketHandler func)
        {
            RemoteEP = ipep;
            onpoll_func = (PollModule.PollHandler)delegate() { OnPoll(); };
            ParsePacket = func;

            ReStart();

            return;
        }

        /// <summary>
        /// Creates the non-blocking socket, sets Not_Connect and registers the poll handler at a 1
        /// ms interval.
        /// </summary>
        private void ReStart()
        {
            sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            sock.Blocking = false;

            state = STATE.Not_Connect;
            PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.Option_Add, onpoll_func, TimeSpan.FromMilliseconds(1));

            return;
        }

		/// <summary>
		/// Besides closing the socket, this removes the poll handler, so after Enable is set false
		/// no further polls run until ReStart registers it again.
		/// </summary>
		protected override void Stop()
		{
			base.Stop();

			PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.Option_Delete, onpoll_func);

			IsConnected = false;

			return;
		}

		public override int OnPoll()
		{
            if (!Enable)
                return 0;

            switch (state)
            {
                case STATE.Not_Connect:
                    try
                    {
                        // On a non-blocking socket this normally throws WouldBlock while the
                        // handshake proceeds; that case, like an immediate success, falls through
                        // to Connecting.
                        sock.Connect(RemoteEP);
                    }
                    catch (SocketException e)
                    {
                        if (e.SocketErrorCode != SocketError.WouldBlock)
                        {
                            // Any other error skips the Connecting assignment below, because the
                            // break leaves the switch from inside the catch.
                            conn_delay_time = DateTime.Now;
                            state = STATE.Err_Connect;
                            break;
                        }
                    }

                    conn_delay_time = DateTime.Now;
                    state = STATE.Connecting;
                    break;

                case STATE.Connecting:
                    // Mono sets Connected only once Poll has seen the socket writable.
                    if (sock.Poll(0, SelectMode.SelectWrite) && sock.Connected)
                    {
                        state = STATE.Connected;

                        // Forces Init to reset comm_time and heartbeat_time so the 30 second
                        // silence timeout counts from this connection.
                        first_poll = true;

                        Init();

                        IsConnected = true;
                    }
                    else if (sock.Poll(0, SelectMode.SelectError))
                    {
                        // On a connect error the socket is replaced, and the next poll tries again
                        // at once without the Err_Connect delay.
                        sock.Close();
                        sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        sock.Blocking = false;
                        state = STATE.Not_Connect;
                    }
                    break;

                case STATE.Connected:
                    // A negative base result has already set Enable false, which ran Stop and
                    // unregistered polling. Setting Enable back to true and calling ReStart
                    // registers it again with a new socket.
                    if (base.OnPoll() < 0)
                    {
                        Enable = true;
                        ReStart();
                        // Overrides the Not_Connect set by ReStart so the next attempt goes
                        // through the Err_Connect wait.
                        state = STATE.Err_Connect;
                    }
                    break;

                case STATE.Err_Connect:
                    // Retries once more than 1000 ms have passed since conn_delay_time; ReStart
                    // then sets Not_Connect so the next poll connects.
                    if (DateTime.Now - conn_delay_time > TimeSpan.FromMilliseconds(1000))
                    {
                        // A new socket for each try: Mono cannot connect a socket again after a failed connect.
                        sock.Close();
                        ReStart();
                    }
                    break;
            }

			return 0;
		}


	}
}
