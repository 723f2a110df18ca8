/*
 * Adds CSV file persistence to Buffer. The constructor fills the buffer from the file, any
 * BufferChanged sets a dirty flag, and a DispatcherTimer writes the whole buffer back every
 * saveInterval minutes while that flag is set. The file is GB2312 text with a header line taken
 * from the first record and one line per record, both parsed and produced by T.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Threading;
using LANROTEC.OBJComponents.Common;

namespace LANROTEC.OBJComponents.Server
{
    public class BufferStorage<T> : Buffer<T> where T : LANROTEC.Thick.RemoteHistory.ILanrotecData, new()
    {
        DispatcherTimer timer;
        string FilePath;
        TimeSpan SaveInterval = TimeSpan.FromMinutes(5);
        bool hasChanged = false;

        /// <summary>
        /// saveInterval is in minutes. With 0 or less no timer is created, and since Save is called
        /// only from the tick, changes are then never written.
        /// </summary>
        public BufferStorage(string filepath, int saveInterval = 5, int capacity = 1000)
            : base(capacity)
        {
            this.FilePath = filepath;
            this.SaveInterval = TimeSpan.FromMinutes(saveInterval);
            Load();

            if (saveInterval > 0)
            {
                // A DispatcherTimer ticks on the thread that created it and only while that
                // thread's dispatcher runs, so Save runs there.
                timer = new DispatcherTimer();
                timer.Interval = this.SaveInterval;
                timer.Tick += new EventHandler(timer_Tick);
                timer.Start();
            }

            // Subscribing after Load keeps the records read from the file from marking the buffer
            // as changed.
            this.BufferChanged += new NotifyBufferChangedEventHandler<T>(BufferStorage_BufferChanged);
        }

        void BufferStorage_BufferChanged(object sender, NotifyBufferChangedEventArgs<T> e)
        {
            hasChanged = true;
        }

        void timer_Tick(object sender, EventArgs e)
        {
            if (hasChanged)
            {
                Save();
            }
        }

        void Load()
        {
            // Load replaces the current contents. A missing header leaves the buffer empty, lines
            // that T rejects are skipped, and any exception, such as a missing file, is swallowed,
            // keeping the records read so far.
            if (string.IsNullOrEmpty(FilePath)) return;
            Reset();
            hasChanged = false;
            try
            {
                using (StreamReader sr = new StreamReader(FilePath, Encoding.GetEncoding("GB2312")))
                {
                    string csvHeader = sr.ReadLine();
                    if (string.IsNullOrEmpty(csvHeader)) return;
                    while (!sr.EndOfStream)
                    {
                        T t = new T();
                        if (t.TryParse(csvHeader, sr.ReadLine()))
                        {
                            this.Add(t);
                        }
                    }
                }

            }
            catch (Exception)
            {
            }
        }

        void Save()
        {
            if (string.IsNullOrEmpty(FilePath)) return;
            if (!hasChanged) return;

            // An empty buffer has no first record to supply the header, so the file is deleted
            // instead of written.
            hasChanged = false;
            if (list.Count == 0)
            {
                File.Delete(FilePath);
            }
            else
            {
                using (StreamWriter sw = new StreamWriter(FilePath, false, Encoding.GetEncoding("GB2312")))
                {
                    sw.WriteLine(list[0].GetHeader());
                    for (int ii = 0; ii < list.Count; ii++)
                        sw.WriteLine(list[ii].ToString());
                    sw.Flush();
                    sw.Close();
                }
            }
        }

    }
}
