/*
 * Buffers timestamped records in memory and writes them as CSV files under RootPath/yyyy/MM/dd,
 * one file per flush, named by the time of the first buffered record. Add and AddRange append to
 * the buffer. The first record opens a file path through CreateCurrPath, and once the buffer
 * reaches SaveRows a later add triggers Flush, which writes the buffer out and clears it. A sorted
 * list of day folders, scanned at construction and extended as new days get files, drives both
 * pruning to KeeyDay days and the date-range search in GetPaths. Every property change raises
 * PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
#pragma warning disable 169, 67

namespace LANROTEC.Thick.RemoteHistory
{
    public class History<T> : IHistory<T> where T : ILanrotecData
    {
        #region 变量
        /// <summary>
        /// Records not yet written; Flush clears it after writing them out.
        /// </summary>
        List<T> datas = new List<T>();
        string filenamecustom;
        int keeyday;
        int currdays = 0;
        /// <summary>
        /// Day folders known to exist, holding dates only and kept sorted oldest first; Keep
        /// deletes from the front, and GetPaths stops scanning once it passes the end date.
        /// </summary>
        List<DateTime> dateInRootPath = new List<DateTime>();
        string rootpath;
        /// <summary>
        /// Target file for the current buffer; null means the next added record picks a new file
        /// name.
        /// </summary>
        string currpath = null;
        int saverows;
        int currrows;
        #endregion
        #region 属性
        /// <summary>
        /// Changing the suffix first flushes the buffer, so rows already buffered go to the file
        /// named with the old suffix, because CurrPath was fixed when the first of them arrived.
        /// </summary>
        public string FileNameCustom { get { return filenamecustom; } set { if (filenamecustom != value) { Flush(); filenamecustom = value; NotifyPropertyChanged("FileNameCustom"); } } }
        public int CurrDays { get { return currdays; } protected set { if (currdays != value) { currdays = value; NotifyPropertyChanged("CurrDays"); } } }
        /// <summary>
        /// Values of zero or less become 1. A new value takes effect at the next pruning, which
        /// runs only at construction or when a new day folder is recorded.
        /// </summary>
        public int KeeyDay { get { return keeyday; } set { if (value <= 0) value = 1; if (keeyday != value) { keeyday = value; NotifyPropertyChanged("KeeyDay"); } } }
        /// <summary>
        /// Only stores the value; the day list is not rescanned, so pruning and GetPaths keep using
        /// the dates found under the constructor's root, plus days added since.
        /// </summary>
        public string RootPath { get { return rootpath; } set { if (rootpath != value) { rootpath = value; NotifyPropertyChanged("RootPath"); } } }
        public int SaveRows { get { return saverows; } set { if (saverows != value) { saverows = value; NotifyPropertyChanged("SaveRows"); } } }
        public int CurrRows { get { return currrows; } set { if (currrows != value) { currrows = value; NotifyPropertyChanged("CurrRows"); } } }
        public string CurrPath { get { return currpath; } set { if (currpath != value) { currpath = value; NotifyPropertyChanged("CurrPath"); } } }
        #endregion
        #region 公开方法
        public History(string rootpath)
        {
            // The limits are set before InitKeepDay so that the first scan prunes to 180 days.
            KeeyDay = 180;
            SaveRows = 200;
            RootPath = rootpath;
            // The field is already null here, so this assignment neither flushes nor raises
            // PropertyChanged.
            FileNameCustom = null;
            CurrPath = null;
            CurrRows = 0;
            InitKeepDay();
        }
        #endregion
        #region 保存函数
        /// <summary>
        /// Builds the path from the Time of the first buffered record, so it is reached only after
        /// a record is buffered; First() throws on an empty list. A record stamped 08:15:30 with
        /// suffix "A" gives &lt;day folder&gt;/08_15_30_A.csv. The day is also passed to Keep(dt),
        /// which may delete the oldest day folders.
        /// </summary>
        void CreateCurrPath()
        {
            if (CurrPath == null)
            {
                DateTime dt = datas.First().Time;
                string path = Path.Combine(RootPath, dt.ToString("yyyy"), dt.ToString("MM"), dt.ToString("dd"));
                if (!System.IO.Directory.Exists(path)) System.IO.Directory.CreateDirectory(path);
                Keep(dt);
                if (string.IsNullOrEmpty(FileNameCustom))
                    CurrPath = Path.Combine(path, dt.ToString(@"HH_mm_ss") + ".csv");
                else
                    CurrPath = Path.Combine(path, dt.ToString(@"HH_mm_ss") + "_" + FileNameCustom + ".csv");
            }
        }

        /// <summary>
        /// Appends the buffered rows to CurrPath, with a header line taken from the first record.
        /// Afterwards CurrPath is null, so the next Add starts a new file. Two flushes whose first
        /// records fall in the same second append to the same file, each with its own header. An
        /// empty buffer returns without touching the file or the state.
        /// </summary>
        public void Flush()
        {
            if (datas.Count() == 0) return;
            if (string.IsNullOrEmpty(CurrPath))
            {
                CreateCurrPath();
            }
            StreamWriter sw = new StreamWriter(CurrPath, true, Encoding.GetEncoding("GB2312"));
            sw.WriteLine(datas[0].GetHeader());
            for (int i = 0; i < datas.Count; i++)
                sw.WriteLine(datas[i].ToString());
            datas.Clear();
            sw.Flush();
            sw.Close();
            CurrRows = 0;
            CurrPath = null;
        }

        public void AddRange(IEnumerable<T> t_array)
        {
            datas.AddRange(t_array);
            UpdateAdd();
        }

        public void Add(T t)
        {
            datas.Add(t);
            UpdateAdd();
        }

        /// <summary>
        /// Runs after every add. When no path is open it only opens one and does not flush, even
        /// past SaveRows: with SaveRows 200, an AddRange of 500 records into an empty buffer opens
        /// a path and keeps all 500, and the next Add then flushes 501. Once a path is open,
        /// reaching SaveRows flushes.
        /// </summary>
        void UpdateAdd()
        {
            CurrRows = datas.Count;
            if (CurrRows >= 1 && CurrPath == null)
            {
                CreateCurrPath();
            }
            else if (datas.Count >= SaveRows)
            {
                Flush();
            }
        }
        public void Apply()
        {

        }

        /// <summary>
        /// Answers synchronously: the handler runs before this method returns and receives the same
        /// state object.
        /// </summary>
        public void GetPaths(DateTime dt_begin, DateTime dt_end, string profilename, GetPathsReponseHandler return_func, object state)
        {
            return_func(GetPaths(dt_begin, dt_end, profilename), state);
        }

        /// <summary>
        /// Lists the CSV files in each known day folder whose date lies within the inclusive day
        /// range; time of day is ignored. The regexes are unanchored: with profile "abc", both
        /// 08_15_30_abc.csv and 08_15_30_x_abc_y.csv match; with null, any name holding three
        /// underscore-separated two-digit groups followed later by .csv matches.
        /// </summary>
        List<string> GetPaths(DateTime dt_begin, DateTime dt_end, string profilename)
        {
            List<string> paths = new List<string>();
            Regex regex;
            // An empty profile name is not null, so it still requires an underscore after the
            // seconds part.
            if (profilename != null)
            {
                string escpaped = Regex.Escape(profilename);
                regex = new Regex(@"\d{2}_\d{2}_\d{2}_.*" + escpaped + @".*\.csv");
            }
            else regex = new Regex(@"\d{2}_\d{2}_\d{2}.*\.csv");
            for (int i = 0; i < dateInRootPath.Count(); i++)
            {
                if (dateInRootPath[i].Date >= dt_begin.Date && dateInRootPath[i].Date <= dt_end.Date)
                {
                    var dt = dateInRootPath[i].Date;
                    string path = Path.Combine(RootPath, dt.ToString("yyyy"), dt.ToString("MM"), dt.ToString("dd"));
                    DirectoryInfo di = new DirectoryInfo(path);
                    FileSystemInfo[] fsinfos = di.GetFileSystemInfos();
                    for (int j = 0; j < fsinfos.Count(); j++)
                    {
                        FileSystemInfo fsi = fsinfos[j];
                        // Entries whose attributes equal Directory alone are left out.
                        if (fsi.Attributes != FileAttributes.Directory && regex.IsMatch(fsi.Name))
                        {
                            paths.Add(Path.Combine(path, fsi.Name));
                        }
                    }
                }
                else if (dateInRootPath[i].Date > dt_end.Date)
                {
                    break;
                }
            }
            return paths;
        }


        /// <summary>
        /// Returns the process working directory, not RootPath.
        /// </summary>
        public void GetRootPath(GetRootPathReponseHandler return_func, object state)
        {
            return_func(Environment.CurrentDirectory, state);
        }
        #endregion
        #region 时间管理
        /// <summary>
        /// Rebuilds the day list by walking the RootPath/year/month/day folders. A missing root is
        /// created, which leaves the list empty and CurrDays unchanged. After sorting, Keep deletes
        /// the oldest days beyond KeeyDay.
        /// </summary>
        void InitKeepDay()
        {
            dateInRootPath.Clear();
            if (!Directory.Exists(RootPath))
            {
                Directory.CreateDirectory(RootPath);
            }
            else
            {
                DirectoryInfo root_dir = new DirectoryInfo(RootPath);
                Regex regex_year = new Regex(@"\d{4}");
                Regex regex_month = new Regex(@"\d{2}");
                Regex regex_day = new Regex(@"\d{2}");
                var year_filesyses = root_dir.GetFileSystemInfos().Where(fsi => fsi.Attributes == FileAttributes.Directory && regex_year.IsMatch(fsi.Name));
                foreach (var fsi_year in year_filesyses)
                {
                    var month_filesyses = ((DirectoryInfo)fsi_year).GetFileSystemInfos().Where(fsi => fsi.Attributes == FileAttributes.Directory && regex_month.IsMatch(fsi.Name));
                    foreach (var fsi_month in month_filesyses)
                    {
                        var day_filesyses = ((DirectoryInfo)fsi_month).GetFileSystemInfos().Where(fsi => fsi.Attributes == FileAttributes.Directory && regex_day.IsMatch(fsi.Name));
                        foreach (var fsi_day in day_filesyses)
                        {
                            DateTime dt = new DateTime(int.Parse(fsi_year.Name), int.Parse(fsi_month.Name), int.Parse(fsi_day.Name));
                            dateInRootPath.Add(dt);
                        }
                    }
                }
                // Ascending order is required by Keep, which deletes from the front, and by the
                // early exit in GetPaths.
                dateInRootPath.Sort((t1, t2) => { if (t1 > t2) return 1; else if (t1 == t2) return 0; else return -1; });
                CurrDays = dateInRootPath.Count;
                Keep();
            }
        }

        /// <summary>
        /// Deletes whole day folders with their contents, oldest first, until at most KeeyDay
        /// remain; with KeeyDay 180 and 182 days listed, the two oldest go.
        /// </summary>
        void Keep()
        {
            while (dateInRootPath.Count > KeeyDay)
            {
                string path = Path.Combine(RootPath, dateInRootPath.First().ToString("yyyy"), dateInRootPath.First().ToString("MM"), dateInRootPath.First().ToString("dd"));
                Directory.Delete(path, true);
                dateInRootPath.RemoveAt(0);
            }
            CurrDays = dateInRootPath.Count;
        }

        /// <summary>
        /// Only the newest listed day is compared: a date equal to it adds nothing, and any other
        /// date is appended and triggers pruning.
        /// </summary>
        void Keep(DateTime dt)
        {
            if (dateInRootPath.Count() > 0)
            {
                if (dateInRootPath.Last().Date == dt.Date) return;
            }
            dateInRootPath.Add(dt.Date);
            Keep();
        }
        #endregion
        #region 通知
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
        }
        #endregion
    }
}
