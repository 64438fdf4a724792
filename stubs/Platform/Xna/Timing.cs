// Stand-in for XNA's frame timing on the phone (Microsoft.Xna.Framework: GameTimer,
// FrameworkDispatcher, TitleContainer). There is no display here: the phone host drives the
// frames with GameTimer.RunFrames(n), each frame being 1/60 s of display time, on its UI thread.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Xna.Framework
{
    public class GameTimerEventArgs : EventArgs
    {
        public GameTimerEventArgs(TimeSpan elapsedTime)
        {
            ElapsedTime = elapsedTime;
        }

        public TimeSpan ElapsedTime { get; internal set; }
    }

    /// <summary>
    /// Raises FrameAction every display frame; Update once for every UpdateInterval of display
    /// time (every frame when UpdateInterval is zero), then Draw unless SuppressFrame was called.
    /// Only started timers tick.
    /// </summary>
    public partial class GameTimer
    {
        /// <summary>The display time one host frame stands for (1/60 s, rounded up).</summary>
        public static readonly TimeSpan FrameTime = TimeSpan.FromTicks((TimeSpan.TicksPerSecond + 59) / 60);

        private static readonly object _lock = new object();
        private static readonly List<GameTimer> _running = new List<GameTimer>();
        [ThreadStatic]
        private static bool _suppressDraw;
        private static long _framesRun;

        private TimeSpan _updateInterval = TimeSpan.FromTicks(333333);
        private TimeSpan _pending;
        private TimeSpan _sinceDraw;

        public event EventHandler<EventArgs> FrameAction;
        public event EventHandler<GameTimerEventArgs> Update;
        public event EventHandler<GameTimerEventArgs> Draw;

        public TimeSpan UpdateInterval
        {
            get { return _updateInterval; }
            set
            {
                if (value < TimeSpan.Zero) throw new ArgumentOutOfRangeException("value");
                _updateInterval = value;
            }
        }

        public bool IsRunning
        {
            get { lock (_lock) { return _running.Contains(this); } }
        }

        public void Start()
        {
            lock (_lock)
            {
                if (!_running.Contains(this)) _running.Add(this);
            }
        }

        public void Stop()
        {
            lock (_lock) { _running.Remove(this); }
        }

        /// <summary>Skips the Draw that would follow the Update now running.</summary>
        public static void SuppressFrame() { _suppressDraw = true; }

        /// <summary>How many frames the host has run so far.</summary>
        public static long FramesRun { get { lock (_lock) { return _framesRun; } } }

        /// <summary>
        /// Host side: runs n display frames on the calling thread, which must be the UI thread;
        /// after each frame, the actions posted to that thread's dispatcher run, as they would
        /// between two frames on the phone.
        /// </summary>
        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                GameTimer[] timers;
                lock (_lock)
                {
                    timers = _running.ToArray();
                    _framesRun++;
                }
                foreach (var timer in timers)
                {
                    if (timer.IsRunning) timer.Step();
                }
                System.Windows.Threading.Dispatcher.CurrentDispatcher.ProcessQueue();
            }
        }

        private void Step()
        {
            var frameAction = FrameAction;
            if (frameAction != null) frameAction(this, EventArgs.Empty);

            _sinceDraw += FrameTime;
            bool updated = false;
            _suppressDraw = false;
            if (_updateInterval <= TimeSpan.Zero)
            {
                RaiseUpdate(FrameTime);
                updated = true;
            }
            else
            {
                _pending += FrameTime;
                while (_pending >= _updateInterval && IsRunning)
                {
                    _pending -= _updateInterval;
                    RaiseUpdate(_updateInterval);
                    updated = true;
                }
            }

            bool suppressed = _suppressDraw;
            _suppressDraw = false;
            if (!updated || suppressed || !IsRunning) return;

            var draw = Draw;
            var elapsed = _sinceDraw;
            _sinceDraw = TimeSpan.Zero;
            if (draw != null) draw(this, new GameTimerEventArgs(elapsed));
        }

        private void RaiseUpdate(TimeSpan elapsed)
        {
            var update = Update;
            if (update != null) update(this, new GameTimerEventArgs(elapsed));
        }
    }

    /// <summary>XNA's pump for its audio and media events; nothing here needs pumping.</summary>
    public static class FrameworkDispatcher
    {
        public static void Update() { }
    }

    /// <summary>Opens files shipped beside the app (its output folder), by relative name.</summary>
    public static class TitleContainer
    {
        public static Stream OpenStream(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            name = name.Replace('\\', '/');
            if (Path.IsPathRooted(name)) throw new ArgumentException("The title's files are opened by relative name.", "name");
            string path = Path.Combine(AppContext.BaseDirectory, name);
            if (!File.Exists(path)) throw new FileNotFoundException("No such file is shipped with the title.", name);
            return File.OpenRead(path);
        }
    }
}
