using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FObjBase;
using LANROTEC.FeedbackRenZiJia.Client;
using LANROTEC.FeedbackRenZiJia.Common;
using LANROTEC.Thick.Blowing.IService;
using Xunit;
using BLOWING = LANROTEC.Thick.Blowing.OBJ_INTERFACE.BLOWING_OBJ_INTERFACE;
using OBJ_INTERFACE_ID = LANROTEC.Thick.Blowing.OBJ_INTERFACE.OBJ_INTERFACE_ID;

/// <summary>
/// The blowing gauge as 010 sees it, on its own socket: the scanning gauge of the test process
/// already serves 007's object ids, so this one writes the FObj frames itself (see the README's
/// frame). Object 0x40000001 answers the layout read (40 channels, 2 bolts each) and pushes
/// thickness frames (info 10) to whoever subscribed.
/// </summary>
public class GaugeFrames
{
    readonly TcpListener listener;
    NetworkStream stream;
    uint subscriber;

    public GaugeFrames(IPEndPoint ep)
    {
        listener = new TcpListener(ep);
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    void Serve()
    {
        stream = listener.AcceptTcpClient().GetStream();
        var r = new BinaryReader(stream);
        while (true)
        {
            int len = r.ReadInt32();
            byte cmd = r.ReadByte();
            uint dest = r.ReadUInt32(), src = r.ReadUInt32();
            ushort id = r.ReadUInt16();
            r.ReadBytes(len - 15);
            if (dest == OBJ_INTERFACE_ID.RENZIJIA_ID && cmd == 1 && id == BLOWING.GET_PARAMS)
                Send(2, src, BLOWING.GET_PARAMS, new BLOWING.Pack_Params() { channelcnt = 40, bpc = 2, orgBolt = 1 }.ToBytes());
            else if (dest == OBJ_INTERFACE_ID.RENZIJIA_ID && cmd == 6)
                subscriber = src;
            else if (cmd == 9)
                Send(9, 0, 0, new byte[0]);   // heartbeat, so the link is not dropped as silent
        }
    }

    public bool Subscribed { get { return subscriber != 0; } }

    public void Push(RenZiJiaDataEventArgs frame)
    {
        Send(7, subscriber, BLOWING.PUSH_DATA, frame.ToBytes());
    }

    void Send(byte cmd, uint dest, ushort id, byte[] data)
    {
        var m = new MemoryStream();
        var w = new BinaryWriter(m);
        w.Write(19 + data.Length); w.Write(cmd); w.Write(dest); w.Write(OBJ_INTERFACE_ID.RENZIJIA_ID); w.Write(id); w.Write(0u); w.Write(data);
        lock (this)
            stream.Write(m.ToArray(), 0, (int)m.Length);
    }
}

/// <summary>
/// The feedback server started as LANROTEC.Start starts it (TDGage("Gage1") and its OBJProxy) in a
/// fresh folder whose system.xml gives its port, the gauge and the heater panel port; the heater
/// panel stand-in polls it, and the clients are the ones the feedback screens use.
/// </summary>
public class FeedbackTests : IClassFixture<FeedbackTests.Server>
{
    public class Server : IDisposable
    {
        public readonly string Dir;
        public GaugeFrames Gauge;
        public LANROTEC.FeedbackRenZiJia.Server.TDGage Gage;
        public HeaterPanelStub.Panel Panel;
        public FeedbackHeatServiceClient Feedback;
        public HeatCellServiceClient Cell;
        public readonly IPEndPoint EP = Loop.NewEP();
        List<FObj> served;

        public Server()
        {
            IPEndPoint gauge = Loop.NewEP(), hmi = Loop.NewEP();
            string root = Path.Combine(Path.GetTempPath(), "Feedback" + EP.Port);
            Dir = Path.Combine(root, "Gage1");
            if (Directory.Exists(root))
                Directory.Delete(root, true);
            Directory.CreateDirectory(Dir);
            File.WriteAllText(Path.Combine(Dir, "system.xml"), "<TDGage><OBJ_Port>" + EP.Port + "</OBJ_Port><ServerIPEP>" + gauge
                + "</ServerIPEP><HMI_Port>" + hmi.Port + "</HMI_Port></TDGage>");
            Gauge = new GaugeFrames(gauge);
            Loop.Invoke(() =>
            {
                LineServer.DropServerObjects();   // the warning id is the winder's and IBC's
                var before = LineServer.Objs();
                Environment.CurrentDirectory = root;
                Gage = new LANROTEC.FeedbackRenZiJia.Server.TDGage("Gage1");
                new LANROTEC.FeedbackRenZiJia.Server.OBJProxy.OBJProxy(0, Gage);
                served = LineServer.Objs().Except(before).Where(o => o.ID < 0x80000000).ToList();
                Panel = new HeaterPanelStub.Panel(hmi);
            });
            Feedback = Connect(() => new FeedbackHeatServiceClient());
            Cell = Connect(() => new HeatCellServiceClient());
            Assert.True(Loop.WaitFor(() => Feedback.IsConnectedWithPLC && Feedback.ChannelCnt == 40 && Gauge.Subscribed, 10000));
        }

        /// <summary>A client of the server, connected on the loop, with the server's folder current again.</summary>
        public T Connect<T>(Func<T> create) where T : FObj
        {
            return Loop.Invoke(() =>
            {
                Environment.CurrentDirectory = Dir;
                T c = create();
                FObjSys.Current.Connect_to_Another_OBJSys(EP, c.ID);
                return c;
            });
        }

        /// <summary>The server's objects go (the file bus id is the gauges' and the file bus tests').</summary>
        public void Dispose()
        {
            Loop.Invoke(() => served.ForEach(o => o.Dispose()));
        }
    }

