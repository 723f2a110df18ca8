using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using FObjBase;
using LANROTEC.ModbusModule;
using LANROTEC.OBJComponents.Client;
using LANROTEC.Thick.Blowing.Server;
using LANROTEC.Thick.Blowing.Server.OBJProxy;
using LANROTEC.Weight.Client;
using LANROTEC.Weight.Common;
using Xunit;
using WeightID = LANROTEC.Weight.OBJ_INTERFACE.OBJ_INTERFACE;

public class WeightTests : IClassFixture<WeightTests.Server>
{
    /// <summary>
    /// The weigher server as 005's MainWindow starts it (TDGage("Gage1") on the poll loop) on an
    /// in-process PLC slave, reading the film speed from a real 007 BlowingDetect served here, with
    /// the client the weigher screens use.
    /// </summary>
    public class Server : IDisposable
    {
        const uint BlowingDetectID = LANROTEC.Thick.Blowing.OBJ_INTERFACE.OBJ_INTERFACE_ID.BDETECT_ID;
        public PLCRegister Bank = new PLCRegister(65536, 65536);
        public BlowingDetect Detect;
        public WeightSystemClient Client;
        public IPEndPoint EP = Loop.NewEP();
        BlowingDetect_OBJProxy detectProxy;
        List<FObj> aside;

        public Server()
        {
            IPEndPoint plc = Loop.NewEP(), blowing = Loop.NewEP(), ep = EP;
            Loop.Invoke(() =>
            {
                new ServerTCP(Bank, (ushort)plc.Port);
                // The scanning gauge of GaugeTests serves the same id for the whole run (and pushes
                // to its subscribers by id): its objects step aside under id 0 while this class runs.
                aside = LineServer.Objs().Where(o => o.ID == BlowingDetectID).ToList();
                aside.ForEach(o => o.ID = 0);
                Detect = new BlowingDetect();
                detectProxy = new BlowingDetect_OBJProxy(0, Detect);
                FObjSys.Current.Start_Conn_Server(blowing);
            });
            LineServer.Start("LANROTEC.Weight", plc, ep, name =>
            {
                File.WriteAllText(Path.Combine(name, "system.xml"),
                    "<TDGage><OBJ_Port>" + ep.Port + "</OBJ_Port><BlowingEP>" + blowing + "</BlowingEP></TDGage>");
                File.WriteAllText(Path.Combine(name, "weightsystem.xml"), "<WeightSystem><FlowInterval>1</FlowInterval></WeightSystem>");
                return new LANROTEC.Weight.Server.TDGage(name);
            });
            Loop.Invoke(() =>
            {
                // 021's TDGage starts with three weighers of four bins; the server's BinCnts follow.
                Client = new WeightSystemClient(new[] { 4, 4, 4 });
                FObjSys.Current.Connect_to_Another_OBJSys(ep, Client.GetIDs());
            });
            Assert.True(Loop.WaitFor(() => Client.PLCos.IsConnectedWithPLC && Client.Items.Count == 1));
        }

        public void Dispose()
        {
            Loop.Invoke(() =>
            {
                // The weigher's objects: 0x200-0x2FF, its warnings 0x300-0x302.
                foreach (var o in LineServer.Objs().Where(o => o.ID >= 0x200 && o.ID < 0x400))
                    o.Dispose();
                detectProxy.Dispose();
                aside.ForEach(o => o.ID = BlowingDetectID);
            });
        }
    }

    readonly Server s;

    public WeightTests(Server s)
    {
        this.s = s;
    }

    /// <summary>
    /// Gage1/WS.xml: Items[0].MixPDisp_n is register 206+2n, MixDisp_n 230+2n, CurrentFlow 106,
    /// BucketValveIsOpen coil 102; Accessory.TotalFlow register 2.
    /// </summary>
    [Fact]
    public void BucketValveOpeningWritesAMixRecordAndTheFlowIsRecordedEachInterval()
    {
        var mix = Loop.Invoke(() =>
        {
            var c = new BufferServiceClient<LanrotecData_Mix>(WeightID.WEIGHTS_OBJ_MIX_ID(0));
            FObjSys.Current.Connect_to_Another_OBJSys(s.EP, c.ID);
            return new BufferWindow<LanrotecData_Mix>(c, 10);
        });
        var flows = Loop.Invoke(() => new BufferWindow<LanrotecData_Flow>(s.Client.FlowList, 10));
        Loop.Invoke(() =>
        {
            for (int n = 1; n <= 4; n++)
            {
                s.Bank.SetFloat(206 + 2 * n, 10f * n);
                s.Bank.SetFloat(230 + 2 * n, 0.5f * n);
            }
        });
        Assert.True(Loop.WaitFor(() => s.Client.Items[0].Ingredients[3].MixDisp == 2f));
        Loop.Invoke(() => s.Bank.SetBool(102, true));
        Assert.True(Loop.WaitFor(() => mix.Record.Any(r =>
            r.Items.Select(i => i.PDisp).SequenceEqual(new[] { 10f, 20f, 30f, 40f })
            && r.Items.Select(i => i.Disp).SequenceEqual(new[] { 0.5f, 1f, 1.5f, 2f }))));

        // Every second (weightsystem.xml), but nothing while the total flow is below 5.
        Loop.Invoke(() => { s.Bank.SetFloat(2, 4f); s.Bank.SetFloat(106, 4f); });
        System.Threading.Thread.Sleep(2500);
        Loop.Invoke(() => { s.Bank.SetFloat(2, 60f); s.Bank.SetFloat(106, 60f); });
        Assert.True(Loop.WaitFor(() => flows.Record.Any(r => r.Total == 60f && r.Items[0].Flow == 60f)));
        Assert.DoesNotContain(Loop.Invoke(() => flows.Record.ToList()), r => r.Total == 4f);
    }

    /// <summary>The velocity is cut to one decimal and written to Accessory.CurrentVelocitySet (register 18).</summary>
    [Fact]
    public void FilmSpeedOfTheBlowingGaugeReachesThePlcAndTheScreens()
    {
        Loop.Invoke(() => s.Detect.FilmVelocity = 12.37);
        Assert.True(Loop.WaitFor(() => s.Bank.GetFloat(18) == 12.3f && s.Client.Accessory.CurrentVelocitySet == 12.3f));
    }

    /// <summary>A mix line from the history file reads back into a fresh record, as the buffer loads it.</summary>
    [Fact]
    public void AMixLineParsesIntoAFreshRecord()
    {
        var m = new LanrotecData_Mix() { Time = new DateTime(2020, 1, 2, 3, 4, 5), Total = 12.5f };
        for (int n = 1; n <= 4; n++) m.Items.Add(new LanrotecData_MixItem() { Disp = 0.5f * n, PDisp = 10f * n });
        var r = new LanrotecData_Mix();
        Assert.True(r.TryParse(m.GetHeader(), m.ToString()));
        Assert.Equal(new[] { 0.5f, 1f, 1.5f, 2f }, r.Items.Select(i => i.Disp));
    }
}
