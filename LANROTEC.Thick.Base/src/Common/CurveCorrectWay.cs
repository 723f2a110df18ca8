/*
 * Chosen through ICurveService.CorrectWay; each member names how one calibration point adjusts the
 * whole curve.
 */
namespace LANROTEC.Thick.Base.Common
{
    //定标曲线矫正有两种方式，一种是拉伸方式，一种是线性平移方式
    public enum CurveCorrectWay
    {
        OnePointIsScale,
        OnePointIsOffset
    }
}
