// Stand-in for the phone UI runtime's data binding (System.Windows.Data): Binding with Path
// (dotted), Source, ElementName, Converter and Mode. A binding's value is read from its source
// (Source, the named element, or the target's DataContext) and set on the target property; it is
// read again whenever an object along the path raises PropertyChanged and whenever the target's
// DataContext changes. TwoWay writes the target's new value back to the source.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Markup;

namespace System.Windows.Data
{
    public enum BindingMode { OneWay = 1, OneTime = 2, TwoWay = 3 }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public partial class BindingBase { }

    public partial class Binding : BindingBase
    {
        public Binding() { Mode = BindingMode.OneWay; }

        public PropertyPath Path { get; set; }
        public object Source { get; set; }
        public string ElementName { get; set; }
        public IValueConverter Converter { get; set; }
        public BindingMode Mode { get; set; }
    }

    /// <summary>A binding at work on one property of one element.</summary>
    public partial class BindingExpression
    {
        private readonly List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>> _listening = new List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>>();
        private object _leaf;
        private string _leafMember;
        private bool _updatingTarget;
        private bool _attached = true;

        internal BindingExpression(DependencyObject target, string property, Binding binding)
        {
            Target = target;
            TargetProperty = property;
            ParentBinding = binding;
            // TwoWay here pushes every change of the target to the source at once. On the phone, a
            // TextBox.Text binding writes back only when the box loses focus.
            if (binding.Mode == BindingMode.TwoWay) target.PropertyChanged += OnTargetChanged;
        }

        public DependencyObject Target { get; private set; }
        public string TargetProperty { get; private set; }
        public Binding ParentBinding { get; private set; }

        /// <summary>Reads the source again and sets the target property.</summary>
        public void Refresh()
        {
            if (!_attached) return;
            Unlisten();
            object value;
            bool resolved = Resolve(out value);
            if (ParentBinding.Mode == BindingMode.OneTime) Unlisten();
            Type targetType = XamlLoader.MemberType(Target, TargetProperty) ?? typeof(object);
            // A path that cannot be read puts null on the target here. The platform's binding uses
            // FallbackValue or the property's default instead, and this Binding has no
            // FallbackValue, TargetNullValue or StringFormat.
            if (!resolved) value = null;
            else if (ParentBinding.Converter != null)
            {
                // The converter always gets a null parameter and the current culture here, because
                // this Binding has no ConverterParameter or ConverterCulture like the platform's
                // Binding has.
                value = ParentBinding.Converter.Convert(value, targetType, null, CultureInfo.CurrentCulture);
            }
            _updatingTarget = true;
            try { XamlLoader.SetMember(Target, TargetProperty, value); }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is XamlParseException || e is ArgumentException)
            {
                // Like the phone, a value the target cannot take leaves it as it is (reported, not thrown).
                Console.Error.WriteLine("[binding] " + TargetProperty + " of " + Target.GetType().Name + ": " + e.Message);
            }
            finally { _updatingTarget = false; }
        }

