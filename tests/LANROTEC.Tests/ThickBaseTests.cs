using System.Collections.Generic;
using System.Linq;
using BriveNia;
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.Server;
using Misc;
using Xunit;

/// <summary>
/// Rules of the thick gauge (004) that its jobs rest on, driven directly: the calibration curve,
/// the film edge search, the reject filter and the scan correction.
/// </summary>
public class ThickBaseTests
{
    [Fact]
    public void CurveMapsADToThicknessAndFollowsOneAndTwoPointRevisions()
    {
        var curve = new CurveCollection();
        foreach (CurveType type in new[] { CurveType.Line, CurveType.E })
        {
            curve.Flag = type;
            // Every point of the default curve (AD falling as thickness rises) maps to its value.
            foreach (CurveCell c in curve.Curves.ToList())
                Assert.InRange(curve.AD2Value(c.AD, AD2ValueFlag.Revised), c.Value - 1, c.Value);
        }

        // One point (scale): the sample now reads 27765 where the curve has 30850 (88 um).
        curve.ModifyExChange(new List<CurveCollection.ExChange> { new CurveCollection.ExChange { OrgAD = 30850, CurrAD = 27765 } });
        curve.ReviseCurve();
        Assert.InRange(curve.AD2Value(27765, AD2ValueFlag.Revised), 87, 88);
        Assert.InRange(curve.AD2Value(30850, AD2ValueFlag.NoRevised), 87, 88);

        // Two points: each sample's new reading maps to its own thickness.
        curve.ModifyExChange(new List<CurveCollection.ExChange>
        {
            new CurveCollection.ExChange { OrgAD = 30850, CurrAD = 30000 },
            new CurveCollection.ExChange { OrgAD = 8409, CurrAD = 7800 }
        });
        curve.ReviseCurve();
        Assert.InRange(curve.AD2Value(30000, AD2ValueFlag.Revised), 87, 88);
        Assert.InRange(curve.AD2Value(7800, AD2ValueFlag.Revised), 351, 352);

        // A curve of one point has no segment: it gives no value.
        while (curve.Curves.Count > 1) curve.Curves.RemoveAt(1);
        Assert.Equal(-1, curve.AD2Value(20000, AD2ValueFlag.NoRevised));
    }

    [Fact]
    public void ScanHistoryRowReadsBackTheHundredthsItWrote()
    {
        var h = new LanrotecData_ScanHistory { Time = new System.DateTime(2020, 1, 1), Shift = 29, Target = 3500, Alarm = 57, BoltCnt = 2, BoltNo1st = 1, Data = new[] { 113, 115 } };
        var back = new LanrotecData_ScanHistory();
        Assert.True(back.TryParse(h.GetHeader(), h.ToString()));
        Assert.Equal(new[] { 29, 3500, 57 }, new[] { back.Shift, back.Target, back.Alarm });
        Assert.Equal(new[] { 113, 115 }, back.Data);
        Assert.Equal(114, back.Avg);
    }

    [Fact]
    public void BorderSearchFindsTheFilmEdgesInAFrame()
    {
        // Air reads 50000, film 30000 from grid 300 to 599; 10 um per grid.
        int[] frame = Enumerable.Range(0, 800).Select(i => i >= 300 && i < 600 ? 30000 : 50000).ToArray();
        var bs = new BorderSearch() { TempAD = 50000, IsBreakDetect = false };

        Assert.True(bs.FindFilm(DIRECTION.FORWARD, 10, 0, frame));
        Assert.Equal(new[] { 3000, 5990 }, new[] { bs.Border_Forw.Begin, bs.Border_Forw.End });
        Assert.Equal(4495, bs.Mid);
        // The backward pass, with the frame starting at grid 100, fills the other border.
        Assert.True(bs.FindFilm(DIRECTION.BACKWARD, 10, 100, frame.Skip(100).ToArray()));
        Assert.Equal(new[] { 3000, 5990 }, new[] { bs.Border_Backw.Begin, bs.Border_Backw.End });

        // No film, and a film narrower than the sensor's safety width, are not taken.
        Assert.False(bs.FindFilm(DIRECTION.FORWARD, 10, 0, Enumerable.Repeat(50000, 800).ToArray()));
        int[] narrow = Enumerable.Range(0, 800).Select(i => i >= 400 && i < 500 ? 30000 : 50000).ToArray();
        Assert.False(bs.FindFilm(DIRECTION.FORWARD, 10, 0, narrow));
        Assert.Equal(3000, bs.Border_Forw.Begin);
    }

