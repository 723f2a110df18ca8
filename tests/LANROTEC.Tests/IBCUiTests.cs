/*
 * Drives the IBC chart model view against a real IBC server whose PLC is an in-process Modbus
 * slave backed by a register bank. The fixture starts the slave, then the server given its
 * endpoint, then the client shell and view. Both tests share that fixture, so window and paging
 * settings made by one carry into the other. Each test writes registers or the server's record
 * list on the loop, then polls the view until records and axis bounds arrive.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using LANROTEC.IBC.Common;
using LANROTEC.IBC.UI.Client.UIModule;
using LANROTEC.ModbusModule;
using LANROTEC.OBJComponents.Client;
using Xunit;

/// <summary>
/// The non-WPF logic of 013 (IBC screens): the graph's model view on the client shell
/// (SysParam, TDGage) connected to the IBC server on an in-process PLC slave.
/// </summary>
public class IBCUiTests : IClassFixture<IBCUiTests.Gage>
{
    public class Gage : IDisposable
    {
        public PLCRegister Bank = new PLCRegister(65536, 65536);
        public LANROTEC.IBC.Server.TDGage Server;
        public IBCCtrlGraphModelView View;
        readonly string dir = Path.Combine(Path.GetTempPath(), "IBCUiTests_" + Guid.NewGuid().ToString("N"));

        public Gage()
        {
            Directory.CreateDirectory(dir);
            IPEndPoint plc = Loop.NewEP(), ep = Loop.NewEP();
            // The slave is created before the server that is handed its endpoint.
            Loop.Invoke(() => new ServerTCP(Bank, (ushort)plc.Port));
            Server = LineServer.Start("LANROTEC.IBC", plc, ep, name => new LANROTEC.IBC.Server.TDGage(name));
            Loop.Invoke(() =>
            {
                // SysParam reads and writes ibcparam.xml in the working directory.
                string cwd = Environment.CurrentDirectory;
                // SysParam is first touched here so its xml lands in the temp folder; the old
                // working directory is restored even if setting the endpoint throws.
                Environment.CurrentDirectory = dir;
                try { SysParam.Current.ServerEP = ep; }
                finally { Environment.CurrentDirectory = cwd; }
                View = new IBCCtrlGraphModelView();
                View.InitData();
            });
            // Both tests read live PLC values, so the fixture blocks until the client reports its
            // PLC link is up.
            Assert.True(Loop.WaitFor(() => TDGage.Current.mIBCSystemService.PLCos.IsConnectedWithPLC));
        }

        public void Dispose()
        {
            // Removes the objects LineServer started before the temp folder is deleted.
            Loop.Invoke(LineServer.DropServerObjects);
            Directory.Delete(dir, true);
        }
    }

    readonly Gage g;

    public IBCUiTests(Gage g)
    {
        this.g = g;
    }

    /// <summary>
    /// FilmWidth is register 0, FilmWidthSet register 2, InletAirFreq register 6 (012
    /// Gage1/WS.xml); the server samples only while a fan runs.
    /// </summary>
    [Fact]
    public void SampledRecordsReachTheChart_AxesFollowTargetRangeAndAuto()
    {
        var client = TDGage.Current.mIBCSystemService;
        // Page_Main's plan is what brings FilmWidthSet to the client.
        var plan = Loop.Invoke(() => new SetPLCUpdatePlan(client.PLCos, client.Item, "FilmWidthSet"));
        Loop.Invoke(() =>
        {
            g.View.graphParams.WindowSize = 10;
            // Per the summary's mapping: FilmWidth 1490, set point 1500, and a nonzero fan
            // frequency so the server samples.
            g.Bank.SetFloat(0, 1490f); g.Bank.SetFloat(2, 1500f); g.Bank.SetFloat(6, 35f);
        });
        Assert.True(Loop.WaitFor(() => g.View.Values.Count > 0 && g.View.Values.Last().FilmWidth == 1490f
            && g.View.EndTime == g.View.Values.Last().Time
            && g.View.FilmWidth_MaxValue == 1520 && g.View.FilmWidth_MinValue == 1480, 10000));

        Loop.Invoke(() => { g.View.graphParams.DAxisYTarget = 5; g.View.graphParams.DAxisYRange = 10; });
        // The D axis bounds are target plus or minus range: 5 + 10 = 15, 5 - 10 = -5.
        Assert.Equal(new[] { 15.0, -5.0 }, new[] { g.View.D_MaxValue, g.View.D_MinValue });

        Loop.Invoke(() => g.View.graphParams.IsAxisYRangeAuto = true);
        // Auto range sets every fixed bound to NaN; switching it off brings back 1520.
        Assert.True(new[] { g.View.FilmWidth_MaxValue, g.View.FilmWidth_MinValue, g.View.D_MaxValue, g.View.D_MinValue }.All(double.IsNaN));
        Loop.Invoke(() => g.View.graphParams.IsAxisYRangeAuto = false);
        Assert.Equal(1520, g.View.FilmWidth_MaxValue);
        // Keeps the update plan reachable up to here, so it is not collected while the test needs
        // FilmWidthSet.
        GC.KeepAlive(plan);
    }

    /// <summary>
    /// More than 200 records are thinned to 200 points from the first on; WindowSize is the
    /// page; leaving the newest page starts the countdown back to it.
    /// </summary>
    [Fact]
    public void ChartThinsLongWindows_PagesBackAndCountsDownToTheNewest()
    {
        // A zero fan frequency stops sampling, so no new samples mix with the 250 records added
        // below.
        Loop.Invoke(() => g.Bank.SetFloat(6, 0f));
        Assert.True(Loop.WaitFor(() => g.Server.mData.Item.InletAirFreq == 0f));
        DateTime t0 = DateTime.Now;
        Loop.Invoke(() =>
        {
            g.View.graphParams.WindowSize = 1000;
            // FilmWidth equals each record's index, so a page can be checked by value.
            g.Server.mData.CtrlList.AddRange(Enumerable.Range(0, 250)
                .Select(i => new LanrotecData_IBCCtrl { Time = t0.AddSeconds(i), FilmWidth = i }).ToList());
        });
        // 250 records in a 1000-record window exceed 200, so they are thinned to 200 points with
        // the first record kept first.
        Assert.True(Loop.WaitFor(() => g.View.bufferWindow.Record.Count >= 250 && g.View.Values.Count == 200
            && g.View.Values.First() == g.View.bufferWindow.Record.First() && g.View.BeginTime == g.View.Values.First().Time));

        Loop.Invoke(() => g.View.graphParams.WindowSize = 10);
        // A 10-record page shows the newest ten, 240 to 249; Pre steps back to 230 to 239.
        Assert.True(Loop.WaitFor(() => g.View.Values.Select(v => v.FilmWidth).SequenceEqual(Enumerable.Range(240, 10).Select(i => (float)i))));
        Loop.Invoke(() => g.View.Pre());
        Assert.True(Loop.WaitFor(() => g.View.Values.Select(v => v.FilmWidth).SequenceEqual(Enumerable.Range(230, 10).Select(i => (float)i))));
        Assert.Equal(10, g.View.AutoKeepNewestTimeRemaining);
        Assert.True(Loop.WaitFor(() => g.View.AutoKeepNewestTimeRemaining < 10, 3000));

        Loop.Invoke(() => g.View.Newest());
        Assert.True(Loop.WaitFor(() => g.View.bufferWindow.IsKeepNewest && g.View.Values.Count > 0 && g.View.Values.Last().FilmWidth == 249f));
    }
}
