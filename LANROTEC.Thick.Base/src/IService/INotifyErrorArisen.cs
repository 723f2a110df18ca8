/*
 * Exposes an error event whose handler receives the sender and ErrorArisenEventArgs.
 */
namespace LANROTEC.Thick.Base.IService
{
    // 错误出现的事件
    public interface INotifyErrorArisen
    {
        event ErrorArisenEventHander ErrorArisenEvent;
    }
    public delegate void ErrorArisenEventHander(object sender, ErrorArisenEventArgs e);
}
