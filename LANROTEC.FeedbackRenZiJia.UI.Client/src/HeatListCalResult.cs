/*
 * Result codes for a heat list calculation: success or one failure reason.
 */
namespace LANROTEC.FeedbackRenZiJia.UI.Client
{
    public enum HeatListCalResult
    {
        OK,
        Error_NoData,
        Error_DiffWithOrgBoltNo,
        Error_DiffWithRAngle
    }
}
