// Stand-in for the phone UI runtime's lists (System.Windows.Controls.ItemsControl, ListBox,
// ListBoxItem and Primitives.Selector). Every item (of Items, or of ItemsSource, followed through
// INotifyCollectionChanged) gets a container element: the item itself if it is an element,
// otherwise a new container (ContentPresenter; ListBoxItem for a ListBox) whose DataContext is the
// item and whose content is the ItemTemplate's new tree (or a TextBlock showing the item).
// The containers are the list's logical children. Tapping a ListBoxItem selects it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

namespace System.Windows.Controls
{
    /// <summary>The items of a list; while the list has an ItemsSource it mirrors that source.</summary>
    public partial class ItemCollection : ObservableCollection<object>
    {
        internal bool Mirroring;
    }

    /// <summary>Maps between a list's items and their containers.</summary>
    public partial class ItemContainerGenerator
    {
        private readonly ItemsControl _owner;
        internal ItemContainerGenerator(ItemsControl owner) { _owner = owner; }

        public int IndexFromContainer(DependencyObject container)
        {
            return _owner.Containers.IndexOf(container as FrameworkElement);
        }
    }

    [ContentProperty("Items")]
    public partial class ItemsControl : Control
    {
        private readonly ItemCollection _items = new ItemCollection();
        private readonly List<FrameworkElement> _containers = new List<FrameworkElement>();
        private ItemContainerGenerator _generator;
        private INotifyCollectionChanged _observedSource;

        public ItemsControl()
        {
            _items.CollectionChanged += OnItemsCollectionChanged;
        }

        public ItemCollection Items { get { return _items; } }

        public IEnumerable ItemsSource
        {
            get { return Get<IEnumerable>(); }
            set
            {
                if (_observedSource != null) _observedSource.CollectionChanged -= OnSourceCollectionChanged;
                _observedSource = value as INotifyCollectionChanged;
                if (_observedSource != null) _observedSource.CollectionChanged += OnSourceCollectionChanged;
                Set(value);
                MirrorSource();
            }
        }

        public DataTemplate ItemTemplate
        {
            get { return Get<DataTemplate>(); }
            set { Set(value); Regenerate(true); }
        }

        /// <summary>The container of each item, in item order (the list's logical children).</summary>
        public IList<FrameworkElement> ItemContainers { get { return _containers.AsReadOnly(); } }

        internal List<FrameworkElement> Containers { get { return _containers; } }

        public ItemContainerGenerator ItemContainerGenerator
        {
            get { return _generator ?? (_generator = new ItemContainerGenerator(this)); }
        }

        public override IEnumerable<FrameworkElement> LogicalChildren { get { return _containers; } }

        /// <summary>The list a container belongs to, or null.</summary>
        public static ItemsControl ItemsControlFromItemContainer(DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;
            ItemsControl owner = element == null ? null : element.Parent as ItemsControl;
            return owner != null && owner._containers.Contains(element) ? owner : null;
        }

        /// <summary>A new container for an item that is not its own container.</summary>
        protected virtual DependencyObject GetContainerForItemOverride() { return new ContentPresenter(); }

        protected virtual bool IsItemItsOwnContainerOverride(object item) { return item is FrameworkElement; }

        /// <summary>Gives the container the item as DataContext and the item's tree as content.</summary>
        protected virtual void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            // Here the item goes to DataContext and Content gets the built template tree (or a
            // TextBlock). The platform's ItemsControl instead puts the item itself in Content and
            // the ItemTemplate in ContentTemplate.
            if (element == item) return;
            FrameworkElement container = (FrameworkElement)element;
            container.DataContext = item;
            object content = CreateItemContent(item);
            ContentControl contentControl = container as ContentControl;
            ContentPresenter presenter = container as ContentPresenter;
            if (contentControl != null) contentControl.Content = content;
            else if (presenter != null) presenter.Content = content;
        }

        protected virtual void ClearContainerForItemOverride(DependencyObject element, object item) { }

