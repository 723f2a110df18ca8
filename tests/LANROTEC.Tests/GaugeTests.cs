using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using FObjBase;
using LANROTEC.Thick.Base.Client;
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.BulkDataModule;
using LANROTEC.Thick.RemoteHistory;
using Xunit;
using ScanGage = LANROTEC.Thick.BlowingScan.Server.TDGage;

/// <summary>
/// The AD board stand-in of the test process: its objects have fixed ids, so there is one.
/// Read EP on the loop. The gauge takes the board at a second endpoint, so that its link is its
/// own, made after it starts as at a real start (FObjSys shares one link per endpoint).
/// </summary>
static class SharedBoard
{
    static IPEndPoint ep, gaugeEP;

    public static IPEndPoint GaugeEP
    {
        get
        {
            if (gaugeEP == null)
            {
                IPEndPoint board = EP;   // the board's objects answer at every endpoint
                gaugeEP = Loop.NewEP();
                FObjSys.Current.Start_Conn_Server(gaugeEP);
            }
            return gaugeEP;
        }
    }

    public static IPEndPoint EP
    {
        get
        {
            if (ep == null)
            {
                ep = Loop.NewEP();
                new BoardStub.Board(ep);
            }
            return ep;
        }
    }
}

/// <summary>
/// The scanning blowing gauge (016) started as LANROTEC.Start starts it: TDGage("Gage1") and its
/// OBJProxys in a fresh folder whose Gage1/sysparam.xml is the shipped one, pointed at this
/// process's board and server port. 007 serves the same object ids, so this is the one gauge of
/// the test process. The folder also holds a damaged curve.xml with a good backup (the server
/// restores it and raises a warning) and a warningsystem.xml keeping warnings 10 minutes.
/// </summary>
static class Gauge
{
    public static readonly IPEndPoint EP = Loop.NewEP();
    public static readonly string Dir = Path.Combine(Path.GetTempPath(), "Gauge" + EP.Port, "Gage1");
    public static object Proxies;
    public static readonly ScanGage Gage = Start();

    static ScanGage Start([CallerFilePath] string src = "")
    {
        if (Directory.Exists(Path.GetDirectoryName(Dir)))
            Directory.Delete(Path.GetDirectoryName(Dir), true);
        Directory.CreateDirectory(Dir);
        string shipped = Path.Combine(Path.GetDirectoryName(src), "..", "..", "LANROTEC.Thick.BlowingScan", "Gage1");
        string sys = File.ReadAllText(Path.Combine(shipped, "sysparam.xml"));
        File.Copy(Path.Combine(shipped, "gsample.xml"), Path.Combine(Dir, "gsample.xml"));
        File.WriteAllText(Path.Combine(Dir, "curve.xml"), "<CurveCollection>");
        File.WriteAllText(Path.Combine(Dir, "curve.xml.bak"), "<CurveCollection />");
        File.WriteAllText(Path.Combine(Dir, "warningsystem.xml"), "<WarningSystem><Duration>600</Duration></WarningSystem>");
        string dir = Dir, ep = EP.ToString();   // the lambda runs on the loop while this type initialises
        var started = Loop.Invoke(() =>
        {
            File.WriteAllText(Path.Combine(dir, "sysparam.xml"), sys.Replace("127.0.0.1:20010", SharedBoard.GaugeEP.ToString()).Replace("</SysParam>", "<LocalEP>" + ep + "</LocalEP></SysParam>"));
            Environment.CurrentDirectory = Path.GetDirectoryName(dir);
            var g = new ScanGage("Gage1");
            return Tuple.Create(g, new LANROTEC.Thick.BlowingScan.Server.OBJProxy.OBJProxys(0, g));
        });
        Proxies = started.Item2;
        var gage = started.Item1;
        Assert.True(Loop.WaitFor(() => gage.mDynArea.QUAVIVOIsConnect, 10000));
        return gage;
    }

    /// <summary>
    /// A client of the gauge, connected on the loop; the server's files are in its folder again
    /// (other servers of the tests change the working directory).
    /// </summary>
    public static T Connect<T>(Func<T> create) where T : FObj
    {
        if (Gage == null)   // started off the loop, before the client
            throw new InvalidOperationException();
        return Loop.Invoke(() =>
        {
            Environment.CurrentDirectory = Dir;
            T c = create();
            FObjSys.Current.Connect_to_Another_OBJSys(EP, c.ID);
            return c;
        });
    }
}

/// <summary>
/// The gauge's jobs, each through the server's proxy and the client class the screens use.
/// </summary>
public class GaugeTests : IClassFixture<GaugeTests.Server>
{
    /// <summary>
    /// Starts the gauge; its proxies go when these tests are done, as the file bus tests serve
    /// the file bus id again.
    /// </summary>
    public class Server : IDisposable
    {
        public Server()
        {
            Assert.NotNull(Gauge.Gage);
        }

