using System.Threading;
using BriveNia;
using LANROTEC.Thick.Blowing.Server;
using Xunit;
using PUSH = DORRETEC.PUSH_DATA_INTERFACE;

/// <summary>
/// The fixed-frame gauge (007) serves the object ids of 016, whose server the gauge tests run; its
/// haul-off detect runs here without a server, on a board client fed the roll input as the board
/// pushes it.
/// </summary>
public class BlowingTests
{
    /// <summary>
    /// Input 11 (the roll) is active low; each pulse, timed at its middle, is one roll perimeter
    /// (314 mm): a pulse every 0.5 s is 37.7 m/min.
    /// </summary>
    [Fact]
    public void RollPulsesGiveTheFilmVelocity()
    {
        var board = Loop.Invoke(() => new QuaviVo7());
        var detect = Loop.Invoke(() =>
        {
            var d = new BlowingDetect();
            d.Init(board);
            return d;
        });
        for (int i = 0; i < 4; i++)
        {
            Loop.Invoke(() => board.PushInfo(null, OBJSYS_CMDNO.APP_INTERFACE, PUSH.PUSH_IO, new PUSH.Pack_PushIO { istatus = 0xFBFF }.ToBytes()));
            Thread.Sleep(100);
            Loop.Invoke(() => board.PushInfo(null, OBJSYS_CMDNO.APP_INTERFACE, PUSH.PUSH_IO, new PUSH.Pack_PushIO { istatus = 0xFFFF }.ToBytes()));
            Thread.Sleep(400);
        }
        Assert.InRange(Loop.Invoke(() => detect.FilmVelocity), 33, 43);
    }

    /// <summary>With one rotation counted, a rotation before the held ones does not exist.</summary>
    [Fact]
    public void ARotationBeforeTheHeldOnesDoesNotExist()
    {
        var board = Loop.Invoke(() => new QuaviVo7());
        var detect = Loop.Invoke(() =>
        {
            var d = new BlowingDetect();
            d.Init(board);
            return d;
        });
        Loop.Invoke(() => board.PushInfo(null, OBJSYS_CMDNO.APP_INTERFACE, PUSH.PUSH_IO, new PUSH.Pack_PushIO { istatus = 0xFEFF }.ToBytes()));
        Assert.Equal(1, Loop.Invoke(() => detect.RotationCnt));
        System.DateTime t;
        Assert.Equal(BlowingDetect.GetLimitTimeResult.NOEXIST, Loop.Invoke(() => detect.GetLimitTime(-1, 25, out t)));
    }
}
