/*
 * Decodes each order into a Message, maps its client path under root, and runs it on the disk,
 * through FileSystemInfoRW for file content. The answer carries the same order name and the
 * client's own path. It leaves as bytes through SendMessageEvent, so nothing goes out while no
 * handler is attached. RequestService, the CheckPush poll and ClosePush share the push list.
 * CheckPush sends each change to the context saved when the push was registered, and an order with
 * an unknown name gets no answer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FObjBase;

namespace OBJ_FileBus
{
    /// <summary>
    /// The server half of the file bus: does the orders of Client (readinfo, read, write, rm,
    /// addpush, rmpush) on the files under root and answers each with a Message of the same order.
    /// A path registered with addpush is sent as "push" to its client when its last write time
    /// changes (checked every second).
    /// </summary>
    public class Server
    {
        /// <summary>
        /// The handler gets the connection to answer and the encoded Message; Server_OBJProxy turns
        /// each one into a function-32 call.
        /// </summary>
        public delegate void SendMessageEventHandler(ConnContext to, byte[] msg);
        public event SendMessageEventHandler SendMessageEvent;

        /// <summary>
        /// One push subscription; lastwritetime is the time last sent or seen, and each poll
        /// compares the disk against it.
        /// </summary>
        class PushRegist
        {
            public ConnContext to;
            public string path;
            public DateTime lastwritetime;
        }

        string root;
        /// <summary>
        /// Instance state for package transfers: GetContent and SetFileContent carry a guid between
        /// the packages of one file, while the info reads here are static calls.
        /// </summary>
        FileSystemInfoRW mFileSystemInfo = new FileSystemInfoRW();
        List<PushRegist> mPushRegists = new List<PushRegist>();

        public Server(string root)
        {
            this.root = root;
            // From here on, CheckPush runs from the poll module about once a second for the life
            // of the process.
            PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.ENABLE, CheckPush, TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// A client path "\dir\file" as a path under root on this system.
        /// </summary>
        string GetAbsPath(string path)
        {
            // Root "D:\data" and path "\dir\a.txt" give "dir\a.txt" after the trim, then
            // "D:\data\dir\a.txt". Without the trim the path would be rooted, and Path.Combine
            // would return it alone, outside root.
            return Path.Combine(root, path.Replace('\\', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar));
        }

        public void RequestService(ConnContext from, byte[] order_bytes)
        {
            Message order = Message.Bytes2Message(order_bytes);
            // The cast expects every order's args to derive from FileOptMessageArgs, and the path
            // is resolved before the order name is checked.
            FileOptMessageArgs args = (FileOptMessageArgs)order.args;
            string path = GetAbsPath(args.path);
            RetMessageArgs ret;
            switch (order.order)
            {
                case "readinfo":
                    ReadInfoRetMessageArgs info = new ReadInfoRetMessageArgs();
                    if (!FileSystemInfoRW.GetInfo(path, out info.fileattr, out info.createtime, out info.lastwritetime, out info.size))
                        info.errno = ERRNO.NOEXIST;
                    ret = info;
                    break;
                case "read":
                    ret = Read(path, (ReadParamMessageArgs)args);
                    break;
                case "write":
                    ret = Write(path, (WriteParamMessageArgs)args);
                    break;
                case "rm":
                    ret = new RetMessageArgs();
                    // The directory case comes first and deletes recursively; a path that is
                    // neither a directory nor a file answers NOEXIST.
                    if (Directory.Exists(path))
                        Directory.Delete(path, true);
                    else if (File.Exists(path))
                        File.Delete(path);
                    else
                        ret.errno = ERRNO.NOEXIST;
                    break;
                case "addpush":
                    // The push context has magic 0, and it keeps the client path, so CheckPush can
                    // resolve it again and echo it. The time is taken now, so the first poll fires
                    // only on a later change. Two addpush orders for the same path make two
                    // entries and two pushes per change.
                    mPushRegists.Add(new PushRegist() { to = new ConnContext(from.from, from.srcid, 0), path = args.path, lastwritetime = FileSystemInfoRW.GetLastWriteTime(path) });
                    ret = new PushRetMessageArgs();
                    break;
                case "rmpush":
                    // It matches by connection, srcid and path, ignoring magic, and it removes
                    // every duplicate at once.
                    mPushRegists.RemoveAll(p => p.to.from == from.from && p.to.srcid == from.srcid && p.path == args.path);
                    ret = new PushRetMessageArgs();
                    break;
                default:
                    // An unknown order gets no reply at all.
                    return;
            }
            // The reply echoes the client path, not the absolute one.
            ret.path = args.path;
            Send(from, new Message() { order = order.order, args = ret });
        }

        ReadRetMessageArgs Read(string path, ReadParamMessageArgs args)
        {
            // Echoing guid, package size and package number lets the client match this answer to
            // the package it asked for.
            ReadRetMessageArgs ret = new ReadRetMessageArgs() { guid = args.guid, package_size = args.package_size, package_no = args.package_no };
            int size;
            // The size from GetInfo is discarded; the file size comes from GetContent.
            FileSystemInfoRW.GetInfo(path, out ret.fileattr, out ret.createtime, out ret.lastwritetime, out size);
            // DOING means more packages remain for this guid.
            ret.errno = ToErrno(mFileSystemInfo.GetContent(path, ref ret.guid, args.package_no, args.package_size, out ret.filecontent, out ret.filesize));
            return ret;
        }

        WriteRetMessageArgs Write(string path, WriteParamMessageArgs args)
        {
            // fileattr starts as the requested one, so a failed write echoes it; on OK it is read
            // back from disk with the times.
            WriteRetMessageArgs ret = new WriteRetMessageArgs() { guid = args.guid, fileattr = args.fileattr };
            ret.errno = ToErrno(mFileSystemInfo.SetFileContent(path, ref ret.guid, args.filesize, args.package_size, args.package_no, args.filecontent));
            int size;
            if (ret.errno == ERRNO.OK)
                FileSystemInfoRW.GetInfo(path, out ret.fileattr, out ret.createtime, out ret.lastwritetime, out size);
            return ret;
        }

        static ERRNO ToErrno(FileSystemInfoRW.OptFileContentResult result)
        {
            // Every result other than OK, Doing and NoExist becomes ERROR.
            switch (result)
            {
                case FileSystemInfoRW.OptFileContentResult.OK: return ERRNO.OK;
                case FileSystemInfoRW.OptFileContentResult.Doing: return ERRNO.DOING;
                case FileSystemInfoRW.OptFileContentResult.NoExist: return ERRNO.NOEXIST;
                default: return ERRNO.ERROR;
            }
        }

        void CheckPush()
        {
            // It loops over a copy, so the list can change during a send without breaking the
            // loop.
            foreach (PushRegist p in mPushRegists.ToArray())
            {
                PushMessageArgs args = new PushMessageArgs() { path = p.path };
                FileSystemInfoRW.GetInfo(GetAbsPath(p.path), out args.fileattr, out args.createtime, out args.lastwritetime, out args.size);
                if (args.lastwritetime == p.lastwritetime)
                    continue;
                // The time is stored before sending, so each change is pushed once.
                p.lastwritetime = args.lastwritetime;
                Send(p.to, new Message() { order = "push", args = args });
            }
        }

        /// <summary>
        /// Drops the push registrations of the clients that match, e.g. those of a lost link.
        /// </summary>
        public void ClosePush(Predicate<ConnContext> match)
        {
            // match sees the stored context, whose magic is 0.
            mPushRegists.RemoveAll(p => match(p.to));
        }

        void Send(ConnContext to, Message msg)
        {
            // With no subscriber the message is dropped.
            if (SendMessageEvent != null)
                SendMessageEvent(to, msg.ToBytes());
        }
    }
}
