/*
 * Snapshot store keyed by an int bookmark: Get and GetList answer through an AsyncCBHandler
 * callback, while Set and Del return nothing.
 */
using LANROTEC.FeedbackRenZiJia.Common;
using FObjBase;

namespace LANROTEC.FeedbackRenZiJia.IService
{
    public interface ISnapShotBuf
    {
        void Get(int bookmark, AsyncCBHandler AsyncDelegate, object AsyncState);
        void Set(LanrotecData_SnapShot f);
        void Del(int bookmark);
        void GetList(AsyncCBHandler AsyncDelegate, object AsyncState);
    }
}
