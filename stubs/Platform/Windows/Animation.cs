// Stand-in for the phone UI runtime's animations (System.Windows.Media.Animation). The app's
// storyboards animate nothing here (no layout or rendering is rebuilt): Begin runs the storyboard
// to its end at once, so Completed is raised through the dispatcher; Stop before that cancels it.
using System;

namespace System.Windows.Media.Animation
{
    public partial class Timeline : DependencyObject
    {
        public event EventHandler Completed;

        protected void RaiseCompleted()
        {
            EventHandler handler = Completed;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }

    public partial class Storyboard : Timeline
    {
        private int _run;

        /// <summary>How many times Begin was called (the phone host and tests read it).</summary>
        public int BeginCount { get; private set; }

        public void Begin()
        {
            BeginCount++;
            int run = ++_run;
            Dispatcher.BeginInvoke(new Action(() => { if (run == _run) RaiseCompleted(); }));
        }

        public void Stop() { _run++; }
    }
}

namespace System.Windows
{
    /// <summary>A property path as XAML writes it ("Name", "Entry.ShortName").</summary>
    public partial class PropertyPath
    {
        public PropertyPath(string path) { Path = path; }
        public string Path { get; private set; }
        public override string ToString() { return Path; }
    }
}
