using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using FObjBase;
using LANROTEC.ModbusModule;
using LANROTEC.OBJComponents.Client;
using LANROTEC.OBJComponents.Common;
using LANROTEC.Winder.Client;
using Xunit;

/// <summary>
/// Starts a line server as LANROTEC.Start does: in a fresh folder, TDGage("Gage1") reads the
/// part's shipped Gage1/WS.xml (its PLC endpoint replaced by plc) and a system.xml giving its port.
/// </summary>
static class LineServer
{
    public static T Start<T>(string part, IPEndPoint plc, IPEndPoint ep, Func<string, T> create, [CallerFilePath] string src = "")
    {
        string root = Path.Combine(Path.GetTempPath(), "LineServer" + ep.Port);
        if (Directory.Exists(root))
            Directory.Delete(root, true);
        string dir = Path.Combine(root, "Gage1");
        Directory.CreateDirectory(dir);
        string ws = File.ReadAllText(Path.Combine(Path.GetDirectoryName(src), "..", "..", part, "Gage1", "WS.xml"));
        File.WriteAllText(Path.Combine(dir, "WS.xml"), ws.Replace("127.0.0.1:1502", plc.ToString()));
        File.WriteAllText(Path.Combine(dir, "system.xml"), "<TDGage><OBJ_Port>" + ep.Port + "</OBJ_Port></TDGage>");
        return Loop.Invoke(() =>
        {
            DropServerObjects();
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = root;
            try { return create("Gage1"); }
            finally { Environment.CurrentDirectory = cwd; }
        });
    }

    /// <summary>
    /// Winder and IBC (and the feedback's warning) serve the same object ids 0x1F0200-0x1F03FF, and
    /// FObjSys answers with the first object of an id: a server's objects go before the next starts.
    /// </summary>
    public static void DropServerObjects()
    {
        foreach (FObj o in Objs().Where(o => o.ID >= 0x1F0200 && o.ID < 0x1F0400))
            o.Dispose();
    }

    /// <summary>A copy of the objects of the object system.</summary>
    public static System.Collections.Generic.List<FObj> Objs()
    {
        return new System.Collections.Generic.List<FObj>((System.Collections.Generic.List<FObj>)typeof(FObjSys)
            .GetField("objs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(FObjSys.Current));
    }
}

public class WinderTests : IClassFixture<WinderTests.Server>
{
    /// <summary>The winder server on an in-process PLC slave, with the clients the winder screens use.</summary>
    public class Server : IDisposable
    {
        public PLCRegister Bank = new PLCRegister(65536, 65536);
        public WinderSystemServiceClient Client;
        public WarningServiceClient Warnings;

        public Server()
        {
            IPEndPoint plc = Loop.NewEP(), ep = Loop.NewEP();
            Loop.Invoke(() => new ServerTCP(Bank, (ushort)plc.Port));
            LineServer.Start("LANROTEC.Winder", plc, ep, name => new LANROTEC.Winder.Server.TDGage(name));
            Loop.Invoke(() =>
            {
                Client = new WinderSystemServiceClient();
                Warnings = new WarningServiceClient(LANROTEC.Winder.OBJ_INTERFACE.OBJ_INTERFACE.WARNING_OBJ_ID);
                FObjSys.Current.Connect_to_Another_OBJSys(ep, Client.GetIDs());
                FObjSys.Current.Connect_to_Another_OBJSys(ep, Warnings.GetIDs());
            });
            Assert.True(Loop.WaitFor(() => Client.PLCos.IsConnectedWithPLC));
        }

        public void Dispose()
        {
            Loop.Invoke(LineServer.DropServerObjects);
        }
    }

    readonly Server s;

    public WinderTests(Server s)
    {
        this.s = s;
    }

    [Fact]
    public void ClientValueReachesThePlcAndPlcValueReachesTheClient()
    {
        // Items[1].TensionKgSet is register 206, Items[0].MeasureLen register 100 (Gage1/WS.xml).
        Loop.Invoke(() => s.Client.Items[1].TensionKgSet = 12.5f);
        Assert.True(Loop.WaitFor(() => s.Bank.GetFloat(206) == 12.5f));

        Loop.Invoke(() => new SetPLCUpdatePlan(s.Client.PLCos, s.Client.Items[0], "MeasureLen"));
        Loop.Invoke(() => s.Bank.SetFloat(100, 350f));
        Assert.True(Loop.WaitFor(() => s.Client.Items[0].MeasureLen == 350f));
    }

    /// <summary>
    /// Error bits are read without any screen's plan; a normally-on bit (OffIsError) alarms while
    /// off, and the outer winder's codes are shifted by 10.
    /// </summary>
    [Fact]
    public void WinderErrorBitsRaiseAndClearInnerAndOuterAlarms()
    {
        var reasons = Loop.Invoke(() => new BufferWindow<LanrotecData_WarningHistory>(s.Warnings.ReasonList, 50));
        // IsError_Fan (code 1, normally on) reads off from the zeroed PLC.
        Assert.True(Loop.WaitFor(() =>
            reasons.Record.Any(r => r.ErrCode == 1 && r.Description.StartsWith("内"))
            && reasons.Record.Any(r => r.ErrCode == 11 && r.Description.StartsWith("外")), 10000));

        // Coil 109: Items[0].IsError_Fan; coil 212: Items[1].IsError_AirRollerNoReady (code 4).
        Loop.Invoke(() => { s.Bank.SetBool(109, true); s.Bank.SetBool(212, true); });
        Assert.True(Loop.WaitFor(() => !reasons.Record.Any(r => r.ErrCode == 1)
            && reasons.Record.Any(r => r.ErrCode == 14 && r.Description.StartsWith("外"))));
    }
}
