/*
 * Keeps snapshots in memory, one per Bookmark, and mirrors them to snapshot.csv in GB2312. Init
 * has to run first: it stores the expected bolt and channel counts, then loads the file and drops
 * records whose sizes do not match those counts. Every Set and Del rewrites the whole file. Get
 * and GetList call their callback before returning. The file path is relative, so it resolves
 * against the process's current directory.
 */
namespace LANROTEC.FeedbackRenZiJia.Server
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Common;
    using FObjBase;
    using IService;

    ///<summary>
    /// 快照缓冲区
    ///</summary>
    public class SnapShotBuf : ISnapShotBuf
    {
        /// <summary>
        /// Set keeps one entry per bookmark, but a file with repeated bookmarks loads as
        /// duplicates. Del removes all of them, while Get returns only the first.
        /// </summary>
        List<LanrotecData_SnapShot> mList = new List<LanrotecData_SnapShot>();

        int BoltCnt;
        int ChannelCnt;
        ///<summary>
        /// 初始化
        ///</summary>
        public void Init(int boltCnt, int channelCnt)
        {
            this.BoltCnt = boltCnt;
            this.ChannelCnt = channelCnt;
            // The counts must be set before Load, because its size filter reads them.
            this.Load();
        }

        /// <summary>
        /// 快照文件
        /// </summary>
        string snapshot_path = "snapshot.csv";

        ///<summary>
        ///加载
        ///</summary>
        private void Load()
        {
            try
            {
                mList.Clear();
                var path = snapshot_path;
                // The first line is the header, and it is passed to every TryParse along with the
                // row. Rows that fail to parse are skipped. An exception, such as a missing file,
                // is swallowed, and the list keeps whatever was read before it. The size filter
                // below still runs.
                using (StreamReader reader = new StreamReader(snapshot_path,Encoding.GetEncoding("GB2312")))
                {
                    var head = reader.ReadLine();
                    while (!reader.EndOfStream)
                    {
                        var line = reader.ReadLine();
                        LanrotecData_SnapShot f = new LanrotecData_SnapShot();
                        if (f.TryParse(head,line))
                        {
                            mList.Add(f);
                        }
                    }
                }
            }
            catch { }
            // For example, with BoltCnt 100 and ChannelCnt 50, a row holding 48 heats or 99 thicks
            // is discarded. Where is lazy, so the matches are copied into delList before removal
            // to avoid changing mList while enumerating it.
            var tolist = mList.Where(s => s.Heats.Count() != ChannelCnt || s.Thicks.Count() != BoltCnt);
            var delList = new List<LanrotecData_SnapShot>();
            delList.AddRange(tolist);
            foreach (var del in delList)
            {
                mList.Remove(del);
            }
        }

        ///<summary>
        ///保存
        ///</summary>
        private void Save()
        {
            try
            {
                var path = snapshot_path;
                // With an empty list there is no header to write, so the file is removed and the
                // next start loads an empty list.
                if (mList.Count() == 0)
                {
                    File.Delete(path);
                    return;
                }
                using (StreamWriter writer = new StreamWriter(path,false,Encoding.GetEncoding("GB2312")))
                {
                    // The header comes from the first record, so all records are written under
                    // that one column layout.
                    writer.WriteLine(mList[0].GetHeader());
                    for (int i = 0; i < mList.Count(); ++i)
                    {
                        writer.WriteLine(mList[i].ToString());
                    }
                }
            }
            catch { }
        }

        public void Get(int bookmark, AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            // If several entries share the bookmark, only the first is returned. If none do, the
            // callback receives null.
            IEnumerable<LanrotecData_SnapShot> tmp = mList.Where(f => f.Bookmark == bookmark);
            if (tmp.Count() == 0)
            {
                AsyncDelegate(AsyncState, null);
            }
            else
            {
                AsyncDelegate(AsyncState, tmp.First());
            }
        }

        public void Set(LanrotecData_SnapShot f)
        {
            IEnumerable<LanrotecData_SnapShot> tmp = mList.Where(_f => _f.Bookmark == f.Bookmark);
            if (tmp.Count() != 0)
            {
                var orgf = tmp.First();
                // Copy updates the stored object in place, so the list order is unchanged and the
                // passed object itself is not kept.
                orgf.Copy(f);
            }
            else
            {
                mList.Add(f);
            }
            this.Save();
        }

        public void Del(int bookmark)
        {
            // FindAll returns a separate list, so removing from mList inside the loop is safe. An
            // unknown bookmark removes nothing but still rewrites the file.
            var dellist = mList.FindAll(delegate(LanrotecData_SnapShot item)
            {return item.Bookmark==bookmark;});
            foreach (LanrotecData_SnapShot f in dellist)
            {
                mList.Remove(f);
            }
            this.Save();
        }

        public void GetList(AsyncCBHandler AsyncDelegate,object AsyncState)
        {
            // The ids come in list order. An empty buffer yields null instead of an empty list.
            IEnumerable<int> idlist = mList.Select(f => f.Bookmark);
            if (idlist.Count() == 0)
            {
                AsyncDelegate(AsyncState, null);
            }
            else
            {
                AsyncDelegate(AsyncState, idlist.ToList());
            }
        }
    }
}
