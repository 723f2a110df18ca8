/*
 * Declares the write side of the history store, which adds buffering and a file-name suffix to
 * IRemoteHistory, and the record contract: Time picks the day folder and file name, while
 * GetHeader and ToString give the CSV lines.
 */
using System;
using System.Collections.Generic;
#pragma warning disable 169, 67

namespace LANROTEC.Thick.RemoteHistory
{
    public interface IHistory<T> : IRemoteHistory where T : ILanrotecData
    {
        string FileNameCustom { get; set; }
        /// <summary>
        /// 添加数据
        /// </summary>
        void AddRange(IEnumerable<T> t_array);
        void Add(T t);
        string RootPath { get; set; }
    }
    public interface ILanrotecData
    {
        string GetHeader();
        string ToString();
        bool TryParse(string header_str,string str);
        DateTime Time { get; set; }
    }
}
