/*
 * Implements the client side of a file bus. Callers queue file requests (read info, read, write,
 * delete, push registration) as event-args objects in mEventArgs. DisposeEvent sends one waiting
 * request per call through SendMessageEvent. Replies come in through RequestService, which
 * dispatches them by order name to the CBF_ handlers. Each handler finds the pending entry by
 * type, path and WAIT_REPLY state, updates the Root tree and the local disk, calls the caller's
 * handler, and then either removes the entry or requeues it for the next package. Push watches
 * stay in the same list and react to server pushes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using FObjBase;
using System.ComponentModel;
using System.Security.Cryptography;

namespace OBJ_FileBus
{
    public partial class Client : INotifyPropertyChanged
    {
        /// <summary>
        /// 发送消息的事件
        /// </summary>
        /// <param name="msg"></param>
        void Send(byte[] msg)
        {
            // With no subscriber the bytes are dropped silently, so a request still moves to
            // WAIT_REPLY and waits for a reply that never comes.
            if (SendMessageEvent != null)
                SendMessageEvent(msg);
        }

        void Send(Message message)
        {
            // Serializes the message and reuses the byte path, so both overloads share the same
            // subscriber check.
            Send(message.ToBytes());
        }

        /// <summary>
        /// 收到服务请求
        /// </summary>
        /// <param name="order_bytes"></param>
        public void RequestService(byte[] order_bytes)
        {
            // Order names with no entry in m_service are ignored without error; the timing lines
            // still run and log.
            Message order = Message.Bytes2Message(order_bytes);

            string order_str = order.order;
            DateTime dt2 = DateTime.Now;
            if (m_service.ContainsKey(order_str))
            {
                m_service[order_str](order);
            }
            DateTime dt3 = DateTime.Now;
            // Logs two figures: the time the handler took, and the time since the previous call
            // ended, measured from dtlast.
            Console.WriteLine("Client RequestService " + (dt3 - dt2).TotalMilliseconds.ToString() + " " + (dt3 - dtlast).TotalMilliseconds.ToString());
            dtlast = dt3;
        }

        void DisposeEvent()
        {

            // Picks the next request by aging. Only WAIT_SEND entries compete, and the one with
            // the highest mWaitCnt wins; on a tie, the earliest entry in mEventArgs wins.
            IEnumerable<int> waitcnts = from _eventargs in mEventArgs where _eventargs.mState == FileBusEventArgs.STATE.WAIT_SEND select _eventargs.mWaitCnt;
            // With nothing waiting to be sent, nothing happens and no counters change.
            if (waitcnts.Count() == 0)
                return;
            int waitcnt_max = waitcnts.Max();
            FileBusEventArgs eventargs_max = (from _eventargs in mEventArgs where _eventargs.mWaitCnt == waitcnt_max && _eventargs.mState == FileBusEventArgs.STATE.WAIT_SEND select _eventargs).First();

            //将所有的计数器都加一
            foreach (FileBusEventArgs _eventargs in mEventArgs)
            {
                // Every entry's counter grows, including entries in WAIT_REPLY and push watches,
                // so requests left waiting longer win later rounds. For example, waiting counts 2,
                // 5, 5 become 3, 0, 6 after the second entry is chosen.
                _eventargs.mWaitCnt++;
            }
            eventargs_max.mWaitCnt = 0;
            // Marking WAIT_REPLY before sending keeps this entry out of the next selection and
            // lets its CBF_ handler find it when the reply arrives.
            eventargs_max.mState = FileBusEventArgs.STATE.WAIT_REPLY;
            if (eventargs_max is PushRegistEventArgs)
            {
                // The order name depends on bIsAdd, and CBF_PushRegist uses the reply's order name
                // to tell add replies from remove replies.
                PushRegistEventArgs _eventargs = eventargs_max as PushRegistEventArgs;

                Send(new Message
                {
                    order = _eventargs.bIsAdd ? "addpush" : "rmpush",
                    args = new PushParamMessageArgs() { path = _eventargs.mPath }
                });
            }
            else if (eventargs_max is DelEventArgs)
            {
                DelEventArgs _eventargs = eventargs_max as DelEventArgs;
                Send(
                     new Message
                     {
                         order = "rm",
                         args = new FileOptMessageArgs() { path = _eventargs.mPath }
                     }
                    );
            }
            else if (eventargs_max is ReadInfoEventArgs)
            {
                ReadInfoEventArgs _eventargs = eventargs_max as ReadInfoEventArgs;
                Send(
                     new Message
                     {
                         order = "readinfo",
                         args = new FileOptMessageArgs() { path = _eventargs.mPath }
                     }
                    );
            }
            else if (eventargs_max is ReadEventArgs)
            {
                ReadEventArgs _eventargs = eventargs_max as ReadEventArgs;

                Send(
                     new Message
                     {
                         order = "read",
                         args = new ReadParamMessageArgs() { path = _eventargs.mPath, guid = _eventargs.guid_remote, package_size = _eventargs.mPackageSize, package_no = _eventargs.mPackageNo }
                     }
                    );

            }
            else if (eventargs_max is WriteEventArgs)
            {
                WriteEventArgs _eventargs = eventargs_max as WriteEventArgs;
                byte[] buf;
                //上传PackageSize*PackageNo到PackageSize*(PackageNo+1)的文件内容
                mFileSystemInfo.GetContent(GetAbsPath(_eventargs.mPath), ref _eventargs.guid_local, _eventargs.mPackageNo, _eventargs.mPackageSize, out buf, out _eventargs.mFileSize);

                Send(
                     new Message
                     {
                         order = "write",
                         args = new WriteParamMessageArgs() { path = _eventargs.mPath, guid = _eventargs.guid_remote, fileattr = System.IO.FileAttributes.Normal, filesize = _eventargs.mFileSize, package_size = _eventargs.mPackageSize, package_no = _eventargs.mPackageNo, filecontent = buf }
                     }
                    );

            }
        }

        #region 客户端调用的文件服务
        #region 调用读取信息服务
        /// <summary>
        /// 客户端调用读取文件信息服务
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public ReadInfoEventArgs ReadInfo(string path, object sponsor, EventHandler handler)
        {
            // The entry starts in WAIT_SEND, so it only goes out on a later DisposeEvent call. The
            // returned object lets the caller follow mState and mErrno.
            ReadInfoEventArgs _readinfoeventargs = new ReadInfoEventArgs() { mPath = path, handler = handler, mClient = this, sponsor = sponsor };
            // Without an initialized connection the request is never queued. NoConnect calls the
            // handler with NOCONNECT before this method returns.
            if (HasInit)
                mEventArgs.Add(_readinfoeventargs);
            else
                _readinfoeventargs.NoConnect();
            return _readinfoeventargs;
        }

        void CBF_ReadInfo(Message message)
        {
            ReadInfoRetMessageArgs mess_read_ret = message.args as ReadInfoRetMessageArgs;
            ERRNO errno = mess_read_ret.errno;
            string path = mess_read_ret.path;
            // Replies are matched by path alone. With several pending readinfo requests for the
            // same path, the first one in list order gets this reply.
            IEnumerable<FileBusEventArgs> readinfo_eventargs_q = from _eventargs in mEventArgs where (_eventargs) is ReadInfoEventArgs && (_eventargs as ReadInfoEventArgs).mPath == path && _eventargs.mState == FileBusEventArgs.STATE.WAIT_REPLY select _eventargs;
            // A reply with no matching pending request is discarded.
            if (readinfo_eventargs_q.Count() == 0)
            { }
            else
            {
                ReadInfoEventArgs _eventargs = readinfo_eventargs_q.First() as ReadInfoEventArgs;
                _eventargs.mState = FileBusEventArgs.STATE.IDLE;
                _eventargs.mErrno = errno;

                if (errno == ERRNO.OK)
                {
                    FileElement target = new FileElement(mess_read_ret.fileattr, System.IO.Path.GetFileName(path)) { LastWriteTime = mess_read_ret.lastwritetime, CreateTime = mess_read_ret.createtime, Size = mess_read_ret.size };
                    // Only the tree entry is refreshed with the server's attributes, times and
                    // size. No file content is transferred here.
                    Root.ToUpdate(path, target, false);
                    Save();
                }
                else if (errno == ERRNO.NOEXIST)
                { }

                _eventargs.Handler();
                // The entry is removed after the handler runs, so the handler still sees it in
                // mEventArgs.
                mEventArgs.Remove(_eventargs);
            }
        }
        #endregion

        #region 调用读文件服务
        /// <summary>
        /// 客户端调用读文件服务
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public ReadEventArgs Read(string path, object sponsor, EventHandler handler)
        {
            ReadEventArgs _readeventargs = new ReadEventArgs() { mPath = path, handler = handler, mClient = this, sponsor = sponsor };
            if (HasInit)
                mEventArgs.Add(_readeventargs);
            else
                _readeventargs.NoConnect();
            return _readeventargs;
        }

        void CBF_Read(Message message)
        {
            ReadRetMessageArgs mess_read_ret = message.args as ReadRetMessageArgs;
            ERRNO errno = mess_read_ret.errno;
            string path = mess_read_ret.path;
            IEnumerable<FileBusEventArgs> readinfo_eventargs_q = from _eventargs in mEventArgs where (_eventargs) is ReadEventArgs && (_eventargs as ReadEventArgs).mPath == path && _eventargs.mState == FileBusEventArgs.STATE.WAIT_REPLY select _eventargs;
            // An unmatched reply is dropped, and any content it carries is not written.
            if (readinfo_eventargs_q.Count() == 0) //There is no such remote path
            { }
            else
            {

                ReadEventArgs _eventargs = readinfo_eventargs_q.First() as ReadEventArgs;
                _eventargs.mState = FileBusEventArgs.STATE.IDLE;
                _eventargs.mErrno = errno;
                // mFileAttributes must be set before GetFilePath is called below, because it
                // decides whether content goes to the file itself or to a .fileinfo.xml beside it.
                _eventargs.mFileAttributes = mess_read_ret.fileattr;
                _eventargs.mFileSize = mess_read_ret.filesize;

                _eventargs.mPackageNo = mess_read_ret.package_no;
                _eventargs.mPackageSize = mess_read_ret.package_size;

                _eventargs.guid_remote = mess_read_ret.guid;

                if (errno == ERRNO.DOING || errno == ERRNO.OK)
                {
                    // Writes this package into the local file. guid_local is passed by ref so the
                    // file-system helper can keep state across packages of one transfer.
                    string file_abs_path = _eventargs.GetFilePath(GetAbsPath(path));
                    FileSystemInfoRW.OptFileContentResult eResult = mFileSystemInfo.SetFileContent(file_abs_path, ref _eventargs.guid_local, mess_read_ret.filesize, mess_read_ret.package_size, mess_read_ret.package_no, mess_read_ret.filecontent);
                    // A package that cannot be written here ends the read as failed.
                    if (eResult != FileSystemInfoRW.OptFileContentResult.OK && eResult != FileSystemInfoRW.OptFileContentResult.Doing)
                        _eventargs.mErrno = ERRNO.ERROR;
                    else if (errno == ERRNO.DOING)
                    {
                        // Progress is counted in whole packages. Package 2 at size 13568 gives
                        // DownloadSize 40704, even if the file is smaller.
                        FileElement target = new FileElement(mess_read_ret.fileattr, System.IO.Path.GetFileName(path)) { CreateTime = mess_read_ret.createtime, LastWriteTime = mess_read_ret.lastwritetime, Size = (int)mess_read_ret.filesize ,DownloadSize =mess_read_ret.package_size*(mess_read_ret.package_no+1)};
                        Root.ToUpdate(path, target, false);

                        //发送唤醒command
                        _eventargs.mPackageNo++;
                        _eventargs.mState = FileBusEventArgs.STATE.WAIT_SEND;
                    }
                    else
                    {
                        FileElement target;
                        if (mess_read_ret.fileattr == System.IO.FileAttributes.Directory)
                        {
                            target = new FileElement();
                            // For a directory, the downloaded data is an XML description of its
                            // contents. It is loaded into a FileElement and then deleted from
                            // disk.
                            target.Load(file_abs_path);
                            System.IO.File.Delete(file_abs_path);
                            target.Size = (int)mess_read_ret.filesize;
                            target.DownloadSize = (int)mess_read_ret.filesize;
                        }
                        else
                        {
                            target = new FileElement(System.IO.FileAttributes.Normal, System.IO.Path.GetFileName(path)) { CreateTime = mess_read_ret.createtime, LastWriteTime = mess_read_ret.lastwritetime, Size = (int)mess_read_ret.filesize, DownloadSize = (int)mess_read_ret.filesize };
                        }
                        // Passing true and keeping the returned element lets DelNoHereFiles
                        // compare the disk against the element as stored in the tree.
                        target = Root.ToUpdate(path, target, true);
                        Root.SetUpdateFlag(path, false);
                        Save();
                        // After a directory listing finishes, local files and folders that the
                        // server listing does not name are deleted. For a plain file this call
                        // does nothing.
                        DelNoHereFiles(target);
                    }
                }
                else if (errno == ERRNO.NOEXIST)
                { }

                // The handler runs on every matched reply, including each DOING package, so
                // callers see progress as well as completion.
                _eventargs.Handler();
                // Only finished or failed reads are removed; a DOING read went back to WAIT_SEND
                // above and stays queued.
                if (_eventargs.mState == FileBusEventArgs.STATE.IDLE)
                    mEventArgs.Remove(_eventargs);

            }
        }
        #endregion

        #region 调用写文件服务
        /// <summary>
        /// 客户端调用写文件服务
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public WriteEventArgs Write(string path, object sponsor, EventHandler handler)
        {
            WriteEventArgs _writeeventargs = new WriteEventArgs() { mPath = path, handler = handler, mClient = this, sponsor = sponsor };
            if (HasInit)
                mEventArgs.Add(_writeeventargs);
            else
                _writeeventargs.NoConnect();
            return _writeeventargs;
        }

        void CBF_Write(Message message)
        {
            WriteRetMessageArgs mess_write_ret = message.args as WriteRetMessageArgs;
            ERRNO errno = mess_write_ret.errno;
            string path = mess_write_ret.path;
            // Matching uses path and WAIT_REPLY only. mFileSize used below was filled in by
            // DisposeEvent when the package was read from disk.
            IEnumerable<FileBusEventArgs> writeinfo_eventargs_q = from _eventargs in mEventArgs where (_eventargs) is WriteEventArgs && (_eventargs as WriteEventArgs).mPath == path && _eventargs.mState == FileBusEventArgs.STATE.WAIT_REPLY select _eventargs;
            if (writeinfo_eventargs_q.Count() == 0) //There is no such remote path
            { }
            else
            {
                WriteEventArgs _eventargs = writeinfo_eventargs_q.First() as WriteEventArgs;
                _eventargs.mState = FileBusEventArgs.STATE.IDLE;
                _eventargs.mErrno = errno;
                _eventargs.guid_remote = mess_write_ret.guid;

                if (errno == ERRNO.DOING)
                {
                    // Progress is the end of the package the server just acknowledged, for example
                    // (3+1)*13568 = 54272 bytes after package 3.
                    FileElement target = new FileElement(mess_write_ret.fileattr, System.IO.Path.GetFileName(path)) { LastWriteTime = mess_write_ret.lastwritetime, CreateTime = mess_write_ret.createtime, Size = (int)_eventargs.mFileSize ,DownloadSize=(_eventargs.mPackageNo+1)*_eventargs.mPackageSize };
                    Root.ToUpdate(path, target, false);

                    //发送唤醒command
                    _eventargs.mPackageNo++;
                    // Moving back to WAIT_SEND makes DisposeEvent upload the next package on a
                    // later call.
                    _eventargs.mState = FileBusEventArgs.STATE.WAIT_SEND;
                }
                else if (errno == ERRNO.OK)
                {
                    FileElement target = new FileElement(mess_write_ret.fileattr, System.IO.Path.GetFileName(path)) { LastWriteTime = mess_write_ret.lastwritetime, CreateTime = mess_write_ret.createtime, Size = (int)_eventargs.mFileSize,DownloadSize = (int)_eventargs.mFileSize };
                    Root.ToUpdate(path, target, false);
                    // Once the server confirms the last package, the entry's update flag is
                    // cleared and the tree is saved.
                    Root.SetUpdateFlag(path, false);
                    Save();
                }
                else if (errno == ERRNO.ERROR)
                { }

                _eventargs.Handler();
                // DOING entries stay for the next package; all other outcomes leave the entry
                // IDLE, and it is removed.
                if (_eventargs.mState == FileBusEventArgs.STATE.IDLE)
                    mEventArgs.Remove(_eventargs);
            }
        }
        #endregion

        #region 调用删除文件服务

        public DelEventArgs Del(string path, object sponsor, EventHandler handler)
        {
            // Delete requests change nothing locally; the reply only reports the server's result
            // to the handler.
            DelEventArgs _deleventargs = new DelEventArgs() { mPath = path, handler = handler, mClient = this, sponsor = sponsor };
            if (HasInit)
                mEventArgs.Add(_deleventargs);
            else
                _deleventargs.NoConnect();
            return _deleventargs;
        }


        void CBF_Del(Message message)
        {
            RetMessageArgs mess_ret = message.args as RetMessageArgs;
            ERRNO errno = mess_ret.errno;
            string path = mess_ret.path;
            IEnumerable<FileBusEventArgs> writeinfo_eventargs_q = from _eventargs in mEventArgs where (_eventargs) is DelEventArgs && (_eventargs as DelEventArgs).mPath == path && _eventargs.mState == FileBusEventArgs.STATE.WAIT_REPLY select _eventargs;
            if (writeinfo_eventargs_q.Count() == 0) //There is no such remote path
            { }
            else
            {

                DelEventArgs _eventargs = writeinfo_eventargs_q.First() as DelEventArgs;
                _eventargs.mState = FileBusEventArgs.STATE.IDLE;
                _eventargs.mErrno = errno;
                // Neither OK nor NOEXIST changes the local tree; the result reaches the caller
                // only through mErrno and the handler.
                if (errno == ERRNO.OK)
                {
                }
                else if (errno == ERRNO.NOEXIST)
                { }

                _eventargs.Handler();
                mEventArgs.Remove(_eventargs);
            }
        }
        #endregion


        #region 调用注册、注销推动服务
        /// <summary>
        /// 加入拉取文件的注册号，对文件发生变化时推动路径
        /// </summary>
        /// <param name="path"></param>
        /// <param name="isAdd"></param>
        /// <param name="handler"></param>
        /// <returns></returns>
        public PushRegistEventArgs PushRegist(string path, object sponsor, bool isAdd, EventHandler handler)
        {
            // bIsAdd decides whether DisposeEvent sends addpush or rmpush for this path.
            PushRegistEventArgs _eventargs = new PushRegistEventArgs() { mPath = path, handler = handler, mClient = this, bIsAdd = isAdd, sponsor = sponsor };
            if (HasInit)
                mEventArgs.Add(_eventargs);
            else
                _eventargs.NoConnect();
            return _eventargs;
        }

        void CBF_PushRegist(Message message)
        {
            PushRetMessageArgs mess_addpush_ret = message.args as PushRetMessageArgs;
            ERRNO errno = mess_addpush_ret.errno;
            string msg = message.order;
            bool bIsAdd = false;
            // Any order name other than addpush is treated as a remove reply.
            if (msg == "addpush")
                bIsAdd = true;
            string path = mess_addpush_ret.path;
            // Matching uses the add/remove direction as well as the path, so an add and a remove
            // pending for the same path do not take each other's replies.
            IEnumerable<FileBusEventArgs> readinfo_eventargs_q = from _eventargs in mEventArgs where _eventargs is PushRegistEventArgs && (_eventargs as PushRegistEventArgs).bIsAdd == bIsAdd && (_eventargs as PushRegistEventArgs).mPath.CompareTo(path) == 0 && _eventargs.mState == FileBusEventArgs.STATE.WAIT_REPLY select _eventargs;
            if (readinfo_eventargs_q.Count() == 0) //There is no such remote path
            {
                // An add reply that no one is waiting for (for example, after FreeComm dropped the
                // request) queues a removal, so the server does not keep pushing to an unwatched
                // path.
                if (bIsAdd)
                {
                    PushRegist(path, null, false, null);
                }
            }
            else
            {

                PushRegistEventArgs _eventargs = readinfo_eventargs_q.First() as PushRegistEventArgs;
                _eventargs.mState = FileBusEventArgs.STATE.IDLE;
                _eventargs.mErrno = errno;
                if (errno == ERRNO.OK)
                {
                }
                else if (errno == ERRNO.NOEXIST)
                { }

                _eventargs.Handler();
                mEventArgs.Remove(_eventargs);
                if (_eventargs.bIsAdd)
                {
                    //建立相应的推动监视
                    PushEventArgs _pusheventargs = new PushEventArgs();
                    _pusheventargs.mClient = _eventargs.mClient;
                    _pusheventargs.mState = FileBusEventArgs.STATE.WAIT_REPLY;
                    _pusheventargs.mPath = _eventargs.mPath;
                    _pusheventargs.mErrno = ERRNO.PUSH;
                    _pusheventargs.handler = _eventargs.handler;
                    _pusheventargs.sponsor = _eventargs.sponsor;
                    mEventArgs.Add(_pusheventargs);
                }
                else
                {

                    // A remove reply drops only the first watch on that path; any further watches
                    // on the same path stay.
                    IEnumerable<FileBusEventArgs> pusheventargs_q = from pushea in mEventArgs where pushea is PushEventArgs && (pushea as PushEventArgs).mPath == _eventargs.mPath select pushea;
                    if (pusheventargs_q.Count() > 0)
                    {
                        mEventArgs.Remove(pusheventargs_q.First());
                    }
                    else
                    { }
                }
            }
        }
        #endregion

        /// <summary>
        /// 释放与sponsor相关的Event
        /// </summary>
        /// <param name="sponsor"></param>
        public void FreeComm(object sponsor)
        {
            // The matches are copied into a list first, because removing from mEventArgs while the
            // query still reads it would break the enumeration.
            List<FileBusEventArgs> eventargs_q = new List<FileBusEventArgs>();
            // Sponsors are compared by reference. Passing null frees every entry whose sponsor is
            // null, including removal requests queued internally.
            eventargs_q.AddRange(from _eventargs in mEventArgs where _eventargs.sponsor == sponsor select _eventargs);
            foreach (FileBusEventArgs _eventargs in eventargs_q)
            {
                if (_eventargs is PushEventArgs)
                {
                    PushEventArgs _pushregisteventargs = _eventargs as PushEventArgs;
                    // Each freed push watch queues an rmpush with a null sponsor. That request was
                    // added after the list was copied, so it survives this loop and is still sent.
                    PushRegist(_pushregisteventargs.mPath, null, false, null);
                }
                // Freed entries are removed without calling their handlers, so callers get no
                // final notification.
                _eventargs.mState = FileBusEventArgs.STATE.IDLE;
                mEventArgs.Remove(_eventargs);
            }
        }


        void CBF_Push(Message message)
        {
            PushMessageArgs mess_push = message.args as PushMessageArgs;
            string path = mess_push.path;
            // Pushes are matched by path only, without any state check, since watches always stay
            // in WAIT_REPLY.
            IEnumerable<FileBusEventArgs> readinfo_eventargs_q = from _eventargs in mEventArgs where _eventargs is PushEventArgs && (_eventargs as PushEventArgs).mPath == path select _eventargs;
            if (readinfo_eventargs_q.Count() == 0) //There is no such remote path
            {
                // A push for a path nobody watches queues a removal, so the server stops sending
                // pushes for that path.
                PushRegist(path, null, false, null);
            }
            else
            {
                PushEventArgs _eventargs = readinfo_eventargs_q.First() as PushEventArgs;
                FileElement target = new FileElement(mess_push.fileattr, System.IO.Path.GetFileName(path)) { LastWriteTime = mess_push.lastwritetime, CreateTime = mess_push.createtime, Size = mess_push.size };
                Root.ToUpdate(path, target, false);
                Save();
                // The watch is not removed after a push, so it keeps receiving later pushes until
                // it is unregistered or freed.
                _eventargs.Handler();
            }
        }

        /// <summary>
        /// 删除本地没有的文件
        /// </summary>
        /// <param name="fe"></param>
        void DelNoHereFiles(FileElement fe)
        {
            // Only directories are pruned; for any other element the method does nothing.
            if(fe.FileAttr == System.IO.FileAttributes.Directory)
            {
                string path = GetAbsPath(fe.FullName);
                if (System.IO.Directory.Exists(path))
                {
                    string[] allfiles = System.IO.Directory.GetFiles(path);
                    foreach (string filename in allfiles)
                    {
                        // Names are compared exactly against the element's children, so a file
                        // whose name differs only by case from a listed child is deleted.
                        int nChild = (from _fe in fe.child where _fe.Name.CompareTo(System.IO.Path.GetFileName(filename)) == 0 select _fe).Count();
                        if (nChild == 0)
                        {
                            System.IO.File.Delete(filename);
                        }
                    }
                    allfiles = System.IO.Directory.GetDirectories(path);
                    foreach (string filename in allfiles)
                    {
                        int nChild = (from _fe in fe.child where _fe.Name.CompareTo(System.IO.Path.GetFileName(filename)) == 0 select _fe).Count();
                        if (nChild == 0)
                        {
                            // Local subfolders missing from the listing are deleted recursively,
                            // with everything inside them.
                            System.IO.Directory.Delete(filename, true);
                        }
                    }
                }
            }


        }
  
        #endregion 客户端调用的文件服务

        #region 公用结构体

        /// <summary>
        /// Base for every queued request. mState normally goes WAIT_SEND, then WAIT_REPLY, then
        /// IDLE, and a multi-package read or write goes back to WAIT_SEND between packages.
        /// Handlers receive mClient as sender and the entry itself as arguments.
        /// </summary>
        public class FileBusEventArgs : EventArgs
        { 
            /// <summary>
            /// 事件参数的状态
            /// </summary>
            public enum STATE : int
            {
                WAIT_SEND,
                WAIT_REPLY,
                IDLE,
            }
            public STATE mState = STATE.WAIT_SEND;

            /// <summary>
            /// Aging counter used by DisposeEvent to choose the next request; it resets to 0 when
            /// the entry is sent.
            /// </summary>
            public int mWaitCnt = 0;

            public ERRNO mErrno;
            public EventHandler handler;
            public object mClient;
            public object sponsor;

            public void Handler()
            {
                if (handler != null)
                    handler(mClient, this);
            }

            public void NoConnect()
            {
                // The IDLE check makes repeated calls harmless: the handler gets NOCONNECT at most
                // once per entry.
                if (mState != STATE.IDLE)
                {
                    mState = STATE.IDLE;
                    mErrno = ERRNO.NOCONNECT;
                    Handler();
                }
            }

            public override string ToString()
            {
                return this.GetType().ToString() + " " + mErrno.ToString() + " " + mState.ToString();
            }
        }
    

        /// <summary>
        /// 事件ID定义
        /// </summary>
        public class ReadInfoEventArgs : FileBusEventArgs
        {
            public string mPath;
        }


        /// <summary>
        /// 事件ID定义
        /// </summary>
        public class RWEventArgs : FileBusEventArgs
        {
            public string mPath;

            public FileAttributes mFileAttributes;
            public UInt32 mFileSize;
            public string guid_remote;
            public string guid_local;

            /// <summary>
            /// The size of one transfer package in bytes. mPackageNo is a ushort, so the package
            /// numbers 0 to 65535 cover at most 889,192,448 bytes at this default size.
            /// </summary>
            public ushort mPackageSize = 13568;
            public ushort mPackageNo = 0;

            /// <summary>
            /// 获取文件体的绝对路来路径
            /// </summary>
            /// <param name="path"></param>
            /// <returns></returns>
            public string GetFilePath(string path)
            {
                // Only attributes exactly equal to Normal use the path as it is; any other value,
                // such as Directory, stores content in a .fileinfo.xml beside it.
                if (mFileAttributes == FileAttributes.Normal)
                    return path;
                else
                    return path + ".fileinfo.xml";
            }
        }
        public class ReadEventArgs : RWEventArgs
        {
        }


        public class WriteEventArgs : RWEventArgs
        {
        }

        public class PushRegistEventArgs : FileBusEventArgs
        {
            public string mPath;
            public bool bIsAdd;
        }

        public class PushEventArgs : FileBusEventArgs
        {
            /// <summary>
            /// Push watches use mPath both for matching incoming pushes and for unregistering in
            /// FreeComm.
            /// </summary>
            public string mPath;
        }

        public class DelEventArgs : FileBusEventArgs
        { 
            public string mPath;
        }



        /// <summary>
        /// 处理服务的函数体
        /// </summary>
        /// <param name="message"></param>
        delegate void FuncHandle(Message message);

        #endregion 公用结构体
    }
}