        /// <summary>Raised after Items changed and the containers were made again.</summary>
        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e) { }

        /// <summary>The ItemTemplate's tree, the element itself, or a TextBlock with the item's text.</summary>
        private object CreateItemContent(object item)
        {
            if (ItemTemplate != null) return ItemTemplate.LoadContent();
            if (item is UIElement) return item;
            return new TextBlock { Text = item == null ? string.Empty : item.ToString() };
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            MirrorSource();
        }

        private void MirrorSource()
        {
            IEnumerable source = ItemsSource;
            if (source == null) return;
            List<object> items = source.Cast<object>().ToList();
            _items.Mirroring = true;
            try
            {
                _items.Clear();
                foreach (object item in items) _items.Add(item);
            }
            finally { _items.Mirroring = false; }
            Regenerate(false);
            OnItemsChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_items.Mirroring) return;
            if (ItemsSource != null) throw new InvalidOperationException("Items cannot be changed while ItemsSource is in use.");
            Regenerate(false);
            OnItemsChanged(e);
        }

        /// <summary>Makes the containers follow the items, keeping the container of an item still there.</summary>
        private void Regenerate(bool all)
        {
            var old = new List<KeyValuePair<object, FrameworkElement>>();
            for (int i = 0; i < _containers.Count; i++)
            {
                object item = ItemContainerGeneratorItem(i);
                old.Add(new KeyValuePair<object, FrameworkElement>(item, _containers[i]));
            }
            var made = new List<FrameworkElement>();
            foreach (object item in _items)
            {
                int reuse = all ? -1 : old.FindIndex(p => Equals(p.Key, item));
                if (reuse >= 0)
                {
                    made.Add(old[reuse].Value);
                    old.RemoveAt(reuse);
                    continue;
                }
                FrameworkElement container = IsItemItsOwnContainerOverride(item) ? (FrameworkElement)item : (FrameworkElement)GetContainerForItemOverride();
                made.Add(container);
                _pendingItems[container] = item;
            }
            foreach (KeyValuePair<object, FrameworkElement> gone in old)
            {
                ClearContainerForItemOverride(gone.Value, gone.Key);
                RemoveLogicalChild(gone.Value);
            }
            _containers.Clear();
            _containers.AddRange(made);
            _itemOf.Clear();
            for (int i = 0; i < made.Count; i++) _itemOf[made[i]] = _items[i];
            foreach (FrameworkElement container in made)
            {
                object item;
                if (!_pendingItems.TryGetValue(container, out item)) continue;
                _pendingItems.Remove(container);
                AddLogicalChild(container);
                PrepareContainerForItemOverride(container, item);
            }
        }

        private readonly Dictionary<FrameworkElement, object> _pendingItems = new Dictionary<FrameworkElement, object>();
        private readonly Dictionary<FrameworkElement, object> _itemOf = new Dictionary<FrameworkElement, object>();

        private object ItemContainerGeneratorItem(int index)
        {
            object item;
            return _itemOf.TryGetValue(_containers[index], out item) ? item : null;
        }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public partial class SelectionChangedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Both lists are dropped in this stub. The platform's SelectionChangedEventArgs keeps them
        /// as RemovedItems and AddedItems for handlers to read.
        /// </summary>
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
        }
    }

    public partial class ListBox : Selector
    {
        protected override DependencyObject GetContainerForItemOverride() { return new ListBoxItem(); }

        protected override bool IsItemItsOwnContainerOverride(object item) { return item is ListBoxItem; }
    }

    public partial class ListBoxItem : ContentControl
    {
        public bool IsSelected { get { return Get<bool>(); } set { Set(value); } }

        /// <summary>A tap selects the item in its list.</summary>
        protected override void OnTap(GestureEventArgs e)
        {
            base.OnTap(e);
            Selector owner = ItemsControl.ItemsControlFromItemContainer(this) as Selector;
            if (owner != null) owner.SelectedIndex = owner.ItemContainerGenerator.IndexFromContainer(this);
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public partial class Selector : ItemsControl
    {
        private bool _selecting;

        public int SelectedIndex
        {
            get { return Get<int>(); }
            set { Select(value >= 0 && value < Items.Count ? value : -1); }
        }

        public object SelectedItem
        {
            get { return Get<object>(); }
            set { Select(value == null ? -1 : Items.IndexOf(value)); }
        }

        protected override T DefaultOf<T>(string name)
        {
            if (name == "SelectedIndex") return (T)(object)(-1);
            return base.DefaultOf<T>(name);
        }

        /// <summary>
        /// Selecting here only updates SelectedIndex, SelectedItem and each ListBoxItem's
        /// IsSelected, and raises no SelectionChanged event. The platform's Selector raises
        /// SelectionChanged whenever the selection changes.
        /// </summary>
        private void Select(int index)
        {
            if (_selecting) return;
            object oldItem = SelectedItem;
            object newItem = index < 0 ? null : Items[index];
            if (index == SelectedIndex && Equals(oldItem, newItem)) return;
            _selecting = true;
            try
            {
                Set(index, "SelectedIndex");
                Set(newItem, "SelectedItem");
                for (int i = 0; i < Containers.Count; i++)
                {
                    ListBoxItem container = Containers[i] as ListBoxItem;
                    if (container != null) container.IsSelected = i == index;
                }
            }
            finally { _selecting = false; }
        }

        /// <summary>After the items change the selection follows its item, or is cleared when it is gone.</summary>
        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            object selected = SelectedItem;
            if (selected == null) return;
            int index = Items.IndexOf(selected);
            if (index < 0) Select(-1);
            else if (index != SelectedIndex) Set(index, "SelectedIndex");
        }
    }
}
