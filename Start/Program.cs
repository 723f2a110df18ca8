/*
 * Takes the server kind from the first argument and makes a folder of that name under the program
 * folder. It works in that folder, starts the poll loop, and builds that kind's gauge, plus an
 * OBJProxy for blowing, blowingscan and feedback. It then blocks in the Dispatcher loop.
 */
using System;
using System.IO;
using System.Windows.Threading;
using FObjBase;

namespace LANROTEC.Start
{
    /// <summary>
    /// Starts one server: the poll loop, the server's TDGage("Gage1") with its proxies, then the
    /// Dispatcher loop until the process is stopped. Each server runs in its own folder.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            // With no argument the name is "", so the base folder itself is created and made
            // current before the usage line ends the run.
            string name = args.Length > 0 ? args[0] : "";
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
            Directory.CreateDirectory(dir);
            // Relative paths opened after this resolve inside dir, which keeps each server's files
            // apart.
            Directory.SetCurrentDirectory(dir);
            PollModule.Current.Start();
            object gage, proxy = null;
            switch (name)
            {
                case "winder":
                    gage = new LANROTEC.Winder.Server.TDGage("Gage1");
                    break;
                case "ibc":
                    gage = new LANROTEC.IBC.Server.TDGage("Gage1");
                    break;
                case "blowing":
                    var blowing = new LANROTEC.Thick.Blowing.Server.TDGage("Gage1");
                    proxy = new LANROTEC.Thick.Blowing.Server.OBJProxy.OBJProxy(0, blowing);
                    gage = blowing;
                    break;
                case "blowingscan":
                    var scan = new LANROTEC.Thick.BlowingScan.Server.TDGage("Gage1");
                    proxy = new LANROTEC.Thick.BlowingScan.Server.OBJProxy.OBJProxys(0, scan);
                    gage = scan;
                    break;
                case "feedback":
                    var feedback = new LANROTEC.FeedbackRenZiJia.Server.TDGage("Gage1");
                    proxy = new LANROTEC.FeedbackRenZiJia.Server.OBJProxy.OBJProxy(0, feedback);
                    gage = feedback;
                    break;
                default:
                    Console.Error.WriteLine("usage: LANROTEC.Start blowing|blowingscan|feedback|ibc|winder");
                    return;
            }
            Console.WriteLine(name + " started in " + dir);
            // Run returns only when the dispatcher shuts down.
            Dispatcher.Run();
            // These keep gage and proxy referenced past Run, so neither can be collected while the
            // loop is running.
            GC.KeepAlive(gage);
            GC.KeepAlive(proxy);
        }
    }
}