        public void Dispose()
        {
            Loop.Invoke(() =>
            {
                foreach (var f in Gauge.Proxies.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance))
                    ((FObj)f.GetValue(Gauge.Proxies)).Dispose();
            });
        }
    }

    [Fact]
    public void InitParamChangeIsAppliedAndReadBackByAnotherClient()
    {
        // -1 until the server's parameters arrive
        var a = Gauge.Connect(() => new InitParamService { ReStartDelay = -1 });
        Assert.True(Loop.WaitFor(() => a.ReStartDelay >= 0));
        int delay = Loop.Invoke(() => a.ReStartDelay) + 7;
        Loop.Invoke(() => { a.ReStartDelay = delay; a.Apply(); });
        var b = Gauge.Connect(() => new InitParamService { ReStartDelay = -1 });
        Assert.True(Loop.WaitFor(() => b.ReStartDelay == delay));
        Assert.Contains("<ReStartDelay>" + delay + "<", File.ReadAllText(Path.Combine(Gauge.Dir, "initparam.xml")));
    }

    [Fact]
    public void FixModePushesTheBoardTimeGridAsThicknessToFixService()
    {
        var fix = Gauge.Connect(() => new FixService());
        TimeGridEventArgs got = null;
        Loop.Invoke(() => fix.RegistTimeGridEvent((s, e) => got = e));
        Assert.True(Loop.WaitFor(() => got != null));
        Assert.Equal(100, got.data.Length);
        Assert.Equal(TimeSpan.FromTicks(12800), got.ts);
    }

    /// <summary>
    /// Line curve AD 40000 → 0, 20000 → 2000: the board's AD (about 30000) reads (40000 - AD) / 10.
    /// </summary>
    [Fact]
    public void AppliedCurveTurnsTheBoardADIntoThickness()
    {
        var curve = Gauge.Connect(() => new CurveService());
        var dyn = Gauge.Connect(() => new DynAreaService());
        Assert.True(Loop.WaitFor(() => curve.Curves.Count > 0));
        Loop.Invoke(() =>
        {
            curve.Flag = CurveType.Line;
            curve.Curves.Clear();
            curve.Curves.Add(new CurveCell { AD = 40000, RevisedAD = 40000, Value = 0 });
            curve.Curves.Add(new CurveCell { AD = 20000, RevisedAD = 20000, Value = 2000 });
            curve.Apply();
        });
        Assert.True(Loop.WaitFor(() => dyn.mDynArea.AD > 20000 && Math.Abs(dyn.mDynArea.Thick - (40000 - dyn.mDynArea.AD) / 10) <= 1));
    }

    /// <summary>
    /// A scan started by a client with the shipped sample settings (gsample.xml) goes to the sample
    /// position first, reads the sample's AD there, then scans on beyond the sample window.
    /// </summary>
    [Fact]
    public void ScanTakesTheSampleAtItsPosition()
    {
        var sample = Gauge.Connect(() => new GetSampleService());
        var gage = Gauge.Connect(() => new TDGageService());
        Assert.True(Loop.WaitFor(() => sample.Interval > 0));
        Loop.Invoke(() => gage.StartP1());
        try
        {
            Assert.True(Loop.WaitFor(() => sample.Samples[0].AD > 20000, 30000));
            Assert.True(Loop.WaitFor(() => Gauge.Gage.mQuaviVo.Position > 2000, 30000));
        }
        finally
        {
            Loop.Invoke(() => { gage.StartP2(STARTP2_MODE.SOURCE); sample.Enable = false; sample.Apply(); });
            Loop.WaitFor(() => !Gauge.Gage.mGetSample.Enable);   // saved in the gauge's folder
        }
    }

    /// <summary>
    /// A scan correction on a fresh gauge shows Ing at the client at once, scans the board and
    /// ends at Progress 100 with the group's average AD of the board (about 30000). Its velocity,
    /// VAccuracy, is raised first so that the passes are short.
    /// </summary>
    [Fact]
    public void ScanCorrectionShowsItsStateAtOnceAndEndsWithTheBoardsAverage()
    {
        var corr = Gauge.Connect(() => new ScanCorrService());
        var init = Gauge.Connect(() => new InitParamService { ReStartDelay = -1 });
        Assert.True(Loop.WaitFor(() => corr.PosLen > 0 && init.ReStartDelay >= 0));
        Loop.Invoke(() => { init.VAccuracy = 12000; init.Apply(); });
        Assert.True(Loop.WaitFor(() => Gauge.Gage.mGMScanCorr.Velocity == 12000));
        Loop.Invoke(() => { corr.ScanTimer = 1; corr.Start(0); });
        Assert.True(Loop.WaitFor(() => corr.Ing, 2000));
        Assert.True(Loop.WaitFor(() => corr.Progress == 100 && !corr.Ing, 60000));
        Assert.True(Loop.WaitFor(() => Math.Abs(corr.Group0.AvgAD - 30000) < 3000));
    }

    [Fact]
    public void ProductProfileIsSavedListedReadAndDeleted()
    {
        var profile = Gauge.Connect(() => new ProfileService());
        Assert.True(Loop.WaitFor(() => profile.PName != null));
        Loop.Invoke(() => { profile.PName = "PE35"; profile.Target = 35; profile.Apply(); });
        List<string> list = null;
        Assert.True(Loop.WaitFor(() =>
        {
            profile.GetList((s, r) => list = (List<string>)r, null);
            return list != null && list.Contains("PE35");
        }));
        ProfileParam read = null;
        Loop.Invoke(() => profile.Read("PE35", (s, r) => read = (ProfileParam)r, null));
        Assert.True(Loop.WaitFor(() => read != null));
        Assert.Equal(35, read.target);

        list = null;
        Loop.Invoke(() => profile.Del("PE35"));
        Assert.True(Loop.WaitFor(() =>
        {
            profile.GetList((s, r) => list = (List<string>)r, null);
            return list != null && !list.Contains("PE35");
        }));
    }

    [Fact]
    public void PasswordListFromTheServerAuthorisesAndRefuses()
    {
        var a = Gauge.Connect(() => new PasswordService());
        Loop.Invoke(() =>
        {
            a.PWs.Clear();
            a.PWs.Add(new PasswordCell { Password = "1234", Level = 2 });
            a.Apply();
        });
        var b = Gauge.Connect(() => new PasswordService());
        Assert.True(Loop.WaitFor(() => b.PWs.Count == 1));
        Assert.Equal(AUTHORIZE_RESULT.OK, b.Authorize("1234", 2));
        Assert.Equal(AUTHORIZE_RESULT.ERR_LEVEL, b.Authorize("1234", 3));
        Assert.Equal(AUTHORIZE_RESULT.ERR_PW, b.Authorize("4321", 1));
        var server = Gauge.Gage.mPassword;
        Assert.Equal(new[] { AUTHORIZE_RESULT.OK, AUTHORIZE_RESULT.ERR_LEVEL, AUTHORIZE_RESULT.ERR_PW },
            Loop.Invoke(() => new[] { server.Authorize("1234", 2), server.Authorize("1234", 3), server.Authorize("4321", 1) }));
    }

    /// <summary>
    /// A scan's frame needs the haul-off's turns, which the board stand-in does not give (and the
    /// detect holds a turn to 4-18 min): the frames go into the gauge's bulk store as
    /// GM_BlowingScan puts a solved scan. They reach a bulk client, and the history the gauge
    /// writes of each closed frame is listed by the remote history client.
    /// </summary>
    [Fact]
    public void GaugeFramesReachABulkClientAndTheRemoteHistoryListsThem()
    {
        var bulk = Gauge.Connect(() => new BulkDataServiceClient());
        var history = Gauge.Connect(() => new RemoteHistorySerivceClient(LANROTEC.Thick.Base.OBJ_INTERFACE.OBJ_INTERFACE_ID.REMOTEHISTORY_ID));
        Assert.True(Loop.WaitFor(() => bulk.IsReady && history.IsConnected));
        int count = Loop.Invoke(() => bulk.Count);
        Loop.Invoke(() =>
        {
            int[] frame = Enumerable.Repeat(350, Gauge.Gage.mBulk.NBolts).ToArray();
            for (int i = 0; i < 3; i++)   // a frame is closed by the next (the first after a scan start is not)
                Gauge.Gage.mBulk.Add(frame, FR_DATA_TYPE.L, DateTime.Now);
        });
        Assert.True(Loop.WaitFor(() => bulk.Count == count + 3 && history.CurrRows > 0));

        List<string> paths = null;
        Loop.Invoke(() =>
        {
            history.Flush();
            history.GetPaths(DateTime.Today, DateTime.Now, null, (p, state) => paths = p, null);
        });
        Assert.True(Loop.WaitFor(() => paths != null && paths.Count > 0));
        Assert.Contains(File.ReadAllLines(paths.Last(), System.Text.Encoding.GetEncoding("GB2312")), l => l.Contains(",3.50,3.50,"));   // 350 written in hundreds
    }

    /// <summary>
    /// The damaged curve.xml restored at the start is a warning (code 10) that drives the alarm
    /// output (bit OutIdxOfWarning - 1 clear); a client's reset silences it. The client gets the
    /// server's settings (Duration 600 of warningsystem.xml) with both lists empty.
    /// </summary>
    [Fact]
    public void RestoredFileWarningRingsUntilAClientResetsIt()
    {
        var warn = Gauge.Connect(() => new WarningService());
        Assert.True(Loop.WaitFor(() => warn.Duration == 600));
        Assert.True(Loop.WaitFor(() => warn.ReasonList.Any(r => r.ErrCode == 10)));
        Assert.True(Loop.WaitFor(() => (Gauge.Gage.mQuaviVo.OStatus & 0x0008) == 0));
        Loop.Invoke(() => warn.Reset());
        Assert.True(Loop.WaitFor(() => (Gauge.Gage.mQuaviVo.OStatus & 0x0008) != 0));
        Assert.Equal(10, Loop.Invoke(() => (int)Gauge.Gage.mWarning.ErrCode));
    }
}
