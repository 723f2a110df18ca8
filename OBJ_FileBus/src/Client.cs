/*
 * Keeps a local mirror directory for one client under a root path and the tree of file information
 * stored beside it. It also maps incoming request names to their handler methods. Setting RootPath
 * creates the directory if needed and reloads the tree from an XML file next to it. The
 * constructor then registers the handlers, watches its own HasInit property, and registers
 * DisposeEvent with the poll module in multithread mode at a 1 ms interval. When HasInit turns
 * false, every pending event argument is told there is no connection and the list is emptied.
 * Outgoing messages leave through SendMessageEvent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FObjBase;
using System.ComponentModel;
using System.Security.Cryptography;

namespace OBJ_FileBus
{
    //访问服务器的文件系统
    public partial class Client : INotifyPropertyChanged
    {
        bool hasinit=false;
        public bool HasInit
        {
            get
            {
                return hasinit;
            }
            // The notification is raised only on a real change, so the clearing in
            // Client_PropertyChanged runs once per transition to false rather than on every
            // repeated assignment.
            set
            {
                if (hasinit != value)
                {
                    hasinit = value;
                    NotifyPropertyChanged("HasInit");
                }
            }
        }
        string m_rootPath;
        /// <summary>
        /// 设置远程路径的根目录,每个根目录代表着一个Client,不同的client访问各自的目录
        /// </summary>
        public string RootPath
        {
            get
            { return m_rootPath; }
            // The bool result of SetRootPath is dropped here, so a failed directory creation is
            // silent to callers of RootPath.
            set
            {
                SetRootPath(value);
            }
        }
        bool SetRootPath(string path)
        {
            // The field is assigned before the existence check, so even when creation fails
            // RootPath reports the new path, while Root keeps the previously loaded tree because
            // Load is skipped.
            m_rootPath = path;
            if (!Directory.Exists(m_rootPath))
            {
                try
                {
                    Directory.CreateDirectory(m_rootPath);
                }
                catch
                {
                    return false;
                }
            }
            Load();
            return true;
        }

        private FileSystemInfoRW mFileSystemInfo = new FileSystemInfoRW();

        FileElement mRootFileElement = new FileElement();
        public FileElement Root { get { return mRootFileElement; } }


        public Client(string rootPath)
        {
            // Runs before the handlers below are registered, so the directory and the file-info
            // tree are already loaded when the first request arrives. For example, rootPath "a"
            // gives the directory "filebus\a".
            RootPath = "filebus\\" + rootPath;
            #region 设置服务对应的函数名
            m_service.Add("readinfo", CBF_ReadInfo);
            m_service.Add("read", CBF_Read);
            m_service.Add("write", CBF_Write);
            // Adding and removing a push subscription share one handler, and each key is distinct
            // because Dictionary.Add throws on a duplicate key.
            m_service.Add("addpush", CBF_PushRegist);
            m_service.Add("rmpush", CBF_PushRegist);
            m_service.Add("rm", CBF_Del);
            m_service.Add("push", CBF_Push);
            #endregion
            PropertyChanged += new PropertyChangedEventHandler(Client_PropertyChanged);
            FObjBase.PollModule.Current.Poll_Config(FObjBase.PollModule.POLL_CONFIG.MULTITHREAD, DisposeEvent, TimeSpan.FromMilliseconds(1));
        }

        void Client_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "HasInit")
            {
                if (!HasInit)
                { 
                    //清除所有事件
                    ClearAllEventArgs();
                }
            }
        }

        /// <summary>
        /// 将远程路径转换成绝对路径
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public string GetAbsPath(string path)
        {
            // Either form yields the same result. With RootPath "filebus\a", both "\x.txt" and
            // "x.txt" become "filebus\a\x.txt", so callers may pass server paths with or without a
            // leading backslash.
            if (path.StartsWith("\\"))
            { 
                return RootPath + path; 
            }
            else
            {
                return RootPath + "\\" + path;
            }
        }

        #region 本地的文件信息
        string GetFileInfoPath()
        { 
                // Appends to the directory path instead of joining it, so the XML sits beside the
                // directory, not inside it: "filebus\a" gives "filebus\a.fileinfo.xml".
                return RootPath + ".fileinfo.xml";
        }

        void Load()
        {
            //判断是否存在.fileinfo.xml存档
            string file_info_path = GetFileInfoPath();
            // A fresh directory element named "\" replaces the old tree, so nothing from a
            // previous root path survives a reload.
            mRootFileElement = new FileElement(FileAttributes.Directory, "\\");
            Root.Load(file_info_path);
            // Clears the flag set while loading, so Save writes the XML only after a change made
            // after this load.
            Root.BeChanged = false;
        }

        void Save()
        {
            if (Root.BeChanged)
            {
                string file_info_path = GetFileInfoPath();
                Root.Save(file_info_path);
                Root.BeChanged = false;
            }
        }
        #endregion

        #region Client to publisher NotifyEvent

        List<FileBusEventArgs> mEventArgs = new List<FileBusEventArgs>();

        void ClearAllEventArgs()
        {
            // Each pending request is notified before the list is cleared, so waiting callers are
            // told there is no connection instead of never getting a reply.
            foreach (FileBusEventArgs _eventargs in mEventArgs)
            {
                _eventargs.NoConnect();
            }
            mEventArgs.Clear();
        }
        #endregion Client to publisher NotifyEvent

        #region Client to Linker Send
        /// <summary>
        /// 将SendBufs发送给publisher
        /// </summary>
        /// <param name="msg"></param>
        public delegate void SendMessageEventHandler(byte[] msg);
        public event SendMessageEventHandler SendMessageEvent;
        #endregion Client to Linker Send



        #region Services
        /// <summary>
        /// 服务请求时，如果服务函数没有注册，则执行默认的服务函数
        /// </summary>
        Dictionary<string, FuncHandle> m_service = new Dictionary<string, FuncHandle>();
        #endregion Register-Services

        DateTime dtlast = DateTime.Now;

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
