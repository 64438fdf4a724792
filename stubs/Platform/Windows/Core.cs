// Stand-in for the phone UI runtime's element base (System.Windows): elements keep their
// property values in a plain bag and raise PropertyChanged when one changes, which is what
// bindings, templates and the phone host read. No layout or rendering is rebuilt.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace System.Windows
{
    public enum Visibility { Visible = 0, Collapsed = 1 }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public partial class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; set; }
    }

    /// <summary>
    /// Property bag with change notification. Properties declared as
    /// <c>get { return Get&lt;T&gt;(); } set { Set(value); }</c> are stored by name; attached
    /// properties are stored as "Owner.Name".
    /// </summary>
    public partial class DependencyObject : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public DependencyObject()
        {
            Dispatcher = Dispatcher.CurrentDispatcher;
        }

        public Dispatcher Dispatcher { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected T Get<T>([CallerMemberName] string name = null)
        {
            object value;
            if (_values.TryGetValue(name, out value)) return (T)value;
            return DefaultOf<T>(name);
        }

        /// <summary>The value a property has before it is set; override for non-default defaults.</summary>
        protected virtual T DefaultOf<T>(string name) { return default(T); }

        protected void Set<T>(T value, [CallerMemberName] string name = null)
        {
            object old;
            bool had = _values.TryGetValue(name, out old);
            _values[name] = value;
            if (had && Equals(old, value)) return;
            OnPropertyChanged(name, had ? old : DefaultOf<T>(name), value);
            RaisePropertyChanged(name);
        }

        public bool HasValue(string name) { return _values.ContainsKey(name); }

        public object GetValue(string name)
        {
            object value;
            return _values.TryGetValue(name, out value) ? value : null;
        }

        public void SetValue(string name, object value)
        {
            object old;
            bool had = _values.TryGetValue(name, out old);
            _values[name] = value;
            if (had && Equals(old, value)) return;
            OnPropertyChanged(name, old, value);
            RaisePropertyChanged(name);
        }

        /// <summary>Called after a stored value changes, before PropertyChanged is raised.</summary>
        protected virtual void OnPropertyChanged(string name, object oldValue, object newValue) { }

        protected void RaisePropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(name));
        }
    }
}
