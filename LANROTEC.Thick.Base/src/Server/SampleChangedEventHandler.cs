/*
 * Callback that receives the changed GSample directly, with no sender argument.
 */
namespace LANROTEC.Thick.Base.Server
{
    public delegate void SampleChangedEventHandler(GSample gsample);
}