        /// <summary>Writes the target's value to the source (TwoWay does this on each change).</summary>
        public void UpdateSource()
        {
            if (_leaf == null || _leafMember == null) return;
            object value = XamlLoader.GetMember(Target, TargetProperty);
            Type sourceType = XamlLoader.MemberType(_leaf, _leafMember) ?? typeof(object);
            if (ParentBinding.Converter != null)
            {
                value = ParentBinding.Converter.ConvertBack(value, sourceType, null, CultureInfo.CurrentCulture);
            }
            try { XamlLoader.SetMember(_leaf, _leafMember, value); }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is XamlParseException || e is ArgumentException)
            {
                Console.Error.WriteLine("[binding] back to " + _leafMember + " of " + _leaf.GetType().Name + ": " + e.Message);
            }
        }

        internal void Detach()
        {
            _attached = false;
            Unlisten();
            Target.PropertyChanged -= OnTargetChanged;
        }

        private void OnTargetChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_updatingTarget || e.PropertyName != TargetProperty) return;
            UpdateSource();
        }

        private object ResolveSource(out bool found)
        {
            found = true;
            Binding b = ParentBinding;
            if (b.Source != null) return b.Source;
            FrameworkElement element = Target as FrameworkElement;
            if (b.ElementName != null)
            {
                object named = null;
                for (FrameworkElement e = element; e != null && named == null; e = e.Parent) named = e.FindName(b.ElementName);
                found = named != null;
                return named;
            }
            if (element == null) { found = false; return null; }
            if (TargetProperty == "DataContext") return element.Parent == null ? null : element.Parent.DataContext;
            return element.DataContext;
        }

        private bool Resolve(out object value)
        {
            bool found;
            object current = ResolveSource(out found);
            value = null;
            _leaf = null;
            _leafMember = null;
            if (!found) return false;
            string path = ParentBinding.Path == null ? string.Empty : ParentBinding.Path.Path.Trim();
            if (path.Length == 0 || path == ".") { value = current; return true; }
            string[] parts = SplitPath(path);
            for (int i = 0; i < parts.Length; i++)
            {
                if (current == null) return false;
                Listen(current, parts[i]);
                if (i == parts.Length - 1)
                {
                    _leaf = current;
                    _leafMember = parts[i];
                }
                if (!XamlLoader.HasMember(current, parts[i])) return false;
                current = XamlLoader.GetMember(current, parts[i]);
            }
            value = current;
            return true;
        }

        /// <summary>"A.B[2].C" → "A", "B", "[2]", "C"; "(Grid.Row)" stays one part.</summary>
        private static string[] SplitPath(string path)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i <= path.Length; i++)
            {
                char c = i < path.Length ? path[i] : '.';
                if (c == '(') depth++;
                else if (c == ')') depth--;
                else if ((c == '.' || c == '[') && depth == 0)
                {
                    if (i > start) parts.Add(path.Substring(start, i - start).Trim('(', ')'));
                    start = c == '[' ? i : i + 1;
                }
                else if (c == ']' && depth == 0)
                {
                    parts.Add(path.Substring(start, i - start + 1));
                    start = i + 1;
                }
            }
            return parts.ToArray();
        }

        private void Listen(object source, string member)
        {
            INotifyPropertyChanged notifying = source as INotifyPropertyChanged;
            if (notifying == null) return;
            PropertyChangedEventHandler handler = (s, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == member || (member.StartsWith("[") && e.PropertyName.StartsWith("Item"))) Refresh();
            };
            notifying.PropertyChanged += handler;
            _listening.Add(new KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>(notifying, handler));
        }

        private void Unlisten()
        {
            foreach (KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler> pair in _listening) pair.Key.PropertyChanged -= pair.Value;
            _listening.Clear();
        }
    }
}

namespace System.Windows
{
    using System.Windows.Data;

    public partial class DependencyObject
    {
        private Dictionary<string, BindingExpression> _bindings;

        /// <summary>Binds a property by name, replacing an earlier binding of it, and reads the value at once.</summary>
        public BindingExpression SetBinding(string property, Binding binding)
        {
            ClearBinding(property);
            var expression = new BindingExpression(this, property, binding);
            (_bindings ?? (_bindings = new Dictionary<string, BindingExpression>()))[property] = expression;
            expression.Refresh();
            return expression;
        }

        public BindingExpression GetBindingExpression(string property)
        {
            BindingExpression expression;
            return _bindings != null && _bindings.TryGetValue(property, out expression) ? expression : null;
        }

        public void ClearBinding(string property)
        {
            BindingExpression old = GetBindingExpression(property);
            if (old == null) return;
            old.Detach();
            _bindings.Remove(property);
        }

        /// <summary>Reads every binding of this object again (the DataContext or the tree changed).</summary>
        internal void RefreshBindings()
        {
            if (_bindings == null) return;
            BindingExpression dataContext;
            if (_bindings.TryGetValue("DataContext", out dataContext)) dataContext.Refresh();
            foreach (BindingExpression expression in _bindings.Values.ToList())
            {
                if (expression != dataContext) expression.Refresh();
            }
        }
    }
}
