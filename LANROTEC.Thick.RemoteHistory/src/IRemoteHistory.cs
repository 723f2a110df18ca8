/*
 * Defines what a history store exposes to a remote peer: settable limits, read-only status, and
 * calls whose results come back through a handler plus a state object, so the local store and the
 * network client share one interface.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
#pragma warning disable 169, 67

namespace LANROTEC.Thick.RemoteHistory
{
    /// <summary>
    /// The state object is returned to the handler as given, so the caller can match a reply to its
    /// request.
    /// </summary>
    public delegate void GetPathsReponseHandler(List<string> paths, object state);
    public delegate void GetRootPathReponseHandler(string rootpath, object state);
    public interface IRemoteHistory : INotifyPropertyChanged
    {
        #region 操作参数
        /// <summary>
        /// 数据保存的天数
        /// </summary>
        int KeeyDay { get; set; }
        /// <summary>
        /// 缓存数据达到这个行数之后就会saving
        /// </summary>
        int SaveRows { get; set; }
        #endregion
        #region 状态
        /// <summary>
        /// 当前代保存数据行数
        /// </summary>
        int CurrRows { get; }
        /// <summary>
        /// 当前代保存数据的路径
        /// </summary>
        string CurrPath { get; }
        /// <summary>
        /// 保存了多少天的数据
        /// </summary>
        int CurrDays { get; }
        #endregion
        #region Method
        /// <summary>
        /// 将参数应用到内部参数缓存
        /// </summary>
        void Apply();
        /// <summary>
        /// 将内部的内存数据保存到硬盘
        /// </summary>
        void Flush();
        /// <summary>
        /// 获得某一个时段的历史文件
        /// </summary>
        void GetPaths(DateTime dt_begin, DateTime dt_end, string profilename, GetPathsReponseHandler return_func, object state);
        void GetRootPath(GetRootPathReponseHandler return_func, object state);
        #endregion
    } 

}
