/*
 * Checks that PLC states and a lost PLC link show up as warnings at the IBC clients. The class
 * fixture starts an in-process PLC slave (ServerTCP over Bank), a Relay in front of it and the IBC
 * server, then connects the clients, once for all tests of the class. Each test drives the slave
 * by setting Bank bits on the loop, or cuts and restores the relay through Link.Down. It then
 * polls the warning list until the expected code appears or clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FObjBase;
using LANROTEC.IBC.Client;
using LANROTEC.IBC.Common;
using LANROTEC.ModbusModule;
using LANROTEC.OBJComponents.Client;
using LANROTEC.OBJComponents.Common;
using Xunit;

public class IBCTests : IClassFixture<IBCTests.Server>
{
    /// <summary>
    /// The IBC server on an in-process PLC slave, reached through a relay that can cut the link,
    /// with the clients the IBC screens use.
    /// </summary>
    public class Server : IDisposable
    {
        public PLCRegister Bank = new PLCRegister(65536, 65536);
        public IBCSystemClient Client;
        public WarningServiceClient Warnings;
        public Relay Link;

        public Server()
        {
            // Three free loopback endpoints: the slave's port, the port the relay listens on, and
            // the IBC server's endpoint that the clients connect to.
            IPEndPoint plc = Loop.NewEP(), relay = Loop.NewEP(), ep = Loop.NewEP();
            // The slave serves Bank, so a SetBool on Bank is what the IBC server reads over the
            // link.
            Loop.Invoke(() => new ServerTCP(Bank, (ushort)plc.Port));
            // Constructing the relay already starts it listening at relay (its constructor sets
            // Down = false), so it is up before the server starts.
            Link = new Relay(relay, plc);
            // The server start gets relay rather than plc, so PLC traffic goes through Link and
            // can be cut.
            LineServer.Start("LANROTEC.IBC", relay, ep, name => new LANROTEC.IBC.Server.TDGage(name));
            Loop.Invoke(() =>
            {
                Client = new IBCSystemClient();
                Warnings = new WarningServiceClient(LANROTEC.IBC.OBJ_INTERFACE.OBJ_INTERFACE.WARNING_OBJ_ID);
                FObjSys.Current.Connect_to_Another_OBJSys(ep, Client.GetIDs());
                FObjSys.Current.Connect_to_Another_OBJSys(ep, Warnings.GetIDs());
            });
            // Waits for the first PLC connection through the relay, so each test starts with a
            // live link.
            Assert.True(Loop.WaitFor(() => Client.PLCos.IsConnectedWithPLC));
        }

        public void Dispose()
        {
            Loop.Invoke(LineServer.DropServerObjects);
        }
    }

    /// <summary>Passes TCP from at to the slave; while Down, the link is cut and nothing listens at at.</summary>
    public class Relay
    {
        readonly IPEndPoint at, slave;
        readonly List<Socket> open = new List<Socket>();
        TcpListener listener;

        public Relay(IPEndPoint at, IPEndPoint slave)
        {
            this.at = at;
            this.slave = slave;
            Down = false;
        }

        public bool Down
        {
            set
            {
                lock (open)
                {
                    if (value)
                    {
                        // Stopping the listener makes the blocked AcceptSocket throw, which ends
                        // the accept thread through its empty catch.
                        listener.Stop();
                        // Closing the sockets ends the Receive of both pumps of each pair, so the
                        // server sees the link drop.
                        foreach (Socket s in open) s.Close();
                        open.Clear();
                        return;
                    }
                    // The local l keeps this listener for the thread below, even after a later
                    // Down = false replaces the field.
                    var l = listener = new TcpListener(at);
                    // ReuseAddress lets the listener bind the same port again right after a Down.
                    l.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    l.Start();
                    new Thread(() =>
                    {
                        try
                        {
                            while (true)
                            {
                                Socket a = l.AcceptSocket();
                                var b = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                                b.Connect(slave);
                                // Sockets are recorded under the same lock that Down takes, so a
                                // cut closes every pair accepted so far.
                                lock (open) { open.Add(a); open.Add(b); }
                                // One pump per direction, each on its own background thread.
                                Pump(a, b); Pump(b, a);
                            }
                        }
                        catch (Exception) { }
                    }) { IsBackground = true }.Start();
                }
            }
        }

        static void Pump(Socket from, Socket to)
        {
            new Thread(() =>
            {
                var buf = new byte[4096];
                // Receive returning 0 means the peer closed; an exception means a socket was
                // closed by Down or by the other pump.
                try { int n; while ((n = from.Receive(buf)) > 0) to.Send(buf, n, SocketFlags.None); }
                catch (Exception) { }
                // Closing both ends here makes the opposite pump's Receive end as well.
                from.Close(); to.Close();
            }) { IsBackground = true }.Start();
        }
    }

    readonly Server s;

    public IBCTests(Server s)
    {
        this.s = s;
    }

    /// <summary>Coil 5 is IsInletAirMotorError (code 0).</summary>
    [Fact]
    public void MotorErrorBitRaisesAndClearsItsAlarm()
    {
        var reasons = Loop.Invoke(() => new BufferWindow<LanrotecData_WarningHistory>(s.Warnings.ReasonList, 10));
        // Only the slave's coil changes; the alarm must come through the IBC server's reading of
        // the PLC.
        Loop.Invoke(() => s.Bank.SetBool(5, true));
        Assert.True(Loop.WaitFor(() => reasons.Record.Any(r => r.ErrCode == 0)));
        Loop.Invoke(() => s.Bank.SetBool(5, false));
        Assert.True(Loop.WaitFor(() => !reasons.Record.Any(r => r.ErrCode == 0)));
    }

    /// <summary>The PLC link is seen dead after 30 s without a reply (003's silence limit).</summary>
    [Fact]
    public void LosingThePlcRaisesPlcLostUntilItIsBack()
    {
        var reasons = Loop.Invoke(() => new BufferWindow<LanrotecData_WarningHistory>(s.Warnings.ReasonList, 10));
        s.Link.Down = true;
        // 40 s leaves room past the 30 s silence limit before code 0xFF must appear.
        Assert.True(Loop.WaitFor(() => reasons.Record.Any(r => r.ErrCode == 0xFF), 40000));
        s.Link.Down = false;
        // Reconnecting alone is not enough: the 0xFF alarm must also clear, within 10 s.
        Assert.True(Loop.WaitFor(() => s.Client.PLCos.IsConnectedWithPLC && !reasons.Record.Any(r => r.ErrCode == 0xFF), 10000));
    }
}
