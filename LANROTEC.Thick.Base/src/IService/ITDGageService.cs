/*
 * Issues motion commands; StartP2 takes a STARTP2_MODE, and one overload adds a target position.
 */
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.IService
{
    public interface ITDGageService
    {
        void StartP1();
        void StartP2(STARTP2_MODE mode);
        void StartP2(STARTP2_MODE mode, int targetpos);
    }
}
