// Stand-in for the phone UI runtime's element classes (System.Windows): plain CLR properties in
// the DependencyObject bag, a logical tree (Parent and LogicalChildren) that FindName, DataContext
// inheritance and the phone host's screen dump walk. No layout or rendering is rebuilt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace System.Windows
{
    public partial struct Thickness
    {
        public Thickness(double uniform) { }
        public Thickness(double left, double top, double right, double bottom) { }
    }

    public partial class UIElement : DependencyObject
    {
        public Visibility Visibility { get { return Get<Visibility>(); } set { Set(value); } }
        public double Opacity { get { return Get<double>(); } set { Set(value); } }
        public bool IsHitTestVisible { get { return Get<bool>(); } set { Set(value); } }

        /// <summary>No layout is rebuilt: Measure does nothing.</summary>
        public void Measure(Size availableSize) { }

        /// <summary>No layout is rebuilt: Arrange does nothing.</summary>
        public void Arrange(Rect finalRect) { }

        public void UpdateLayout() { }

        protected override T DefaultOf<T>(string name)
        {
            if (name == "Opacity") return (T)(object)1.0;
            if (name == "IsHitTestVisible" || name == "IsEnabled") return (T)(object)true;
            return base.DefaultOf<T>(name);
        }
    }

    public partial class FrameworkElement : UIElement
    {
        public string Name { get { return Get<string>(); } set { Set(value); } }
        public object Tag { get { return Get<object>(); } set { Set(value); } }
        public double Width { get { return Get<double>(); } set { Set(value); } }
        public double Height { get { return Get<double>(); } set { Set(value); } }
        public Thickness Margin { get { return Get<Thickness>(); } set { Set(value); } }

        private FrameworkElement _parent;

        /// <summary>The logical parent, set when the element is placed in a panel, content or list.</summary>
        public FrameworkElement Parent
        {
            get { return _parent; }
            internal set
            {
                if (_parent == value) return;
                _parent = value;
                if (!HasValue("DataContext")) OnDataContextChanged();
                else RefreshBindings();
            }
        }

        /// <summary>Its own value if set, otherwise the parent's (inherited down the tree).</summary>
        public object DataContext
        {
            get { return HasValue("DataContext") ? GetValue("DataContext") : (Parent != null ? Parent.DataContext : null); }
            set
            {
                object old = DataContext;
                SetValue("DataContext", value);
                if (!ReferenceEquals(old, value)) OnDataContextChanged();
            }
        }

        /// <summary>
        /// The element's effective DataContext changed: its bindings and those of every element
        /// below it that inherits the value are evaluated again.
        /// </summary>
        internal void OnDataContextChanged()
        {
            RefreshBindings();
            RaisePropertyChanged("DataContext");
            foreach (FrameworkElement child in LogicalChildren.ToList())
            {
                if (child.HasValue("DataContext")) child.RefreshBindings();
                else child.OnDataContextChanged();
            }
        }

        public ResourceDictionary Resources
        {
            get { return Get<ResourceDictionary>() ?? (Resources = new ResourceDictionary()); }
            set { if (value != null) value.Owner = this; Set(value); }
        }

        public HorizontalAlignment HorizontalAlignment { get { return Get<HorizontalAlignment>(); } set { Set(value); } }
        public VerticalAlignment VerticalAlignment { get { return Get<VerticalAlignment>(); } set { Set(value); } }
        public System.Windows.Markup.XmlLanguage Language { get { return Get<System.Windows.Markup.XmlLanguage>(); } set { Set(value); } }

        /// <summary>Setting a style applies its setters to the properties not set on the element itself.</summary>
        public Style Style
        {
            get { return Get<Style>(); }
            set { Set(value); if (value != null) value.ApplyTo(this); }
        }

        /// <summary>Looks a resource up on this element, its ancestors, the application and the phone theme.</summary>
        public object FindResource(object key)
        {
            for (FrameworkElement e = this; e != null; e = e.Parent)
            {
                if (e.HasValue("Resources") && e.Resources.ContainsKey(key)) return e.Resources.GetOwn(key);
            }
            return Application.LookupResource(key);
        }

        public event RoutedEventHandler Loaded;

        /// <summary>Raises Loaded on this element and its children (the host does this on navigation).</summary>
        public void RaiseLoaded()
        {
            foreach (FrameworkElement child in LogicalChildren.ToList()) child.RaiseLoaded();
            if (Loaded != null) Loaded(this, new RoutedEventArgs { OriginalSource = this });
        }

        /// <summary>The elements directly below this one in the logical tree.</summary>
        public virtual IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return Enumerable.Empty<FrameworkElement>(); }
        }

        /// <summary>Makes the element a child of this one (sets its Parent).</summary>
        protected internal void AddLogicalChild(object child)
        {
            FrameworkElement element = child as FrameworkElement;
            if (element != null) element.Parent = this;
        }

        protected internal void RemoveLogicalChild(object child)
        {
            FrameworkElement element = child as FrameworkElement;
            if (element != null && element.Parent == this) element.Parent = null;
        }

        private Dictionary<string, object> _nameScope;

        /// <summary>Records an x:Name of the markup this element is the root of (FindName finds it first).</summary>
        public void RegisterName(string name, object scopedElement)
        {
            (_nameScope ?? (_nameScope = new Dictionary<string, object>()))[name] = scopedElement;
        }

        /// <summary>Finds a named element in this element's subtree, or null.</summary>
        public object FindName(string name)
        {
            object registered;
            if (_nameScope != null && _nameScope.TryGetValue(name, out registered)) return registered;
            if (Name == name) return this;
            foreach (FrameworkElement child in LogicalChildren)
            {
                object found = child.FindName(name);
                if (found != null) return found;
            }
            if (HasValue("Resources"))
            {
                foreach (object value in Resources.Values)
                {
                    FrameworkElement element = value as FrameworkElement;
                    if (element != null && element.Name == name) return element;
                    DependencyObject named = value as DependencyObject;
                    if (named != null && name.Equals(named.GetValue("x:Name"))) return named;
                }
            }
            return null;
        }
    }

    public partial class ResourceDictionary : Dictionary<object, object>
    {
        public ResourceDictionary() { }

        /// <summary>The element whose Resources this is; a key not found here is looked up from its parent.</summary>
        internal FrameworkElement Owner { get; set; }

        /// <summary>Set on the application's dictionary: a key not found falls back to the phone theme.</summary>
        internal bool IsApplicationDictionary { get; set; }

        public new object this[object key]
        {
            get
            {
                object value;
                if (TryGetValue(key, out value)) return value;
                if (Owner != null) return Owner.Parent != null ? Owner.Parent.FindResource(key) : Application.LookupResource(key);
                if (IsApplicationDictionary) return PhoneTheme.Lookup(key);
                return null;
            }
            set { base[key] = value; }
        }

        internal object GetOwn(object key) { object value; return TryGetValue(key, out value) ? value : null; }
    }
}

