/*
 * Buffers data records in memory and writes them as CSV batches into a RootPath\yyyy\MM\dd
 * day-folder tree, deleting the oldest day folders once there are more than KeeyDay. Add and
 * AddRange append to the buffer. UpdateAdd picks a file path from the first buffered record's time
 * as soon as rows exist, and calls Flush once SaveRows rows have built up. Flush appends a header
 * plus every buffered row, then clears both the buffer and the path, so the next batch gets a new
 * file. The sorted list of day folders is built by scanning the disk at construction, grows as new
 * days are written, is trimmed by Keep, and is walked by GetPaths to list matching files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Misc;
using System.IO;
using Microsoft.Win32;
using System.ComponentModel;
using FObjBase;

namespace LANROTEC.Thick.RemoteHistory
{
    public delegate void GetPathsReponseHandler(List<string> paths, object state);

    public delegate void GetRootPathReponseHandler(string path, object state);

    /// <summary>
    /// Generic store for records of type T; the members of T used here are Time, which names the
    /// folder and file, and GetHeader and ToString, which give the CSV lines.
    /// </summary>
    public class History<T> : IHistory<T>, IRemoteHistory, INotifyPropertyChanged where T : ILanrotecData
    {
        private string filenamecustom;
        private int keeyday;
        private string rootpath;
        private int saverows;
        private int currrows;

        /// <summary>
        /// Rows waiting to be written. Flush empties it, and CreateCurrPath reads its first
        /// element, so it must be non-empty whenever a path is created.
        /// </summary>
        private List<T> datas = new List<T>();
        /// <summary>
        /// Dates of existing day folders, kept in ascending order so index 0 is the oldest; Keep
        /// removes from the front and Keep(DateTime) appends at the back.
        /// </summary>
        private List<DateTime> dateInRootPath = new List<DateTime>();


        public History(string rootpath)
        {
            // KeeyDay and RootPath are set before InitKeepDay runs because it scans RootPath and
            // prunes down to KeeyDay days; with the default 180, a root holding 200 day folders
            // loses its 20 oldest here.
            KeeyDay = 180;
            SaveRows = 200;
            RootPath = rootpath;
            FileNameCustom = null;
            CurrPath = null;
            CurrRows = 0;

            InitKeepDay();
        }

        public string FileNameCustom
        {
            get { return filenamecustom; }
            set
            {
                if (string.Equals(filenamecustom, value, StringComparison.Ordinal)) return;
                if (filenamecustom != value)
                {
                    // Buffered rows are flushed before the suffix changes, so they land in a file
                    // named with the old suffix and the next batch uses the new one.
                    this.Flush();
                    filenamecustom = value;
                    this.NotifyPropertyChanged("FileNameCustom");
                }

            }
        }
        private int currdays = 0;
        public int CurrDays
        {
            get { return currdays; }
            protected set
            {
                if (currdays == value) return;
                if (currdays != value)
                {
                    currdays = value;
                    this.NotifyPropertyChanged("CurrDays");
                }
            }
        }
        public int KeeyDay
        {
            get { return keeyday; }
            set
            {
                if (keeyday == value) return;
                // Zero or negative values become 1, so Keep leaves at least the newest day folder
                // in place.
                if (value <= 0) value = 1;
                if (keeyday != value)
                {
                    keeyday = value;
                    this.NotifyPropertyChanged("KeeyDay");
                }
            }
        }
        public string RootPath
        {
            get { return rootpath; }
            set
            {
                if (string.Equals(rootpath, value, StringComparison.Ordinal)) return;
                if (rootpath != value)
                {
                    rootpath = value;
                    this.NotifyPropertyChanged("RootPath");
                }
            }
        }
        /// <summary>
        /// No bound is applied here: with a value of 0 or less, every Add after the path has been
        /// created calls Flush.
        /// </summary>
        public int SaveRows
        {
            get { return saverows; }
            set
            {
                if (saverows == value) return;
                if (saverows != value)
                {
                    saverows = value;
                    this.NotifyPropertyChanged("SaveRows");
                }
            }
        }
        public int CurrRows
        {
            get { return currrows; }
            set
            {
                if (currrows == value) return;
                if (currrows != value)
                {
                    currrows = value;
                    this.NotifyPropertyChanged("CurrRows");
                }
            }
        }
        private string currpath = null;
        public string CurrPath
        {
            get { return currpath; }
            set
            {
                if (string.Equals(currpath, value, StringComparison.Ordinal)) return;
                if (currpath != value)
                {
                    currpath = value;
                    this.NotifyPropertyChanged("CurrPath");
                }
            }
        }


        //创建CurrPath
        private void CreateCurrPath()
        {
            // The path comes from the oldest buffered record: a first record stamped 14:05:09
            // gives RootPath\yyyy\MM\dd\14_05_09.csv for its day, or 14_05_09_suffix.csv when
            // FileNameCustom holds suffix.
            if (CurrPath == null)
            {
                //获取最旧的数据的时间
                DateTime time = datas.First().Time;
                // The doubled backslashes in the format string are escapes that print literal
                // separators, so one ToString yields the year\month\day sub-path that InitKeepDay,
                // GetPaths and Keep also rebuild.
                string dirpath = this.RootPath + "\\" + time.ToString(@"yyyy\\MM\\dd");
                System.IO.Directory.CreateDirectory(dirpath);   //路径是一定要存在的，且唯一
                // Registers the record's day in dateInRootPath and may delete the oldest day
                // folders if the count now exceeds KeeyDay.
                Keep(time);

                if (string.IsNullOrEmpty(this.FileNameCustom))
                {
                    this.CurrPath = dirpath + "\\" + time.ToString(@"HH_mm_ss") + ".csv";
                }
                else
                {
                    this.CurrPath = dirpath + "\\" + time.ToString(@"HH_mm_ss") + "_" + this.FileNameCustom + ".csv";
                }

            }
        }

        /// <summary>
        /// Writes nothing when the buffer is empty; otherwise it makes sure a path exists, appends,
        /// then resets CurrRows and CurrPath so the next Add starts a new file.
        /// </summary>
        public void Flush()
        {
            if (datas.Count() == 0) return;
            if (string.IsNullOrEmpty(CurrPath))
            {
                CreateCurrPath();
            }

            // Opened in append mode with GB2312 encoding, so an existing file of the same name is
            // extended rather than replaced.
            StreamWriter sw = new StreamWriter(CurrPath, true, Encoding.GetEncoding("GB2312"));
            // The header comes from the first record and is written at the start of every batch.
            sw.WriteLine(datas[0].GetHeader());
            for (int i = 0; i < datas.Count; i++)
                sw.WriteLine(datas[i].ToString());
            datas.Clear();
            sw.Flush();
            sw.Close();

            CurrRows = 0;
            CurrPath = null;

        }

        #region 接口实现

        /// <summary>
        /// 添加一组数据T
        /// </summary>
        public void AddRange(IEnumerable<T> t_array)
        {

            datas.AddRange(t_array);
            UpdateAdd();
        }

        /// <summary>
        /// 添加T
        /// </summary>
        public void Add(T t)
        {

            datas.Add(t);

            UpdateAdd();
        }
        private void UpdateAdd()
        {
            CurrRows = datas.Count;

            // When the buffer has rows and no path is set, only the path is created on that call
            // and the size check waits for a later Add; otherwise the batch is written once the
            // count reaches SaveRows. With SaveRows 200, the first Add sets the path and the add
            // that brings the count to 200 triggers Flush.
            if (CurrRows >= 1 && CurrPath == null)
            {
                //创建CurrPath
                CreateCurrPath();
            }
            else if (datas.Count >= this.SaveRows)   //检查保存数据
            {
                Flush();
            }
        }
        /// <summary>
        /// 没有远端
        /// </summary>
        public void Apply()
        {
        }

        /// <summary>
        /// 获取文件路径
        /// </summary>
        /// <param name="dt_begin">要包含的更早时间</param>   
        /// <param name="dt_end">要包含的更晚时间</param>
        public void GetPaths(DateTime dt_begin, DateTime dt_end, string profilename, GetPathsReponseHandler return_func, object state)
        {
            // The local store answers at once, invoking return_func on the caller's thread before
            // this method returns.
            List<string> paths = GetPaths(dt_begin, dt_end, profilename);

            return_func(paths, state);
        }

        private List<string> GetPaths(DateTime dt_begin, DateTime dt_end, string profilename)
        {
            List<string> ret = new List<string>();
            // Both patterns expect the HH_mm_ss prefix used by CreateCurrPath; with a profile name
            // it must come after an underscore following the time, and Regex.Escape makes dots and
            // other regex characters in the name match literally. The patterns are not anchored,
            // so they can match inside a longer name.
            Regex regname; if (profilename != null)
            {

                string s = System.Text.RegularExpressions.Regex.Escape(profilename);
                regname = new System.Text.RegularExpressions.Regex(@"\d{2}_\d{2}_\d{2}_.*" + s + @".*\.csv");
            }
            else regname = new Regex(@"\d{2}_\d{2}_\d{2}.*\.csv");

            // Depends on dateInRootPath being ascending: days before dt_begin are skipped and the
            // loop stops at the first day after dt_end. Only the date part of each bound counts,
            // so a range from 10:00 to 11:00 on one day returns every file of that day.
            for (int i = 0; i < dateInRootPath.Count(); i++)
            {
                if (dateInRootPath[i].Date >= dt_begin.Date && dateInRootPath[i].Date <= dt_end.Date)
                {
                    DateTime iday = dateInRootPath[i].Date;
                    string path1 = this.RootPath + "\\" + iday.ToString(@"yyyy\\MM\\dd");
                    DirectoryInfo di1 = new DirectoryInfo(path1);
                    FileSystemInfo[] fsinfos = di1.GetFileSystemInfos();
                    for (int j = 0; j < fsinfos.Count(); j++)
                    {
                        FileSystemInfo fsi = fsinfos[j];
                        // Subfolders of a day folder are left out; each matching file is returned
                        // as a full path built from RootPath.
                        if (fsi.Attributes != FileAttributes.Directory && regname.IsMatch(fsi.Name))
                        {

                            ret.Add(path1 + "\\" + fsi.Name);

                        }
                    }
                }
                else if (dateInRootPath[i].Date > dt_end.Date)
                    break;
            }
            return ret;
        }



        /// <summary>
        /// 获取数据存储系统根目录
        /// </summary>
        public void GetRootPath(GetRootPathReponseHandler return_func, object state)
        {
            // Returns the process working directory, not RootPath.
            string path = System.Environment.CurrentDirectory;
            return_func(path, state);
        }
        #endregion

        /// <summary>
        /// 初始化keepday
        /// </summary>
        private void InitKeepDay()
        {
            // Rebuilds the day list from disk; a missing root is created and the list stays empty,
            // leaving CurrDays at 0.
            dateInRootPath.Clear();

            if (!System.IO.Directory.Exists(RootPath))
            {
                System.IO.Directory.CreateDirectory(RootPath);
                return;
            }
            DirectoryInfo di = new DirectoryInfo(RootPath);

            // The patterns are unanchored, so a folder is accepted if its name contains the
            // required digits anywhere.
            Regex regex_year = new Regex(@"\d{4}");
            Regex regex_month = new Regex(@"\d{2}");
            Regex regex_day = new Regex(@"\d{2}");

            //根目录下的年
            System.Collections.Generic.IEnumerable<System.IO.FileSystemInfo> di1s =
                di.GetFileSystemInfos().Where(fsi => fsi.Attributes == FileAttributes.Directory && regex_year.IsMatch(fsi.Name));
            foreach (var di1 in di1s)
            {
                //年目录下的月
                var di2s = ((DirectoryInfo)di1).GetFileSystemInfos().Where(fsi => fsi.Attributes == FileAttributes.Directory && regex_month.IsMatch(fsi.Name));
                foreach (var di2 in di2s)
                {
                    //月目录下的天
                    var di3s = ((DirectoryInfo)di2).GetFileSystemInfos().Where(fsi => fsi.Attributes == FileAttributes.Directory && regex_day.IsMatch(fsi.Name));
                    foreach (var di3 in di3s)
                    {
                        // Each year, month and day folder triple becomes one DateTime at midnight
                        // of that day.
                        DateTime dt = new DateTime(int.Parse(di1.Name), int.Parse(di2.Name), int.Parse(di3.Name));
                        dateInRootPath.Add(dt);
                    }
                }
            }

            //天目录从老往新进行排列
            dateInRootPath.Sort(delegate(DateTime t1, DateTime t2)
                {
                    // Ascending comparison, so the oldest day is first, which Keep and GetPaths
                    // depend on.
                    if (t1 > t2) return 1;
                    else if (t1 == t2) return 0;
                    else return -1;
                });

            CurrDays = dateInRootPath.Count;

            // Prunes folders already beyond the limit at startup and sets CurrDays.
            Keep();     //开始时清除设定天数之前的历史记录
        }

        /// <summary>
        /// 删除超出保存天数的最旧的天目录
        /// </summary>
        private void Keep()
        {
            // Deletes whole day folders, their files included, from the oldest end until at most
            // KeeyDay remain; with KeeyDay 3 and four days listed, only the first is removed.
            while (dateInRootPath.Count() > KeeyDay)
            {
                string path = this.RootPath + "\\" + dateInRootPath.First().ToString(@"yyyy\\MM\\dd");
                System.IO.Directory.Delete(path, true);
                dateInRootPath.RemoveAt(0);
            }
            CurrDays = dateInRootPath.Count;
        }
        private void Keep(DateTime dt)
        {
            // A day that is already last in the list is not added again, so repeated writes on one
            // day leave the count unchanged; a new day is appended and may push the oldest one
            // out.
            if (dateInRootPath.Count() > 0)
            {
                if (dateInRootPath.Last().Date == dt.Date) return;
            }
            dateInRootPath.Add(dt.Date);
            Keep();
        }

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised synchronously on the thread that changed the property.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
        }
        #endregion
    }
}
