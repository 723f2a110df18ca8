/*
 * Serves file and directory content in fixed-size packages and assembles written files from
 * packages, using temporary files under the relative folder filebus\tmp. A read or write that fits
 * in one package finishes at once. A larger one is given a GUID, and its temp file is kept in
 * mTempFile until the package that reaches the end arrives. The caller must send package 0 first
 * and then pass the returned GUID with the same package_size on every later call, because offsets
 * are computed as package_no * package_size. GetInfo and GetLastWriteTime are static helpers that
 * need no transfer state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;

namespace OBJ_FileBus {
    public class FileSystemInfoRW {
        /// <summary>
        /// Holds the temp files of transfers still in progress, matched by GUID. An entry is added
        /// only when a transfer needs more than one package and is removed when its last package is
        /// handled, so a transfer that is never finished keeps its entry.
        /// </summary>
        private List<TempFileRW> mTempFile = new List<TempFileRW>();

        /// <summary>
        /// Each instance names one file, filebus\tmp\&lt;GUID&gt;, and path is the real file it
        /// stands for. The empty constructor is used for writes, the copying constructor for file
        /// reads, and the buffer constructor for directory listings.
        /// </summary>
        private class TempFileRW {
            public const string TempDir = "filebus\\tmp";
            public string GUID;
            public string path;
            public TempFileRW() {
                GUID = Guid.NewGuid().ToString();
                if (!Directory.Exists(TempDir))
                    Directory.CreateDirectory(TempDir);
            }
            public TempFileRW(string path) {
                this.path = path;
                GUID = Guid.NewGuid().ToString();
                FileInfo fi = new FileInfo(path);
                if (!Directory.Exists(TempDir))
                    Directory.CreateDirectory(TempDir);
                // Later packages are read from this copy, so they come from the file as it was at
                // package 0. The fresh GUID keeps CopyTo from meeting an existing target.
                fi.CopyTo("filebus\\tmp\\" + GUID);
                // Clears attributes carried over from the source so that Dispose can still delete
                // a copy of a read-only file.
                File.SetAttributes(Temp, FileAttributes.Normal);
            }
            public TempFileRW(string path, byte[] buf) {
                GUID = Guid.NewGuid().ToString();
                if (!Directory.Exists(TempDir))
                    Directory.CreateDirectory(TempDir);
                this.path = path;

                FileStream fs = new FileStream(Temp, FileMode.Create);
                fs.Write(buf, 0, buf.Length);
                fs.Flush();
                fs.Close();
            }
            public string Temp {
                get {
                    return "filebus\\tmp\\" + GUID;
                }
            }
            /// <summary>
            /// Deletes only the temp copy and never the file at path. It does nothing if the temp
            /// file has already been moved away.
            /// </summary>
            public void Dispose() {
                if (File.Exists(Temp))
                    File.Delete(Temp);
            }
        }


        /// <summary>
        /// 读文档信息
        /// </summary>
        public static bool GetInfo(string path, out FileAttributes fileattr, out DateTime createtime, out DateTime lastwritetime, out int size) {
            fileattr = FileAttributes.Normal;
            createtime = DateTime.MinValue;
            lastwritetime = DateTime.MinValue;
            size = 0;
            // Directories are checked first. A directory reports Directory with size 0. A file
            // always reports Normal, whatever its real attributes, and its length is cast to int.
            // A missing path returns false with the defaults above.
            if (Directory.Exists(path)) {
                DirectoryInfo dir = new DirectoryInfo(path);
                fileattr = FileAttributes.Directory;
                createtime = dir.CreationTime;
                lastwritetime = dir.LastWriteTime;
                return true;
            }
            else if (File.Exists(path)) {
                FileInfo fi = new FileInfo(path);
                fileattr = FileAttributes.Normal;
                createtime = fi.CreationTime;
                lastwritetime = fi.LastWriteTime;
                size = (int)fi.Length;
                return true;
            }

            return false;
        }


        /// <summary>
        /// 获取最后一次修改时间
        /// </summary>
        public static DateTime GetLastWriteTime(string path) {
            FileAttributes fileattr;
            DateTime ct;
            DateTime lwt;
            int s;

            // A missing path gives DateTime.MinValue, the same value GetInfo leaves in its
            // default.
            if (GetInfo(path, out fileattr, out ct, out lwt, out s))
                return lwt;
            return DateTime.MinValue;
        }



        private OptFileContentResult GetDirectoryContent(string path, ref string guid, ushort package_size, out byte[] buf, out UInt32 filesize) {
            filesize = 0;
            buf = null;

            DirectoryInfo di;
            XmlDocument doc = new XmlDocument();
            di = new DirectoryInfo(path);
            // The root element is named Directory and carries the name and the times in
            // DateTime.ToString form. It holds one Normal element per file, with its size,
            // followed by one Directory element per subdirectory, and lists only one level.
            XmlElement root = doc.CreateElement(FileAttributes.Directory.ToString());
            root.SetAttribute("name", di.Name);
            root.SetAttribute("ctime", di.CreationTime.ToString());
            root.SetAttribute("mtime", di.LastWriteTime.ToString());
            doc.AppendChild(root);

            foreach (FileInfo fi in di.GetFiles()) {
                XmlElement item = doc.CreateElement(FileAttributes.Normal.ToString());
                item.SetAttribute("name", fi.Name);
                item.SetAttribute("ctime", fi.CreationTime.ToString());
                item.SetAttribute("mtime", fi.LastWriteTime.ToString());
                item.SetAttribute("size", fi.Length.ToString());
                root.AppendChild(item);
            }
            foreach (DirectoryInfo d in di.GetDirectories()) {
                XmlElement item = doc.CreateElement(FileAttributes.Directory.ToString());
                item.SetAttribute("name", d.Name);
                item.SetAttribute("ctime", d.CreationTime.ToString());
                item.SetAttribute("mtime", d.LastWriteTime.ToString());
                root.AppendChild(item);
            }
            // filesize is the byte length of the encoded XML, not the number of entries.
            buf = Converter.StringToBytes(doc.InnerXml);
            filesize = (UInt32)buf.Length;

            // A listing larger than one package is saved whole to a temp file, and only its first
            // package_size bytes are returned now. For example, a 3000-byte listing with
            // package_size 1024 returns 1024 bytes, Doing and a new guid.
            if (package_size < filesize) {
                TempFileRW fw = new TempFileRW(path, buf);
                guid = fw.GUID;
                mTempFile.Add(fw);
                buf = buf.Take(package_size).ToArray();
                return OptFileContentResult.Doing;
            }

            return OptFileContentResult.OK;
        }

        private OptFileContentResult GetContentPart(string guid, UInt16 package_no, ushort package_size, out byte[] buf, out uint filesize) {
            buf = null;
            filesize = 0;


            TempFileRW fw;
            // An unknown GUID, or one whose transfer has already completed, yields GUIDErr.
            IEnumerable<TempFileRW> r = mTempFile.Where(_fw => (_fw.GUID == guid));
            if (r.Count() > 0)
                fw = r.First();
            else
                return OptFileContentResult.GUIDErr;

            FileStream fs = new FileStream(fw.Temp, FileMode.Open);
            filesize = (UInt32)fs.Length;

            // With a 2500-byte temp file and package_size 1024, package 1 reads 1024 bytes at
            // 1024. Package 2 starts at 2048 and is cut to 452 bytes.
            int readsize = package_size;
            int pos = package_no * package_size;
            if (pos + readsize > fs.Length)
                readsize = (int)(fs.Length - pos);
            // A package starting at or past the end reads nothing and leaves buf null.
            if (readsize <= 0) {
                fs.Close();
            }
            else {
                buf = new byte[readsize];
                fs.Seek(pos, SeekOrigin.Begin);
                fs.Read(buf, 0, readsize);
                fs.Close();
            }

            // The transfer completes only when this package ends exactly at the file length: 2048
            // + 452 = 2500. The temp copy is then deleted and the GUID forgotten, so a repeat
            // request gets GUIDErr.
            if (readsize + pos == filesize) {
                if (fw != null) {
                    fw.Dispose();
                    mTempFile.Remove(fw);
                }
                return OptFileContentResult.OK;
            }

            return OptFileContentResult.Doing;
        }


        private OptFileContentResult GetFileContent(string path, ref string guid, ushort package_size, out byte[] buf, out UInt32 filesize) {
            filesize = 0;
            buf = null;
            // Package 0 is read straight from the original file; only later packages use the temp
            // copy.
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            filesize = (UInt32)fs.Length;
            uint readsize = package_size;
            if (readsize > filesize) readsize = filesize;
            if (readsize == 0) {
                fs.Close();
            }
            else {
                buf = new byte[readsize];
                fs.Read(buf, 0, (int)readsize);
                fs.Close();
            }

            // guid is set only here. A file that fits in one package leaves guid as the caller
            // passed it and keeps no temp file.
            if (package_size < filesize) {
                TempFileRW fw = new TempFileRW(path);
                guid = fw.GUID;
                mTempFile.Add(fw);
                return OptFileContentResult.Doing;
            }
            return OptFileContentResult.OK;
        }







        /// <summary>
        /// Doing means more packages are needed and guid names the transfer. OK means the last
        /// package was handled.
        /// </summary>
        public enum OptFileContentResult {
            GUIDErr,
            CanntWrite,
            NoExist,
            OK,
            Doing
        }
        /// <summary>
        /// Package 0 starts a transfer by path. Any other number ignores path and continues the
        /// transfer named by guid.
        /// </summary>
        public OptFileContentResult GetContent(string path, ref string guid, ushort package_no, ushort package_size, out byte[] buf, out uint filesize) {
            buf = null;
            filesize = 0;
            
            if (package_no == 0) {
                if (Directory.Exists(path)) {
                    return GetDirectoryContent(path, ref guid, package_size, out buf, out filesize);
                }
                else if (File.Exists(path)) {
                    return GetFileContent(path, ref guid, package_size, out buf, out filesize);
                }
                else {
                    return OptFileContentResult.NoExist;
                }
            }
            return GetContentPart(guid, package_no, package_size, out buf, out filesize);
        }

        /// <summary>
        /// Package 0 always starts a new temp entry and returns its fresh GUID by ref, and every
        /// later package must carry that GUID. Each package is written at package_no *
        /// package_size, so the completion test depends on the package just written, not on which
        /// packages have arrived.
        /// </summary>
        public OptFileContentResult SetFileContent(string path, ref string guid, uint filesize, ushort package_size, UInt16 package_no, byte[] context) {
            TempFileRW fw;
            if (package_no == 0) {
                fw = new TempFileRW();
                guid = fw.GUID;
                mTempFile.Add(fw);
            }
            else {
                string _guid = guid;
                IEnumerable<TempFileRW> r = mTempFile.Where(_fw => (_fw.GUID == _guid));
                if (r.Count() > 0)
                    fw = r.First();
                else
                    return OptFileContentResult.GUIDErr;
            }

            try {
                // The empty constructor creates no file, so the first write creates it.
                // OpenOrCreate lets later packages write into the existing file at their offset.
                FileStream fs = new FileStream("filebus\\tmp\\" + guid, FileMode.OpenOrCreate);
                fs.Seek(package_no * package_size, SeekOrigin.Begin);
                fs.Write(context, 0, context.Length);
                fs.Flush();
                fs.Close();
            }
            catch {
                return OptFileContentResult.CanntWrite;
            }

            // With filesize 2500 and package_size 1024, package 2 writes 452 bytes at 2048, and
            // 2048 + 452 >= 2500 triggers the final move.
            if (package_no * package_size + context.Length >= filesize) {
                try {
                    // An existing target is deleted before the move; otherwise its parent
                    // directory is created if it is missing.
                    if (File.Exists(path)) {
                        File.Delete(path);
                    }
                    else {
                        string dir = Path.GetDirectoryName(path);
                        if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                            Directory.CreateDirectory(dir);
                    }

                    File.Move("filebus\\tmp\\" + guid, path);
                }
                catch {
                    // After a failed delete or move the temp file is still there, so Dispose
                    // removes it and the transfer is dropped.
                    fw.Dispose();
                    mTempFile.Remove(fw);
                    return OptFileContentResult.CanntWrite;
                }
                // After a successful move the temp path no longer exists, so only the list entry
                // is removed.
                fw.Dispose();
                mTempFile.Remove(fw);
                return OptFileContentResult.OK;
            }

            return OptFileContentResult.Doing;
        }
    }
}
