using System;
using System.Linq;
using System.Net;
using BriveNia;
using LANROTEC.Thick.Base.Common;
using Misc;
using Xunit;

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
}
