/*
 * Holds the watchdog's reconnect threshold and a fixed speed ratio.
 */
namespace BriveNia
{
    partial class QuaviVo7
    {
        const int ReConnectTGridMaxCnt = 3;
        const double SpeedScale = 10000 / 6200.0;
    }
}
