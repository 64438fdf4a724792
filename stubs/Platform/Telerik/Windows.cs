// Stand-in for the Telerik phone windows (Telerik.Windows.Controls.RadWindow, RadModalWindow):
// a window shows its Content while IsOpen; open windows are kept in a static list (newest last)
// that the phone host prints and taps into, and the back key closes the newest one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public partial class RadWindow : ContentControl
    {
        private static readonly List<RadWindow> _openWindows = new List<RadWindow>();

        /// <summary>The windows now open, oldest first (a snapshot).</summary>
        public static IList<RadWindow> OpenWindows
        {
            get { lock (_openWindows) { return _openWindows.ToList(); } }
        }

        public event EventHandler WindowClosed;

        public bool IsOpen { get { return Get<bool>(); } set { Set(value); } }
        public bool IsFullScreen { get { return Get<bool>(); } set { Set(value); } }
        public bool IsClosedOnBackButton { get { return Get<bool>(); } set { Set(value); } }
        public bool IsClosedOnOutsideTap { get { return Get<bool>(); } set { Set(value); } }

        protected override T DefaultOf<T>(string name)
        {
            if (name == "IsClosedOnBackButton" || name == "IsClosedOnOutsideTap") return (T)(object)true;
            return base.DefaultOf<T>(name);
        }

        protected override void OnPropertyChanged(string name, object oldValue, object newValue)
        {
            base.OnPropertyChanged(name, oldValue, newValue);
            if (name != "IsOpen") return;
            if ((bool)newValue)
            {
                lock (_openWindows) { _openWindows.Remove(this); _openWindows.Add(this); }
                RaiseLoaded();
            }
            else
            {
                lock (_openWindows) { _openWindows.Remove(this); }
                if (WindowClosed != null) WindowClosed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The phone's back key while windows are open: closes the newest open window that closes
        /// on back and answers true; false when no window took the key. A window that does not
        /// close on back still takes the key (it stays open).
        /// </summary>
        public static bool HandleBackKey()
        {
            RadWindow top = OpenWindows.LastOrDefault();
            if (top == null) return false;
            if (top.IsClosedOnBackButton) top.IsOpen = false;
            return true;
        }
    }

    public partial class RadModalWindow : RadWindow
    {
    }

    /// <summary>Shows its Content while running; the page shows and hides it.</summary>
    public partial class RadBusyIndicator : ContentControl
    {
        public bool IsRunning { get { return Get<bool>(); } set { Set(value); } }
    }
}
