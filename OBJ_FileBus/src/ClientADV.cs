/*
 * Gives a callback-based view of the server's files on top of one Client it owns, using that
 * client's local tree to avoid needless downloads. Opening a directory reads it and, on success,
 * subscribes to pushes for it; a later push whose node is marked Update triggers a fresh read.
 * Reading a file checks the local tree and disk first and may ask only for the file information
 * before deciding to download. Every reply reaches the caller's onFresh with this ClientAdv as
 * sender, so callers must handle whichever event-args type the chosen path produced.
 */
using System;
using System.Collections.Generic;


namespace OBJ_FileBus
{
    //像本地文件系统一样访问服务器的文件（如同访问服务器的文件系统）,首先要以RootPath为root搭建本地的Xml树,每个节点有个成员变量代表是否更新
    public class ClientAdv
    {
        public Client mClient;

        public FileElement Root{get{return mClient.Root;}}

        public string RootPath
        {
            get { return mClient.RootPath; }
            set {mClient.RootPath = value;}
        }
        List<string> onOpenDirectory = new List<string>();
        public ClientAdv(string rootPath)
        {
            mClient = new Client(rootPath);
        }

        public void OpenDirectory(string server_path,object sponsor, EventHandler onFresh)
        {
            //先获得更新的文件列表，并订阅文件推动
            mClient.Read(server_path,sponsor, (object sender, EventArgs e) =>
            {
                if (((Client.ReadEventArgs)e).mErrno == ERRNO.OK)
                {
                    // The caller is refreshed before the push subscription is made, and the
                    // subscription uses the path and sponsor echoed back in the reply, not the
                    // arguments of this call.
                    onFresh.Invoke(this, e);
                    mClient.PushRegist(((Client.ReadEventArgs)e).mPath, ((Client.ReadEventArgs)e).sponsor, true, (object _sender, EventArgs _e) =>
                    {
                        // The same handler receives both the result of the registration and later
                        // push notifications; any argument that is not a registration result is
                        // treated as a push.
                        if (_e is Client.PushRegistEventArgs)
                        {
                            if (((Client.PushRegistEventArgs)_e).mErrno == ERRNO.OK)
                            {

                            }
                        }
                        else
                        {
                            //收到推动信息，发来差异数据，需重建子树
                            if (mClient.Root.SelectSingleNode(((Client.PushEventArgs)_e).mPath).Update)
                            {
                                mClient.Read(((Client.PushEventArgs)_e).mPath, ((Client.PushEventArgs)_e).sponsor, (object sender2, EventArgs e2) =>
                                {
                                    onFresh.Invoke(this, e2);
                                });
                            }
                        }
                    });
                }
                else
                    onFresh.Invoke(this, e);
            });
            //当发来推动信息时，执行mClient.Read,严格来说，推动信息可以只发送变更条目,或者推动异常
        }

        public void OpenDirectoryWithoutPush(string server_path, object sponsor, EventHandler onFresh)
        {
            mClient.Read(server_path, sponsor, (object sender, EventArgs e) =>
            {
                onFresh.Invoke(this, e);
            });
        }
        public void CloseDirectory(string server_path)
        {
            // Passing false with no sponsor or handler removes the subscription that OpenDirectory
            // added for this path.
            mClient.PushRegist(server_path, null, false, null);
        }

        public void PushRegist(string path, object sponsor, bool isAdd, EventHandler handler)
        {
            mClient.PushRegist(path, sponsor, isAdd, handler);
        }

        public string GetAbsPath(string path)
        {
            return mClient.GetAbsPath(path);
        }
        public void FreeComm(object sponsor)
        {
            mClient.FreeComm(sponsor);
        }
        public void ReadFile(string server_path, object sponsor, EventHandler onFresh)
        {
            FileElement fe = mClient.Root.SelectSingleNode(server_path);
            // A full read is needed when the file is unknown in the tree, flagged Update, or
            // missing from the local mirror directory; otherwise only the file information is
            // fetched first.
            if (fe == null || fe.Update || !System.IO.File.Exists(mClient.GetAbsPath(server_path)))
            {
                mClient.Read(server_path,sponsor, (object sender, EventArgs e) =>
                {
                    onFresh.Invoke(this, e);
                });
            }
            else
            {
                mClient.ReadInfo(server_path,sponsor, (object sender, EventArgs e) =>
                {
                    if ((e as Client.ReadInfoEventArgs).mErrno == ERRNO.OK)
                    {
                        // The node is looked up again by the path in the reply, because the
                        // information request may have changed the tree. If it is now missing,
                        // flagged, or its file is gone, the file is read; otherwise the cached
                        // copy stands and onFresh gets the information reply.
                        fe = mClient.Root.SelectSingleNode((e as Client.ReadInfoEventArgs).mPath);
                        if (fe == null || fe.Update || !System.IO.File.Exists(mClient.GetAbsPath((e as Client.ReadInfoEventArgs).mPath)))
                        {
                            mClient.Read((e as Client.ReadInfoEventArgs).mPath,(e as Client.ReadInfoEventArgs).sponsor, (object sender2, EventArgs e2) =>
                            {
                                onFresh.Invoke(this, e2);
                            });
                        }
                        else
                        {
                            onFresh.Invoke(this, e);
                        }
                    }
                    else
                    {
                        onFresh.Invoke(this, e);
                    }
                });
            }
        }


        public void WriteFile(string server_path,object sponsor, EventHandler onFresh)
        {
            mClient.Write(server_path, sponsor, (object sender, EventArgs e) =>
               {
                   onFresh.Invoke(this, e);
               });
        }

        public void Del(string server_path, object sponsor, EventHandler onFresh)
        {
            mClient.Del(server_path, sponsor, (object sender, EventArgs e) =>
            {
                onFresh.Invoke(this, e);
            });
        }
    }
}