namespace System.Windows.Controls
{
    public partial class Control : FrameworkElement
    {
        public bool IsEnabled { get { return Get<bool>(); } set { Set(value); } }
        public double FontSize { get { return Get<double>(); } set { Set(value); } }
        public object Foreground { get { return Get<object>(); } set { Set(value); } }
    }

    public partial class ContentControl : Control
    {
        public object Content
        {
            get { return Get<object>(); }
            set { RemoveLogicalChild(Content); Set(value); AddLogicalChild(value); }
        }

        public override IEnumerable<FrameworkElement> LogicalChildren
        {
            get
            {
                FrameworkElement element = Content as FrameworkElement;
                return element == null ? Enumerable.Empty<FrameworkElement>() : new[] { element };
            }
        }
    }

    public partial class UserControl : Control
    {
        public FrameworkElement Content
        {
            get { return Get<FrameworkElement>(); }
            set { RemoveLogicalChild(Content); Set(value); AddLogicalChild(value); }
        }

        public override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return Content == null ? Enumerable.Empty<FrameworkElement>() : new[] { Content }; }
        }
    }

    /// <summary>Children of a panel; adding or removing sets the child's Parent.</summary>
    public partial class UIElementCollection : System.Collections.ObjectModel.Collection<UIElement>
    {
        private readonly FrameworkElement _owner;

        public UIElementCollection(FrameworkElement owner) { _owner = owner; }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            FrameworkElement element = item as FrameworkElement;
            if (element != null) element.Parent = _owner;
        }

        protected override void RemoveItem(int index)
        {
            RemoveItemParent(this[index]);
            base.RemoveItem(index);
        }

        private void RemoveItemParent(UIElement item)
        {
            FrameworkElement element = item as FrameworkElement;
            if (element != null && element.Parent == _owner) element.Parent = null;
        }
    }

    public partial class Panel : FrameworkElement
    {
        private UIElementCollection _children;

        public UIElementCollection Children
        {
            get { return _children ?? (_children = new UIElementCollection(this)); }
        }

        public object Background { get { return Get<object>(); } set { Set(value); } }

        public override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return Children.OfType<FrameworkElement>(); }
        }
    }
}
