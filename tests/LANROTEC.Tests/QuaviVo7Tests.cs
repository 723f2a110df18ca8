using System;
using System.Linq;
using System.Net;
using BriveNia;
using LANROTEC.Thick.Base.Common;
using Misc;
using Xunit;
using PUSH = DORRETEC.PUSH_DATA_INTERFACE;

/// <summary>
/// BriveNia.QuaviVo7 against the board stand-in (stubs/BoardStub) over loopback, both on the
/// test loop. The board's objects have fixed ids, so one board and one QuaviVo7 serve the tests.
/// </summary>
public class QuaviVo7Tests
{
    static readonly QuaviVo7 qv = Loop.Invoke(() =>
    {
        IPEndPoint ep = SharedBoard.EP;
        var q = new QuaviVo7();
        q.Connect(ep);
        return q;
    });

    [Fact]
    public void ConnectsAndReadsTheBoardParameters()
    {
        // The board drives a servo (func_enable 0x0E); QuaviVo7 starts with VF0.
        Assert.True(Loop.WaitFor(() => qv.IsConnected && qv.MotorType == MOTORTYPE.SERVO));
    }

    [Fact]
    public void RuntoStopsAtTheTargetAndLeavesTheScannedGrid()
    {
        Assert.True(Loop.WaitFor(() => qv.IsConnected));
        int from = Loop.Invoke(() => qv.Position), to = from + 600;
        Loop.Invoke(() => { qv.SetVelocity(16000); qv.Runto(to); });
        Assert.True(Loop.WaitFor(() => qv.IsFinish && qv.Position == to));
        int[] grid = Loop.Invoke(() => { int[] d; qv.GetGrid(DIRECTION.FORWARD, from / 10, 61, out d); return d; });
        Assert.True(grid.All(v => v.ISVALIDATA()));
    }

    [Fact]
    public void TimeGridEventBringsTheAdSamples()
    {
        BriveNia.TimeGridEventArgs got = null;
        TimeGridEventHandler h = (s, e) => got = e;
        Loop.Invoke(() => qv.TimeGridEvent += h);
        Assert.True(Loop.WaitFor(() => got != null));
        Loop.Invoke(() => qv.TimeGridEvent -= h);
        Assert.Equal(100, got.Data.Length);
        Assert.Equal(TimeSpan.FromTicks(12800), got.Ts);
    }

    [Fact]
    public void SetOutputChangesTheMaskedOutputs()
    {
        Assert.True(Loop.WaitFor(() => qv.IsConnected));
        Loop.Invoke(() => qv.SetOutput(0x0006, 0x0004));
        Assert.True(Loop.WaitFor(() => (qv.OStatus & 0x0006) == 0x0004));
    }

    /// <summary>
    /// A short (v1) IO push has no change bits: they come from the inputs held before.
    /// </summary>
    [Fact]
    public void ShortIoPushGivesTheChangedInputs()
    {
        IStatusChangedEventArgs got = null;
        Loop.Invoke(() =>
        {
            var q = new QuaviVo7();
            q.IStatusChangedEvent += (s, e) => got = e;
            q.PushInfo(null, OBJSYS_CMDNO.APP_INTERFACE, PUSH.PUSH_IO, new PUSH.Pack_PushIO { istatus = 0xFFEF }.ToBytes());
        });
        Assert.Equal(0x0010, got.IChanged);
        Assert.Equal(0xFFEF, got.IStatus);
    }
}
