/*
 * Declares the buffer change kinds, the handler delegate that receives
 * NotifyBufferChangedEventArgs<T>, and an interface exposing BufferChanged.
 */
namespace LANROTEC.OBJComponents.Common
{
    public enum NotifyBufferChangedAction
    {
        Add = 0,
        Remove = 1,
        Replace = 2,
        Reset = 4,
        IsConnected = 5,
    }

    public delegate void NotifyBufferChangedEventHandler<T>(object sender, NotifyBufferChangedEventArgs<T> e);

    public interface INotifyBufferChanged<T>
    {
        event NotifyBufferChangedEventHandler<T> BufferChanged;
    }
}
