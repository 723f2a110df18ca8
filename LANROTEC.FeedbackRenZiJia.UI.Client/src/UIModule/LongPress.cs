/*
 * Tracks a press-and-hold on a UI element and reports its progress for binding, raising LongClick
 * once the hold lasts IntervalMs. Init hooks mouse and touch down/up on the element. A press
 * zeroes Progress, restarts a stopwatch and starts a 100 ms timer whose ticks scale elapsed time
 * onto 0..Max. A release stops that timer and starts a second one that clears Progress on its next
 * tick. IsOK and IsRunning are computed from Progress, so the Progress setter also announces them.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;

namespace LANROTEC.FeedbackRenZiJia.UI.Client.UIModule
{
    public class LongPress : INotifyPropertyChanged
    {
        public int Progress
        {
            get { return progress; }
            set
            {
                if (progress != value)
                {
                    progress = value;
                    //每次改变进度时，查看是否是完成状态
                    NotifyPropertyChanged("Progress");
                    NotifyPropertyChanged("IsOK");
                    NotifyPropertyChanged("IsRunning");
                }
            }
        }

        public int Max
        {
            get { return max; }
            set
            {
                if (max != value)
                {
                    max = value;
                    // Changing Max can change whether Progress equals it, so IsOK is refreshed
                    // here too.
                    this.NotifyPropertyChanged("IsOK");
                    NotifyPropertyChanged("Max");
                }
            }
        }

        public int IntervalMs
        {
            get { return intervalMs; }
            set
            {
                if (intervalMs != value)
                {
                    intervalMs = value;
                    NotifyPropertyChanged("IntervalMs");
                }
            }
        }


        private int progress = 0;
        private int max = 360;
        private int intervalMs = 2000;
        private Stopwatch stopwatch = new Stopwatch();
        private DispatcherTimer t = new DispatcherTimer();
        /// <summary>
        /// Acts as a one-shot timer because T_reset_Tick stops it. After a release, Progress keeps
        /// its value, and IsOK keeps its result, for about 100 ms before it is cleared.
        /// </summary>
        DispatcherTimer t_reset = new DispatcherTimer();

        public LongPress()
        {
            t.Tick += T_Tick;
            t.Interval = TimeSpan.FromSeconds(0.1);

            t_reset.Tick += T_reset_Tick;
            t_reset.Interval = TimeSpan.FromSeconds(0.1);
        }

        private void T_reset_Tick(object sender, EventArgs e)
        {
            Reset();
            t_reset.Stop();
        }

        public void Init(UIElement element)
        {
            // The handlers are lambdas and are never removed. If Init is called for several
            // elements, each one is hooked, but LongClick only receives the last element as its
            // sender.
            element.PreviewMouseDown += (s, e) => button_MouseDown();
            element.PreviewTouchDown += (s, e) => button_MouseDown();

            element.PreviewMouseUp += (s, e) => button_MouseUp();
            element.PreviewTouchUp += (s, e) => button_MouseUp();

            this.element = element;
        }

        public void button_MouseDown()
        {
            Progress = 0;
            // Restart sets the elapsed time back to zero, so every hold is measured from its own
            // press.
            stopwatch.Restart();
            t.Start();
        }

        public void button_MouseUp()
        {
            t.Stop();
            t_reset.Start();
        }

        public RoutedEventHandler LongClick;
        private UIElement element;

        private void T_Tick(object sender, EventArgs e)
        {
            var ellapse = stopwatch.Elapsed;
            // The scaling is done in double. With Max 360 and IntervalMs 2000, 500 ms held gives
            // 360*500/2000 = 90, and 2000 ms gives 360, which completes the hold.
            var i1 = Max * ellapse.TotalMilliseconds / IntervalMs;
            if (i1 >= Max)
            {
                // Progress is clamped to Max, so IsOK becomes true, and the timer stops, so
                // LongClick fires once per hold.
                Progress = Max;
                stopwatch.Stop();
                t.Stop();
                // The sender is the element passed to Init, and the event args are null.
                LongClick?.Invoke(element, null);
                return;
            }
            // The cast truncates, so 89.9 becomes 89.
            Progress = (int)i1;
        }

        public bool IsOK
        {
            get { return Progress == Max; }
        }

        public bool IsRunning
        {
            // Progress is set to 0 on a press, so this turns true at the first tick that reaches
            // 1, and false again once the reset runs after a release.
            get { return Progress > 0; }
        }

        public void Reset()
        {
            Progress = 0;
        }



        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
    }
}
