using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using FObjBase;

namespace ThickTcpUiInWindow
{
    /// <summary>
    /// Saves data to the CSV file SavePath; Save reports a bool to its callback.
    /// </summary>
    public interface ISaveManager
    {
        string SavePath { get; set; }
        void Save(AsyncCBHandler AsyncDelegate, object AsyncState);
    }

    /// <summary>
    /// Takes a copy of the data (Backup), then writes it (Output) on a worker thread, which calls
    /// Return with the result.
    /// </summary>
    public abstract class SaveManager : ISaveManager, INotifyPropertyChanged
    {
        public string SavePath { get; set; }

        AsyncCBHandler mAsyncDelegate;
        object mAsyncState;

        /// <summary>
        /// Keeps the folder of the previous path and names the file by the time.
        /// </summary>
        public void PreSave()
        {
            string dir = Path.GetDirectoryName(SavePath);
            if (string.IsNullOrEmpty(dir))
                dir = "C:\\";
            SavePath = Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".csv");
        }

        public void Save(AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            mAsyncDelegate = AsyncDelegate;
            mAsyncState = AsyncState;
            if (!Backup())
            {
                Return(false);
                return;
            }
            new Thread(Output).Start();
        }

        protected abstract bool Backup();
        protected abstract void Output();

        protected void Return(bool succ)
        {
            mAsyncDelegate?.Invoke(mAsyncState, succ);
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
