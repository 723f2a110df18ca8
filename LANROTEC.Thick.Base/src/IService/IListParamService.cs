/*
 * Manages stored parameter sets by product name; listing and reading finish asynchronously through
 * an AsyncCBHandler callback that gets the caller's state back.
 */
using FObjBase;

namespace LANROTEC.Thick.Base.IService
{
    public interface IListParamService
    {
        void Apply();
        void GetList(AsyncCBHandler AsyncDelegate, object AsyncState);
        void Del(string productname);
        void Read(string productname, AsyncCBHandler AsyncDelegate, object AsyncState);
    }
}
