using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using FObjBase;
using Xunit;

public class FObjBaseTests
{
    /// <summary>A server object: member 1 holds a text, pushed to subscribers when set; function 7 answers with the text reversed.</summary>
    class EchoServer : FObj
    {
        public string Text = "first";
        public List<bool> Notified = new List<bool>();

        public EchoServer(uint id) : base(0) { ID = id; }

        public override void ConnectNotify(IFConn from) { Notified.Add(from.IsConnected); }

        public override void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            infodata = memid == 1 ? Encoding.UTF8.GetBytes(Text) : null;
        }

        public override void SetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            Text = Encoding.UTF8.GetString(infodata);
            GetValue(null, 0, 1, out byte[] d);
            CurrObjSys.PushObjInfoEx(this, 1, d);
        }

        public override void CallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
            var ctx = new ConnContext(from, srcid, magic);
            char[] c = Text.ToCharArray();
            Array.Reverse(c);
            CurrObjSys.PushCallFunctionEx(ctx.from, ctx.srcid, ID, ctx.magic, funcid, funcid == 7 ? Encoding.UTF8.GetBytes(c) : null);
        }
    }

    class EchoClient : FObj
    {
        public uint ServerID;
        public IFConn Conn;
        public List<bool> Notified = new List<bool>();
        public List<string> Got = new List<string>();
        public List<string> Pushed = new List<string>();

        public override void ConnectNotify(IFConn from)
        {
            Conn = from;
            Notified.Add(from.IsConnected);
            if (from.IsConnected)
            {
                CurrObjSys.SenseConfigEx(Conn, ServerID, ID, Misc.MyBase.BIT(1), SENSE_CONFIG.None);
                CurrObjSys.GetValueEx(Conn, ServerID, ID, 1);
            }
        }

        public override void PushGetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            if (srcid == ServerID) Got.Add(Encoding.UTF8.GetString(infodata));
        }

        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            Pushed.Add(Encoding.UTF8.GetString(infodata));
        }

        public override void PushCallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] retdata, object AsyncDelegate, object AsyncState)
        {
            ((AsyncCBHandler)AsyncDelegate)(AsyncState, retdata == null ? null : Encoding.UTF8.GetString(retdata));
        }
    }

    [Fact]
    public void ValueSetGotCalledAndPushedOverLoopback()
    {
        IPEndPoint ep = Loop.NewEP();
        var server = Loop.Invoke(() => new EchoServer(0x30990001));
        var client = Loop.Invoke(() =>
        {
            FObjSys.Current.Start_Conn_Server(ep, server.ID);
            var c = new EchoClient() { ServerID = server.ID };
            FObjSys.Current.Connect_to_Another_OBJSys(ep, c.ID);
            return c;
        });
        Assert.True(client.ID > 0x80000000);
        Assert.True(Loop.WaitFor(() => client.Got.Contains("first")));
        Assert.Equal(new[] { true }, Loop.Invoke(() => server.Notified.ToArray()));

        // A second client object on the same link is told at once that the link is up.
        var late = Loop.Invoke(() =>
        {
            var c = new EchoClient() { ServerID = server.ID };
            FObjSys.Current.Connect_to_Another_OBJSys(ep, c.ID);
            return c;
        });
        Assert.Equal(new[] { true }, Loop.Invoke(() => late.Notified.ToArray()));

        Loop.Invoke(() => FObjSys.Current.SetValueEx(client.Conn, server.ID, client.ID, 1, Encoding.UTF8.GetBytes("second")));
        Assert.True(Loop.WaitFor(() => client.Pushed.Contains("second") && late.Pushed.Contains("second")));

        // Once disposed, a client is pushed no more.
        Loop.Invoke(() => late.Dispose());
        Loop.Invoke(() => FObjSys.Current.SetValueEx(client.Conn, server.ID, client.ID, 1, Encoding.UTF8.GetBytes("third")));
        Assert.True(Loop.WaitFor(() => client.Pushed.Contains("third")));
        Assert.DoesNotContain("third", Loop.Invoke(() => late.Pushed.ToArray()));

        // An async call's reply reaches its callback with its state; an empty reply comes as null.
        var replies = new List<object[]>();
        AsyncCBHandler cb = (state, ret) => replies.Add(new[] { state, ret });
        Loop.Invoke(() =>
        {
            FObjSys.Current.CallFunctionEx(client.Conn, server.ID, client.ID, 7, null, cb, "s7");
            FObjSys.Current.CallFunctionEx(client.Conn, server.ID, client.ID, 8, null, cb, "s8");
        });
        Assert.True(Loop.WaitFor(() => replies.Count == 2));
        Assert.Equal(new object[] { "s7", "driht" }, replies[0]);
        Assert.Equal(new object[] { "s8", null }, replies[1]);

        // Calls on a missing link are ignored.
        Loop.Invoke(() => FObjSys.Current.GetValueEx(null, server.ID, client.ID, 1));

        // A removed object pushes no more, though a new object serves its id to the same subscriber.
        var next = Loop.Invoke(() =>
        {
            server.Dispose();
            var n = new EchoServer(server.ID) { Text = "next" };
            FObjSys.Current.SenseConfigEx(client.Conn, server.ID, client.ID, Misc.MyBase.BIT(1), SENSE_CONFIG.None);
            FObjSys.Current.GetValueEx(client.Conn, server.ID, client.ID, 1);
            return n;
        });
        Assert.True(Loop.WaitFor(() => client.Got.Contains("next")));
        Loop.Invoke(() =>
        {
            server.SetValue(null, 0, 1, Encoding.UTF8.GetBytes("old"));
            next.SetValue(null, 0, 1, Encoding.UTF8.GetBytes("new"));
        });
        Assert.True(Loop.WaitFor(() => client.Pushed.Contains("new")));
        Assert.DoesNotContain("old", Loop.Invoke(() => client.Pushed.ToArray()));
    }

    [Fact]
    public void ClientReconnectsAfterTheServerRestarts()
    {
        IPEndPoint ep = Loop.NewEP();
        var listener = new TcpListener(ep);
        listener.Start();
        var client = Loop.Invoke(() =>
        {
            var c = new EchoClient() { ServerID = 0x30990002 };
            FObjSys.Current.Connect_to_Another_OBJSys(ep, c.ID);
            return c;
        });
        Socket s = listener.AcceptSocket();
        Assert.True(Loop.WaitFor(() => client.Notified.Count == 1));

        // The server goes away: the link is found dead and comes back when the server listens again.
        s.LingerState = new LingerOption(true, 0);
        s.Close();
        listener.Stop();
        Assert.True(Loop.WaitFor(() => client.Notified.Count == 2, 15000));
        listener = new TcpListener(ep);
        listener.Start();
        Assert.True(Loop.WaitFor(() => client.Notified.Count == 3, 5000));
        Assert.Equal(new[] { true, false, true }, Loop.Invoke(() => client.Notified.ToArray()));
        listener.Stop();
    }

    [Fact]
    public void DelayedOneShotIsReplacedByTheSameIdAndMarkNo()
    {
        var ran = new List<string>();
        object owner = new object();
        Loop.Invoke(() =>
        {
            var pm = PollModule.Current;
            pm.Poll_Config(PollModule.POLL_CONFIG.ADD, () => ran.Add("a"), TimeSpan.FromMilliseconds(100), periodic: true, once_per_loop: false, id: owner, markno: 1);
            pm.Poll_Config(PollModule.POLL_CONFIG.ADD, () => ran.Add("b"), TimeSpan.FromMilliseconds(100), periodic: true, once_per_loop: false, id: owner, markno: 1);
            pm.Poll_Config(PollModule.POLL_CONFIG.ADD, () => ran.Add("c"), TimeSpan.FromMilliseconds(100), periodic: true, once_per_loop: false, id: owner, markno: 2);
        });
        Assert.True(Loop.WaitFor(() => ran.Count == 2));
        System.Threading.Thread.Sleep(300);
        Assert.Equal(new[] { "b", "c" }, Loop.Invoke(() => { ran.Sort(); return ran.ToArray(); }));
    }
}
