// Stand-in for the phone UI runtime's dispatcher (System.Windows.Threading.Dispatcher): actions
// posted from any thread are queued and run on the thread that owns the dispatcher, when that
// thread (the phone host's UI thread) processes its queue. DispatcherTimer ticks there too: each
// ProcessQueue call ticks every running timer whose interval has passed (once).
using System;
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        [ThreadStatic]
        private static Dispatcher _current;

        private readonly Queue<Action> _queue = new Queue<Action>();
        private readonly object _lock = new object();
        private readonly AutoResetEvent _posted = new AutoResetEvent(false);

        public Thread Thread { get; private set; }

        public Dispatcher() { Thread = Thread.CurrentThread; }

        /// <summary>The dispatcher of the calling thread, made on first use.</summary>
        public static Dispatcher CurrentDispatcher
        {
            get { return _current ?? (_current = new Dispatcher()); }
        }

        public bool CheckAccess() { return Thread.CurrentThread == Thread; }

        public void BeginInvoke(Action action)
        {
            lock (_lock) { _queue.Enqueue(action); }
            _posted.Set();
        }

        public int PendingCount
        {
            get { lock (_lock) { return _queue.Count; } }
        }

        private readonly List<DispatcherTimer> _timers = new List<DispatcherTimer>();

        internal void AddTimer(DispatcherTimer timer) { lock (_lock) { if (!_timers.Contains(timer)) _timers.Add(timer); } }

        internal void RemoveTimer(DispatcherTimer timer) { lock (_lock) { _timers.Remove(timer); } }

        /// <summary>
        /// Ticks each running timer that is due (once), then runs every queued action, including
        /// ones queued meanwhile; returns how many queued actions ran.
        /// </summary>
        public int ProcessQueue()
        {
            DispatcherTimer[] timers;
            lock (_lock) { timers = _timers.ToArray(); }
            DateTime now = DateTime.UtcNow;
            foreach (DispatcherTimer timer in timers) timer.TickIfDue(now);
            int count = 0;
            while (true)
            {
                Action next;
                lock (_lock)
                {
                    if (_queue.Count == 0) return count;
                    next = _queue.Dequeue();
                }
                next();
                count++;
            }
        }

        /// <summary>Waits until something is posted or the time runs out.</summary>
        public bool WaitForWork(int milliseconds)
        {
            if (PendingCount > 0) return true;
            return _posted.WaitOne(milliseconds);
        }
    }

    /// <summary>A timer that ticks on its dispatcher's thread, when that thread processes its queue.</summary>
    public partial class DispatcherTimer
    {
        private readonly Dispatcher _dispatcher;
        private DateTime _due;

        public DispatcherTimer() { _dispatcher = Dispatcher.CurrentDispatcher; }

        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }
        public event EventHandler Tick;

        public void Start()
        {
            _due = DateTime.UtcNow + Interval;
            IsEnabled = true;
            _dispatcher.AddTimer(this);
        }

        public void Stop()
        {
            IsEnabled = false;
            _dispatcher.RemoveTimer(this);
        }

        internal void TickIfDue(DateTime now)
        {
            if (!IsEnabled || now < _due) return;
            _due = now + Interval;
            EventHandler handler = Tick;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