    [Fact]
    public void RejectBlanksASpikeAndItsNeighbours()
    {
        int[] frame = Enumerable.Repeat(6000, 890).ToArray();
        frame[400] = 1000;
        var reject = new Reject() { Enable = true };

        reject.DoFrameFilter(6000, 0, frame);

        Assert.Equal(MyBase.NULL_VALUE, frame[400]);
        Assert.Equal(MyBase.NULL_VALUE, frame[398]);
        Assert.Equal(6000, frame[390]);
        Assert.Equal(6000, frame[410]);

        // Disabled, the frame is left as it came; the result is still shown.
        int[] frame2 = Enumerable.Repeat(6000, 890).ToArray();
        frame2[400] = 1000;
        reject.Enable = false;
        reject.DoFrameFilter(6000, 0, frame2);
        Assert.Equal(1000, frame2[400]);
        Assert.Equal(MyBase.NULL_VALUE, reject.RejectDatas[400]);
    }

    [Fact]
    public void ScanCorrectionScalesADsToTheGroupAverage()
    {
        GM_ScanCorr corr = Loop.Invoke(() => new GM_ScanCorr(new QuaviVo7(), "no_such_scancorr.csv"));
        // Group 0 over grids 500..599: the forward curve dips to 500, the backward one rises to
        // 1500; elsewhere both read 1000.
        int[] forw = Enumerable.Range(0, 1125).Select(i => i >= 500 && i < 600 ? 500 : 1000).ToArray();
        int[] backw = Enumerable.Range(0, 1125).Select(i => i >= 500 && i < 600 ? 1500 : 1000).ToArray();
        corr.Groups[0].Make(forw, backw);
        // A new valid span (mm, 8 per grid) averages the curves over grids 0..999.
        corr.ValidEnd = 7992;
        Assert.Equal(1000, corr.Groups[0].AvgAD);

        int[] dat = { 800, 800 };
        corr.CorrectADs(DIRECTION.FORWARD, 599, dat);
        Assert.Equal(new[] { 800, 800 }, dat);

        corr.Enable = true;
        corr.CorrectADs(DIRECTION.FORWARD, 599, dat);
        Assert.Equal(new[] { 1600, 800 }, dat);
        dat = new[] { 800 };
        corr.CorrectADs(DIRECTION.BACKWARD, 550, dat);
        Assert.Equal(533, dat[0]);
    }

    [Fact]
    public void ScanCorrectionKeepsItsAverageOnReloadAndBearsAShorterGroup()
    {
        string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString("N") + ".csv");
        GM_ScanCorr corr = Loop.Invoke(() => new GM_ScanCorr(new QuaviVo7(), path));
        corr.Groups[0].Make(Enumerable.Repeat(1000, 1125).ToArray(), Enumerable.Repeat(1000, 1125).ToArray());
        corr.Save();
        GM_ScanCorr again = Loop.Invoke(() => new GM_ScanCorr(new QuaviVo7(), path));
        System.IO.File.Delete(path);
        Assert.Equal(1000, again.Groups[0].AvgAD);

        // Group 1 calibrated over fewer grids than group 0: grids past its end are left as read.
        corr.Groups[1].Make(Enumerable.Repeat(1000, 1000).ToArray(), Enumerable.Repeat(1000, 1000).ToArray());
        corr.ValidEnd = 8001;
        corr.Enable = true;
        int[] dat = { 800 };
        corr.CorrectADs(DIRECTION.FORWARD, 1100, dat);
        Assert.Equal(800, dat[0]);
    }
}
