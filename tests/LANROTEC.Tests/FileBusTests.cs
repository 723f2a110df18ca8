using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FObjBase;
using OBJ_FileBus;
using Xunit;

/// <summary>
/// The file bus (023): a Client (as the remote history window uses it) against the Server over
/// loopback. The server's files are under a temp folder; the client's copies are under
/// filebus\&lt;name&gt; of the working folder, as the client keeps them, and are removed after.
/// </summary>
public class FileBusTests
{
    /// <summary>A server and a connected client; the server object id is fixed, so one at a time.</summary>
    class Bus : IDisposable
    {
        public string Root = Path.Combine(Path.GetTempPath(), "fb_" + Guid.NewGuid().ToString("N"));
        public ClientAdv Client;
        public List<string> LocalFiles = new List<string>();
        System.Net.IPEndPoint ep = Loop.NewEP();
        Server_OBJProxy proxy;
        Client_OBJProxy cproxy;

        public Bus()
        {
            Directory.CreateDirectory(Root);
            Loop.Invoke(() =>
            {
                proxy = new Server_OBJProxy(0, new Server(Root));
                FObjSys.Current.Start_Conn_Server(ep, FILEBUS_OBJ_INTERFACE.ID);
                Client = new ClientAdv("test_" + Guid.NewGuid().ToString("N"));
                cproxy = new Client_OBJProxy(Client.mClient);
                FObjSys.Current.Connect_to_Another_OBJSys(ep, cproxy.ID);
            });
            Assert.True(Loop.WaitFor(() => Client.mClient.HasInit));
        }

        /// <summary>Runs one order and waits for its last answer (a read or write answers once per package).</summary>
        public Client.FileBusEventArgs Do(Action<EventHandler> order)
        {
            Client.FileBusEventArgs last = null;
            Loop.Invoke(() => order((s, e) => last = (Client.FileBusEventArgs)e));
            Assert.True(Loop.WaitFor(() => last != null && last.mState == OBJ_FileBus.Client.FileBusEventArgs.STATE.IDLE));
            return last;
        }

        public void Dispose()
        {
            Loop.Invoke(() =>
            {
                FObjSys.Current.Disconnect_to_Another_OBJSys(ep, cproxy.ID);
                cproxy.Dispose();
                proxy.Dispose();
            });
            foreach (string f in LocalFiles)
                File.Delete(Client.GetAbsPath(f));
            File.Delete(Client.RootPath + ".fileinfo.xml");
            Directory.Delete(Client.RootPath, true);
            Directory.Delete(Root, true);
        }
    }

    static byte[] Bytes(int n, int seed)
    {
        var b = new byte[n];
        new Random(seed).NextBytes(b);
        return b;
    }

    [Fact]
    public void AFileIsWrittenReadBackAndDeletedOverTheBus()
    {
        using (var bus = new Bus())
        {
            bus.LocalFiles.AddRange(new[] { "\\a.bin", "\\d\\b.bin" });
            // Both files take more than one package (13568 bytes).
            byte[] up = Bytes(30000, 1), down = Bytes(20000, 2);
            File.WriteAllBytes(bus.Client.GetAbsPath("\\a.bin"), up);
            Directory.CreateDirectory(Path.Combine(bus.Root, "d"));
            File.WriteAllBytes(Path.Combine(bus.Root, "d", "b.bin"), down);

            Assert.Equal(ERRNO.OK, bus.Do(h => bus.Client.WriteFile("\\a.bin", this, h)).mErrno);
            Assert.Equal(up, File.ReadAllBytes(Path.Combine(bus.Root, "a.bin")));

            Assert.Equal(ERRNO.OK, bus.Do(h => bus.Client.ReadFile("\\d\\b.bin", this, h)).mErrno);
            Assert.Equal(down, File.ReadAllBytes(bus.Client.GetAbsPath("\\d\\b.bin")));
            var fe = bus.Client.Root.SelectSingleNode("\\d\\b.bin");
            Assert.Equal(new[] { 20000, 20000 }, new[] { fe.Size, fe.DownloadSize });
            Assert.False(fe.Update);

            // A folder standing where the copy goes: the read fails.
            File.Delete(bus.Client.GetAbsPath("\\d\\b.bin"));
            Directory.CreateDirectory(bus.Client.GetAbsPath("\\d\\b.bin"));
            Assert.Equal(ERRNO.ERROR, bus.Do(h => bus.Client.ReadFile("\\d\\b.bin", this, h)).mErrno);
            Directory.Delete(bus.Client.GetAbsPath("\\d\\b.bin"));

            Assert.Equal(ERRNO.OK, bus.Do(h => bus.Client.Del("\\a.bin", this, h)).mErrno);
            Assert.False(File.Exists(Path.Combine(bus.Root, "a.bin")));
        }
    }

    [Fact]
    public void AChangedFolderIsPushedAndListedAndAMissingFileIsReported()
    {
        using (var bus = new Bus())
        {
            string dir = Path.Combine(bus.Root, "dir");
            Directory.CreateDirectory(dir);
            Directory.SetLastWriteTime(dir, DateTime.Now.AddHours(-1));
            var events = new List<EventArgs>();
            Loop.Invoke(() => bus.Client.PushRegist("\\dir", this, true, (s, e) => events.Add(e)));
            Assert.True(Loop.WaitFor(() => events.Count == 1));
            Assert.Equal(ERRNO.OK, ((Client.PushRegistEventArgs)events[0]).mErrno);

            File.WriteAllText(Path.Combine(dir, "new.txt"), "x");
            Assert.True(Loop.WaitFor(() => events.Count == 2));
            Assert.IsType<Client.PushEventArgs>(events[1]);
            Assert.True(bus.Client.Root.SelectSingleNode("\\dir").Update);

            // Reading the folder brings its listing into the tree.
            Assert.Equal(ERRNO.OK, bus.Do(h => bus.Client.ReadFile("\\dir", this, h)).mErrno);
            Assert.Equal(new[] { "new.txt" }, bus.Client.Root.SelectSingleNode("\\dir").child.Select(c => c.Name));
            Assert.False(bus.Client.Root.SelectSingleNode("\\dir").Update);

            Assert.Equal(ERRNO.NOEXIST, bus.Do(h => bus.Client.ReadFile("\\none.txt", this, h)).mErrno);
        }
    }
}
