using System;
using System.Threading;
using System.Windows;

namespace LANROTEC.AppHelper
{
    /// <summary>
    /// Lets one instance of a program run at a time. The first instance holds a named mutex (named
    /// after the program's Application class) for as long as it runs; a second instance finds it
    /// taken and ends at once, before any of its windows is made (Application.Shutdown would still
    /// make the StartupUri window, and with it start the program's work).
    /// </summary>
    public class AppJustOne
    {
        private Mutex mutex;

        public AppJustOne(Application app)
        {
            bool createdNew;
            mutex = new Mutex(true, "LANROTEC.AppJustOne." + app.GetType().FullName, out createdNew);
            if (!createdNew)
                Environment.Exit(0);
        }
    }
}
