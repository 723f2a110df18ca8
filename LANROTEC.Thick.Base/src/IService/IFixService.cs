/*
 * Adds or removes TimeGridEventHandler listeners, which receive TimeGridEventArgs.
 */
namespace LANROTEC.Thick.Base.IService
{
    public interface IFixService
    {
        void RegistTimeGridEvent(TimeGridEventHandler handler);
        void UnRegistTimeGridEvent(TimeGridEventHandler handler);
    }
}
