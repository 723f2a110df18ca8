using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FObjBase;
using LANROTEC.Modbus;
using LANROTEC.OBJComponents.Client;
using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.Server;
using LANROTEC.OBJComponents.Server.OBJProxy;
using Xunit;

public class OBJComponentsTests
{
    /// <summary>A PLC-mapped or synced object, as the winder/IBC/weigher items are.</summary>
    public class Item : INotifyPropertyChanged
    {
        public float Speed { get; set; }
        public string Name { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
    }

    public class Rec
    {
        public int N { get; set; }
    }

    [Fact]
    public void PropertiesSyncBothWaysAndAnObjectAddedLaterGetsItsValues()
    {
        var ep = Loop.NewEP();
        var a = new Item() { Speed = 1, Name = "a" };
        var b = new Item() { Speed = 2, Name = "b" };
        var ca = new Item();
        var cb = new Item();
        var client = Loop.Invoke(() =>
        {
            new SyncProp_OBJProxy(0, 0x600100, new Dictionary<string, INotifyPropertyChanged>() { { "A", a }, { "B", b } });
            FObjSys.Current.Start_Conn_Server(ep, 0x600100);
            var c = new SyncPropServiceClient(0x600100, new Dictionary<string, INotifyPropertyChanged>() { { "A", ca } });
            FObjSys.Current.Connect_to_Another_OBJSys(ep, c.ID);
            return c;
        });
        Assert.True(Loop.WaitFor(() => ca.Name == "a" && ca.Speed == 1));

        Loop.Invoke(() => a.Speed = 5);
        Assert.True(Loop.WaitFor(() => ca.Speed == 5));
        Loop.Invoke(() => ca.Name = "from client");
        Assert.True(Loop.WaitFor(() => a.Name == "from client"));

        Loop.Invoke(() => client.Add("B", cb));
        Assert.True(Loop.WaitFor(() => cb.Name == "b" && cb.Speed == 2));
    }

    [Fact]
    public void ClientPlanMakesTheServerReadAndWriteThePlc()
    {
        var plcEP = Loop.NewEP();
        var ep = Loop.NewEP();
        var regs = new LANROTEC.ModbusModule.PLCRegister(16, 32);
        var item = new Item();
        var plcos = Loop.Invoke(() =>
        {
            new LANROTEC.ModbusModule.ServerTCP(regs, (ushort)plcEP.Port);
            var p = new PLCProxySystem();
            var plc = new ModbusMapper_Client(new ClientTCP(plcEP));
            p.PLCs.Add(plc);
            p.ObjNames.Add("Item", item);
            p.DRMap.Add(plc.MapDataToRegs(PLCAddressArea.Register, 10, REG_TYPE.INT16, 1, item, "Speed"));
            p.Init();
            new PLCProxySystem_OBJProxy(0, 0x600200, p);
            FObjSys.Current.Start_Conn_Server(ep, 0x600200, 0x600201);
            return p;
        });
        // Connected to the PLC before the client comes, so the client learns it from the first read of all values.
        Assert.True(Loop.WaitFor(() => plcos.IsConnectedWithPLC));

        var citem = new Item();
        var client = Loop.Invoke(() =>
        {
            var c = new PLCProxySystemServiceClient(0x600200, new Dictionary<string, INotifyPropertyChanged>() { { "Item", citem } });
            FObjSys.Current.Connect_to_Another_OBJSys(ep, c.GetIDs());
            new SetPLCUpdatePlan(c, citem, "Speed");
            return c;
        });
        Assert.True(Loop.WaitFor(() => client.IsConnectedWithPLC));

        Loop.Invoke(() => regs.D_regs[10] = 123);
        Assert.True(Loop.WaitFor(() => item.Speed == 123));
        Loop.Invoke(() => item.Speed = -7);
        Assert.True(Loop.WaitFor(() => regs.D_regs[10] == unchecked((ushort)-7)));
    }

    [Fact]
    public void BufferWindowFollowsTheNewestRecordsAndPagesBack()
    {
        var ep = Loop.NewEP();
        var buffer = new Buffer<Rec>();
        var window = Loop.Invoke(() =>
        {
            for (int i = 0; i < 25; i++)
                buffer.Add(new Rec() { N = i });
            new Buffer_OBJProxy<Rec>(0, 0x600300, buffer);
            FObjSys.Current.Start_Conn_Server(ep, 0x600300);
            var c = new BufferServiceClient<Rec>(0x600300);
            var w = new BufferWindow<Rec>(c, 10);
            FObjSys.Current.Connect_to_Another_OBJSys(ep, c.ID);
            return w;
        });
        Assert.True(Loop.WaitFor(() => window.Record.Count == 10 && window.Record[0].N == 15 && window.Record[9].N == 24));

        Loop.Invoke(() => buffer.Add(new Rec() { N = 25 }));
        Assert.True(Loop.WaitFor(() => window.Record.Count == 10 && window.Record[0].N == 16 && window.Record[9].N == 25));

        Loop.Invoke(() => window.MovePrePage());
        Assert.True(Loop.WaitFor(() => window.Record.Count == 10 && window.Record[0].N == 6 && window.Record[9].N == 15));
    }

    [Fact]
    public void WarningIsRaisedEnabledFromTheClientAndReset()
    {
        var ep = Loop.NewEP();
        var ws = Loop.Invoke(() => new WarningSystem());
        var client = Loop.Invoke(() =>
        {
            new WarningSystem_OBJProxy(0, 0x600400, ws);
            FObjSys.Current.Start_Conn_Server(ep, 0x600400);
            var c = new WarningServiceClient(0x600400);
            FObjSys.Current.Connect_to_Another_OBJSys(ep, c.GetIDs());
            return c;
        });
        Assert.True(Loop.WaitFor(() => client.Enable));

        // The log may hold records of an earlier run (warning_newest.csv).
        int logged = Loop.Invoke(() => ws.NewestList.Count);
        Loop.Invoke(() => ws.Add(3, "fan", ERR_STATE.ALARM));
        Assert.True(Loop.WaitFor(() => client.ReasonList.Count == 1 && client.NewestList.Count == logged + 1));

        Loop.Invoke(() => client.Enable = false);
        Assert.True(Loop.WaitFor(() => !ws.Enable));

        Loop.Invoke(() => client.Reset());
        Assert.True(Loop.WaitFor(() => client.ReasonList.Count == 0 && client.NewestList.Count == 0));
    }

    [Fact]
    public void AlarmSpellingsRaiseAndClearAndAnOwnersResetEventLeavesTheLists()
    {
        Loop.Invoke(() =>
        {
            var ws = new WarningSystem();
            int logged = ws.NewestList.Count;
            ws.Add(1, "a", ERR_STATE.ERR_STATE_HAPPEN);
            ws.Add(2, "b", ERR_STATE.HAPPENING);
            ws.Add(1, "a", ERR_STATE.ERR_STATE_RECOVER);
            ws.Add(2, "b", ERR_STATE.NORMAL);
            Assert.Equal(0, ws.ReasonList.Count);
            Assert.Equal(logged + 4, ws.NewestList.Count);

            int resets = 0;
            ws.ResetEvent = () => resets++;
            ws.Add(1, "a", ERR_STATE.ALARM);
            ws.Reset();
            Assert.Equal(1, resets);
            Assert.Equal(1, ws.ReasonList.Count);
            ws.Add(1, "a", ERR_STATE.CLEAR);
            Assert.Equal(0, ws.ReasonList.Count);
        });
    }
}
