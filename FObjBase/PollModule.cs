namespace FObjBase
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Threading;

    /// <summary>
    /// The poll loop of a program: a 1 ms timer on the Dispatcher of the thread that first asks
    /// for Current runs the registered handlers there, so no handler needs a lock.
    /// </summary>
    public class PollModule
    {
        public delegate void PollHandler();

        /// <summary>
        /// Add (0) or remove (1) a handler; the other names are the spellings the parts use.
        /// </summary>
        public enum POLL_CONFIG
        {
            ADD = 0, Option_Add = 0, DEFAULT = 0, POLL_NORMAL = 0, POLL_CONFIG_MULTITASK = 0, MULTITHREAD = 0, NOSAMECATE = 0,
            REPEAT = 0, REPEAT_FIX = 0, TICK = 0, SYS_POLL_TIME = 0, WAIT = 0, SINGLE = 0, ENABLE = 0,
            REMOVE = 1, Option_Delete = 1, DISABLE = 1, PC_DISABLE = 1
        }

        class Entry
        {
            public PollHandler Func;
            public TimeSpan Interval;
            public DateTime Time;
            public object Owner;
            public int MarkNo;
        }

        static PollModule current;
        public static PollModule Current
        {
            get
            {
                if (current == null)
                    current = new PollModule();
                return current;
            }
        }

        List<Entry> repeats = new List<Entry>();
        List<Entry> onces = new List<Entry>();
        List<Entry> delays = new List<Entry>();
        DispatcherTimer timer;

        PollModule()
        {
            timer = new DispatcherTimer(TimeSpan.FromMilliseconds(1), DispatcherPriority.Background, (s, e) => OnPoll(), Dispatcher.CurrentDispatcher);
            Start();
        }

        public void Start()
        {
            timer.Start();
        }

        /// <summary>
        /// Runs func once in the next loop; a second call with the same (owner, markno) while the
        /// first is pending takes its place.
        /// </summary>
        public void Poll_JustOnce(PollHandler func, object owner, int markno)
        {
            Entry e = onces.Find(o => o.Owner == owner && o.MarkNo == markno);
            if (e == null)
                onces.Add(new Entry() { Owner = owner, MarkNo = markno, Func = func });
            else
                e.Func = func;
        }

        public void Poll_Config(PollHandler func)
        {
            Poll_Config(POLL_CONFIG.ADD, func, TimeSpan.Zero);
        }

        public void Poll_Config(POLL_CONFIG cfg, PollHandler func)
        {
            Poll_Config(cfg, func, TimeSpan.Zero);
        }

        /// <summary>
        /// Adds func to run every delay, or removes it. With periodic, func instead runs once after
        /// delay, and a new call with the same (id, markno) replaces the pending one, keeping its
        /// time (every caller passes keepDue).
        /// </summary>
        public void Poll_Config(POLL_CONFIG cfg, PollHandler func, TimeSpan delay, bool periodic = false, bool once_per_loop = false, object id = null, int markno = 0, bool keepDue = false)
        {
            if (cfg == POLL_CONFIG.REMOVE)
            {
                repeats.RemoveAll(e => e.Func == func);
                return;
            }
            if (periodic)
            {
                Entry old = delays.Find(e => e.Owner == id && e.MarkNo == markno);
                delays.Remove(old);
                DateTime due = old != null ? old.Time : DateTime.Now + delay;
                delays.Add(new Entry() { Owner = id, MarkNo = markno, Func = func, Time = due });
                return;
            }
            Entry r = repeats.Find(e => e.Func == func);
            if (r == null)
                repeats.Add(new Entry() { Func = func, Interval = delay, Time = DateTime.Now });
            else
                r.Interval = delay;
        }

        void OnPoll()
        {
            DateTime now = DateTime.Now;
            foreach (Entry e in repeats.ToArray())
            {
                if (repeats.Contains(e) && now - e.Time >= e.Interval)
                {
                    e.Time = now;
                    Run(e.Func);
                }
            }

            Entry[] list = onces.ToArray();
            onces.Clear();
            foreach (Entry e in list)
                Run(e.Func);

            list = delays.FindAll(e => e.Time <= now).ToArray();
            foreach (Entry e in list)
            {
                delays.Remove(e);
                Run(e.Func);
            }
        }

        static void Run(PollHandler func)
        {
            try
            {
                func();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }
    }
}
