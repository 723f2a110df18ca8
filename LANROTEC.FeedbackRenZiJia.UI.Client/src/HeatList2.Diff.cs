using LANROTEC.FeedbackRenZiJia.Common;

namespace LANROTEC.FeedbackRenZiJia.UI.Client
{
    public partial class HeatList2
    {
        /// <summary>
        /// The difference of the two records, as the server's heat buffer takes it: thickness is
        /// Data2 (newer) minus Data1, heat is Data1 minus Data2. Only records of one origin bolt
        /// and one rotation angle are compared; otherwise CalResult says why and nothing changes.
        /// </summary>
        bool UpdateD()
        {
            if (!flydata1.IsVaild || !flydata2.IsVaild)
                CalResult = HeatListCalResult.Error_NoData;
            else if (flydata1.OrgBoltNo != flydata2.OrgBoltNo)
                CalResult = HeatListCalResult.Error_DiffWithOrgBoltNo;
            else if (flydata1.RAngle != flydata2.RAngle)
                CalResult = HeatListCalResult.Error_DiffWithRAngle;
            else
                CalResult = HeatListCalResult.OK;
            if (CalResult != HeatListCalResult.OK)
                return false;

            Org_ThickPercentDiff = MyMath.GetDiff(ThickPercents[1], ThickPercents[0]);
            Org_HeatDiff = MyMath.GetDiff(Heats[0], Heats[1]);
            return true;
        }
    }
}
