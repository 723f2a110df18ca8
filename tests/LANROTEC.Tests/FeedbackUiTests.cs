using System;
using System.IO;
using System.Linq;
using System.Net;
using LANROTEC.FeedbackRenZiJia.UI.Client;
using LANROTEC.Thick.Blowing.IService;
using Xunit;

/// <summary>
/// The non-WPF logic of 011 (heater-feedback screens): the heat-list comparison of two scans
/// (HeatList2 -> SnapShotList -> HeatListHelper) on the client shell (SysParam, TDGage) connected
/// to the feedback server of FeedbackTests.
/// </summary>
public class FeedbackUiTests : IClassFixture<FeedbackTests.Server>
{
    readonly FeedbackTests.Server s;

    public FeedbackUiTests(FeedbackTests.Server s)
    {
        this.s = s;
    }

    /// <summary>
    /// A scan, a heat change (+20 on channel 5) and a scan 10 % thinner at bolts 10-11 (channel 5)
    /// and 10 % thicker at bolts 50-51: the newest two are compared as the server compares them
    /// (thickness new - old in percent, heat old - new), the live snapshot entry carries the
    /// difference, the helper fits heat per thickness, and Auto's factor becomes the heat cell's
    /// Kp (80 bolts, 40 channels from the gauge).
    /// </summary>
    [Fact]
    public void HeatChangeBetweenScans_IsDiffedFittedAndSetAsKp()
    {
        var fb = s.Gage.mfeedback;
        HeatList2 h2 = null;
        SnapShotList snaps = null;
        HeatListHelper helper = null;
        var c = Loop.Invoke(() =>
        {
            Environment.CurrentDirectory = s.Dir;   // SysParam keeps feedbackrenzijiaparam.xml here
            SysParam.Current.ServerEP = s.EP;
            SysParam.Current.ThickEP = Loop.NewEP();
            return TDGage.Current;
        });
        Assert.True(Loop.WaitFor(() => c.mFeedback.NBolts == 80 && c.mFeedback.ChannelCnt == 40));
        Loop.Invoke(() =>
        {
            h2 = new HeatList2();
            h2.Init();
            snaps = new SnapShotList();
            snaps.Init(h2);
            helper = new HeatListHelper();
            helper.Init(snaps);
        });

        DateTime t = DateTime.Now.AddMinutes(5);   // past the heat delay after the change
        int n = Loop.Invoke(() => fb.mHeatBuf.mData.Count);
        int[] frame = Enumerable.Range(0, 80).Select(i => i == 30 || i == 31 ? 1100 : i == 32 || i == 33 ? 900 : 1000).ToArray();
        for (int i = 0; i < 2; i++)   // bookmarks count from 0, which HeatList2 already holds
        {
            s.Gauge.Push(new RenZiJiaDataEventArgs() { Time = t.AddSeconds(40 * i), EndTime = t.AddSeconds(40 * i + 30),
                RotatePeriod = TimeSpan.FromSeconds(30), RotationCnt = i + 1, Frame = frame });
            Assert.True(Loop.WaitFor(() => fb.mHeatBuf.mData.Count == n + i + 1));
        }
        Loop.Invoke(() => { s.Cell.ClearPreHeats(); s.Cell.ModifyOffset(5, 20); s.Cell.HeatApply(); });
        Assert.True(Loop.WaitFor(() => fb.mHeatCell.Heats[5] == 20 && fb.mHeatCell.Heats.Sum() == 20));
        s.Gauge.Push(new RenZiJiaDataEventArgs() { Time = t.AddSeconds(80), EndTime = t.AddSeconds(110),
            RotatePeriod = TimeSpan.FromSeconds(30), RotationCnt = 3,
            Frame = frame.Select((v, i) => i == 10 || i == 11 ? 900 : i == 50 || i == 51 ? 1100 : v).ToArray() });
        Assert.True(Loop.WaitFor(() => fb.mHeatBuf.mData.Count == n + 3 && c.mHeatBuf.LastBM == fb.mHeatBuf.LastBM));

        Loop.Invoke(() => h2.UpdateBookmark());
        Assert.True(Loop.WaitFor(() => h2.flydata1.IsVaild && h2.flydata2.IsVaild && h2.CalResult == HeatListCalResult.OK
            && snaps.CurrData != null && snaps.CurrData.Heats == h2.Org_HeatDiff && h2.Org_HeatDiff[5] != 0));
        Assert.Equal(Enumerable.Range(0, 80).Select(i => i == 10 || i == 11 ? -10 : i == 50 || i == 51 ? 10 : 0), h2.Org_ThickPercentDiff);
        Assert.Equal(Enumerable.Range(0, 40).Select(i => i == 5 ? -20 : 0), h2.Org_HeatDiff);
        // Per channel: -10 at 5, +10 at 25 against heat -20 at 5.
        Assert.Equal(Math.Sqrt(200.0 / 390), helper.CurrHeatThickR, 6);
        Assert.Equal(1.0, helper.CurrFactor, 6);

        double kp = Loop.Invoke(() => c.mHeatCell.Kp);
        Loop.Invoke(() => helper.Auto());
        Assert.Equal(1, helper.OrgBoltNo);
        Assert.Equal(helper.CurrFactor, helper.Factor);
        Assert.NotEqual(kp, c.mHeatCell.Kp);
        Assert.Equal(helper.Factor, c.mHeatCell.Kp);
    }
}