    readonly Server s;

    public FeedbackTests(Server s)
    {
        this.s = s;
    }

    /// <summary>
    /// In auto mode a frame like the one before it (stable bolts) turns its thick band into heats,
    /// which the panel reads from its registers; the layout came from the gauge (80 bolts). The
    /// panel echoes the heats it drives and 010 takes the echo as the heats, so each frame waits
    /// for the echo of the last output.
    /// </summary>
    [Fact]
    public void GaugeFramesInAutoModeBecomeHeatsOnThePanel()
    {
        var fb = s.Gage.mfeedback;
        Loop.Invoke(() => s.Feedback.SetEnable(true));
        Assert.True(Loop.WaitFor(() => s.Feedback.IsAuto));
        DateTime t = DateTime.Now.AddMinutes(5);   // past the heat delay after the last change
        int[] frame = Enumerable.Range(0, 80).Select(i => i >= 20 && i < 30 ? 1100 : 1000).ToArray();
        int n = Loop.Invoke(() => fb.mHeatBuf.mData.Count);
        for (int i = 0; i < 2; i++)
        {
            Assert.True(Loop.WaitFor(() => fb.mHeatBuf.mData.Count == n + i && fb.Currs.SequenceEqual(fb.mHeatCell.Heats)));
            s.Gauge.Push(new RenZiJiaDataEventArgs() { Time = t.AddSeconds(40 * i), EndTime = t.AddSeconds(40 * i + 30),
                RotatePeriod = TimeSpan.FromSeconds(30), RotationCnt = i + 1, Frame = frame });
        }
        Assert.True(Loop.WaitFor(() => s.Panel.Heats.Select(h => (int)h).SequenceEqual(fb.mHeatCell.Heats)
            && s.Panel.Heats.Skip(10).Take(5).All(h => h > s.Panel.Heats[0])));
    }

    /// <summary>
    /// Heats saved under a name are listed, come back as the preheats when loaded, and are gone
    /// from the list once deleted.
    /// </summary>
    [Fact]
    public void HeatFileIsSavedListedLoadedAndDeleted()
    {
        var c = s.Connect(() => new FeedbackHeatServiceClient());
        Assert.True(Loop.WaitFor(() => c.IsConnected && s.Cell.PreHeats != null));
        Loop.Invoke(() => { s.Cell.ClearPreHeats(); s.Cell.ModifyOffset(3, 20); s.Cell.HeatApply(); });
        Assert.True(Loop.WaitFor(() => s.Cell.Heats[3] == 20 && s.Cell.Heats.Sum() == 20));
        Loop.Invoke(() => { c.SaveHeats("p1"); s.Cell.ClearPreHeats(); });
        Assert.True(Loop.WaitFor(() => File.Exists(Path.Combine(s.Dir, "feedbackheats", "p1.xml")) && s.Cell.PreHeats[3] == 0));

        List<string> list = null;
        Loop.Invoke(() => c.GetHeatsFileList((st, l) => list = (List<string>)l, null));
        Assert.True(Loop.WaitFor(() => list != null && list.Contains("p1")));

        Loop.Invoke(() => c.LoadHeatsFile("p1"));
        Assert.True(Loop.WaitFor(() => s.Cell.PreHeats[3] == 20 && c.HeatsProductName == "p1"));

        Loop.Invoke(() => c.DelHeatsFile("p1"));
        list = null;
        Loop.Invoke(() => c.GetHeatsFileList((st, l) => list = (List<string>)l, null));
        Assert.True(Loop.WaitFor(() => list != null && !list.Contains("p1")));
    }

    /// <summary>A snapshot set by a client is listed, read back and kept in snapshot.csv.</summary>
    [Fact]
    public void SnapshotIsKeptAndReadBack()
    {
        var snap = s.Connect(() => new SnapShotBufServiceClient());
        var shot = new LanrotecData_SnapShot()
        {
            Bookmark = 7, BM1_BeginTime = DateTime.Now, BM2_BeginTime = DateTime.Now, OrgBoltNo = 1,
            Thicks = new int[80], Heats = Enumerable.Range(0, 40).ToArray()
        };
        Loop.Invoke(() => snap.Set(shot));
        List<int> list = null;
        LanrotecData_SnapShot got = null;
        Assert.True(Loop.WaitFor(() =>
        {
            snap.GetList((st, l) => list = (List<int>)l, null);
            return list != null && list.Contains(7);
        }));
        Loop.Invoke(() => snap.Get(7, (st, d) => got = (LanrotecData_SnapShot)d, null));
        Assert.True(Loop.WaitFor(() => got != null));
        Assert.Equal(shot.Heats, got.Heats);
        Assert.StartsWith("7,", File.ReadAllLines(Path.Combine(s.Dir, "snapshot.csv"))[1]);
    }

    /// <summary>
    /// Thicknesses written to heatbuf.csv as value/100 come back unchanged (0.29*100 is 28.99...),
    /// and a flat profile, with no peak or valley, breaks up to 0.
    /// </summary>
    [Fact]
    public void HeatRecordsReadBackAndAFlatProfileBreaksUpToZero()
    {
        var d = new LanrotecData_FeedbackHeat() { Thicks = new[] { 29, 1000 }, Heats = new[] { 0 } };
        var back = new LanrotecData_FeedbackHeat();
        Assert.True(back.TryParse(d.GetHeader(), d.ToString()));
        Assert.Equal(d.Thicks, back.Thicks);
        Assert.Equal(0.0, MyMath.BreakUp(new[] { 1000, 1000, 1000, 1000 }));
    }
}
