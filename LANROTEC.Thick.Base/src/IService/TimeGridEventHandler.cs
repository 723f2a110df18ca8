/*
 * Signature for time-grid events, which are registered through IFixService.
 */
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.IService
{
    public delegate void TimeGridEventHandler(object sender, TimeGridEventArgs e);
}
