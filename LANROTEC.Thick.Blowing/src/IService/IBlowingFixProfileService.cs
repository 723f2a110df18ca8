/*
 * Adds a read-only profile parameter object to the list-parameter service contract.
 */
using LANROTEC.Thick.Blowing.Common;

namespace LANROTEC.Thick.Blowing.IService
{
    public interface IBlowingFixProfileService : LANROTEC.Thick.Base.IService.IListParamService
    {
        LANROTEC.Thick.Blowing.Common.BlowingFixProfileParam Param { get; }
    }
}
