using System;
using System.Collections.Generic;
using System.ComponentModel;
using FObjBase;

namespace LANROTEC.Thick.RemoteHistory
{
    /// <summary>
    /// Record that converts to and from text. TryParse takes the header string alongside the row
    /// string and reports success as a bool.
    /// </summary>
    public interface ILanrotecData
    {
        DateTime Time { get; set; }
        string GetHeader();
        /// <summary>
        /// new hides object.ToString for calls made through ILanrotecData; one public ToString() in an
        /// implementation satisfies both.
        /// </summary>
        new string ToString();
        bool TryParse(string header_str, string str);
    }

    /// <summary>
    /// Both handlers receive the state object that was passed with the request.
    /// </summary>
    public delegate void GetPathsReponseHandler(List<string> paths, Object state);
    public delegate void GetRootPathReponseHandler(string rootpath, Object state);

    public interface IRemoteHistory : INotifyPropertyChanged
    {
        int KeeyDay { get; set; }
        int SaveRows { get; set; }

        /// <summary>
        /// 当天刷写了多少条数据
        /// </summary>
        int CurrRows { get; }
        string CurrPath { get; }

        /// <summary>
        /// 保存多少天
        /// </summary>
        int CurrDays { get; }

        void Apply();
        void Flush();

        /// <summary>
        /// Results come back through return_func with state, not as a return value.
        /// </summary>
        void GetPaths(DateTime dt_begin, DateTime dt_end, string profilename, GetPathsReponseHandler return_func, Object state);
        void GetRootPath(GetRootPathReponseHandler return_func, Object state);
    }

    /// <summary>
    /// T must implement ILanrotecData.
    /// </summary>
    public interface IHistory<T> : IRemoteHistory where T:ILanrotecData
    {
        /// <summary>
        /// 文件名称后缀，如果多个数据需要重名文件时，可以用此信息加以区分
        /// </summary>
        string FileNameCustom { get; set; }

        /// <summary>
        /// 批量添加
        /// </summary>
        void AddRange(IEnumerable<T> t_array);
        /// <summary>
        /// 一次添加一个
        /// </summary>
        void Add(T t);

        string RootPath { get; set; }
    }
}
