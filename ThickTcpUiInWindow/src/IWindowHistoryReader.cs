using System.Collections.Generic;

namespace ThickTcpUiInWindow
{
    /// <summary>
    /// A window that reads downloaded history files (Window_RemoteHistory opens it).
    /// </summary>
    public interface IWindowHistoryReader
    {
        bool? ShowDialog(IEnumerable<string> paths, string productName);
    }
}
