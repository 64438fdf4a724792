// Stand-in for the phone toolkit's Panorama and Pivot (Microsoft.Phone.Controls): a title, items
// (PanoramaItem/PivotItem with a header and content) and the selected item with SelectionChanged.
// No swiping or layout: the selection changes when code or the phone host sets it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Microsoft.Phone.Controls
{
    /// <summary>What Panorama and Pivot share: title, items, selection.</summary>
    [ContentProperty("Items")]
    public abstract partial class PhoneItemsSelector : Control
    {
        private readonly ObservableCollection<object> _items = new ObservableCollection<object>();
        private int _selectedIndex = -1;

        protected PhoneItemsSelector()
        {
            _items.CollectionChanged += OnItemsChanged;
        }

        public object Title
        {
            get { return Get<object>(); }
            set { RemoveLogicalChild(Title); Set(value); AddLogicalChild(value); }
        }

        public IList Items { get { return _items; } }

        /// <summary>
        /// Setting the selection is open on Panorama as well as Pivot here, unlike the phone
        /// toolkit, whose Panorama exposes SelectedIndex and SelectedItem read-only and picks its
        /// starting item through DefaultItem.
        /// </summary>
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (value < -1 || value >= _items.Count) throw new ArgumentOutOfRangeException("value");
                if (value == _selectedIndex) return;
                object old = SelectedItem;
                _selectedIndex = value;
                RaisePropertyChanged("SelectedIndex");
                RaisePropertyChanged("SelectedItem");
                OnSelectionChanged(new SelectionChangedEventArgs(old == null ? new object[0] : new[] { old }, value < 0 ? new object[0] : new[] { _items[value] }));
            }
        }

        public object SelectedItem
        {
            get { return _selectedIndex < 0 || _selectedIndex >= _items.Count ? null : _items[_selectedIndex]; }
            set { SelectedIndex = _items.IndexOf(value); }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        protected virtual void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            SelectionChangedEventHandler handler = SelectionChanged;
            if (handler != null) handler(this, e);
        }

        public override IEnumerable<FrameworkElement> LogicalChildren
        {
            get
            {
                var children = new List<FrameworkElement>();
                FrameworkElement title = Title as FrameworkElement;
                if (title != null) children.Add(title);
                children.AddRange(_items.OfType<FrameworkElement>());
                return children;
            }
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null) foreach (object item in e.OldItems) RemoveLogicalChild(item);
            if (e.NewItems != null) foreach (object item in e.NewItems) AddLogicalChild(item);
            if (e.Action == NotifyCollectionChangedAction.Reset) foreach (object item in _items) AddLogicalChild(item);

            // The selection stays on its item where it can; it falls back to the first item.
            int index = _selectedIndex;
            if (e.Action == NotifyCollectionChangedAction.Add && index < 0) { _selectedIndex = 0; return; }
            if (e.Action == NotifyCollectionChangedAction.Remove && index >= 0)
            {
                if (e.OldStartingIndex == index) { _selectedIndex = -1; if (_items.Count > 0) SelectedIndex = Math.Min(index, _items.Count - 1); }
                else if (e.OldStartingIndex < index) _selectedIndex = index - 1;
                return;
            }
            if (_selectedIndex >= _items.Count) _selectedIndex = _items.Count - 1;
        }
    }

    /// <summary>An item with a header (text or element) and content.</summary>
    public abstract partial class PhoneHeaderedItem : ContentControl
    {
        public object Header
        {
            get { return Get<object>(); }
            set { RemoveLogicalChild(Header); Set(value); AddLogicalChild(value); }
        }

        public override IEnumerable<FrameworkElement> LogicalChildren
        {
            get
            {
                FrameworkElement header = Header as FrameworkElement;
                return header == null ? base.LogicalChildren : new[] { header }.Concat(base.LogicalChildren);
            }
        }
    }

    [ContentProperty("Items")]
    public partial class Panorama : PhoneItemsSelector
    {
    }

    public partial class PanoramaItem : PhoneHeaderedItem
    {
    }

    [ContentProperty("Items")]
    public partial class Pivot : PhoneItemsSelector
    {
    }

    public partial class PivotItem : PhoneHeaderedItem
    {
    }
}
