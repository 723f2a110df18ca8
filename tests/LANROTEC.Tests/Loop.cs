using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;
using FObjBase;

// The tests share one poll loop, object system and working directory (servers change into their
// folder), so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The poll loop of the tests: one thread that owns PollModule and runs its Dispatcher, as a
/// program's start does. Tests hand their work to it and wait for results.
/// </summary>
static class Loop
{
    static Dispatcher dispatcher;

    static Loop()
    {
        var ready = new ManualResetEvent(false);
        Dispatcher d = null;
        var thread = new Thread(() =>
        {
            d = Dispatcher.CurrentDispatcher;
            PollModule.Current.Start();
            ready.Set();
            Dispatcher.Run();
        });
        thread.IsBackground = true;
        thread.Start();
        ready.WaitOne();
        dispatcher = d;
    }

    public static T Invoke<T>(Func<T> func)
    {
        T result = default(T);
        Invoke(() => { result = func(); });
        return result;
    }

    /// <summary>
    /// Runs action on the loop and waits for it (Mono's Dispatcher.Invoke hangs when called from
    /// another thread). It is posted at the priority of PollModule's timer: Mono's Dispatcher can
    /// lose a post when two threads post at different priorities at once.
    /// </summary>
    public static void Invoke(Action action)
    {
        Exception error = null;
        var done = new ManualResetEvent(false);
        dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
        {
            try { action(); } catch (Exception e) { error = e; }
            done.Set();
        }));
        done.WaitOne();
        if (error != null)
            throw new Exception("on the poll loop", error);
    }

    /// <summary>Waits until cond, run on the loop, is true; false after ms.</summary>
    public static bool WaitFor(Func<bool> cond, int ms = 5000)
    {
        var sw = Stopwatch.StartNew();
        while (sw.ElapsedMilliseconds < ms)
        {
            if (Invoke(cond))
                return true;
            Thread.Sleep(20);
        }
        return false;
    }

    /// <summary>A free 127.0.0.1 endpoint for a test's server, chosen by the system.</summary>
    public static System.Net.IPEndPoint NewEP()
    {
        var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        l.Start();
        var ep = (System.Net.IPEndPoint)l.LocalEndpoint;
        l.Stop();
        return ep;
    }
}
