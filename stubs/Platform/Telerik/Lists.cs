// Stand-in for the Telerik phone lists (Telerik.Windows.Controls.RadDataBoundListBox, RadJumpList,
// RadListPicker) built on the phone runtime's ListBox/Selector: each item of ItemsSource gets a
// ListBoxItem container (RadDataBoundListBoxItem for the Telerik lists) with the item as
// DataContext and the ItemTemplate's tree as content; a tap on a container selects its item.
// RadJumpList groups its containers under a header per group key of its group descriptor.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls
{
    public partial class RadDataBoundListBoxItem : ListBoxItem
    {
    }

    public partial class RadDataBoundListBox : ListBox
    {
        protected override DependencyObject GetContainerForItemOverride() { return new RadDataBoundListBoxItem(); }
    }

    /// <summary>
    /// With a group descriptor its logical children are, for each group (by key, in order), a
    /// header showing the key followed by the containers of the group's items (in item order).
    /// </summary>
    public partial class RadJumpList : RadDataBoundListBox
    {
        private readonly ObservableCollection<DataDescriptor> _groupDescriptors = new ObservableCollection<DataDescriptor>();
        private readonly Dictionary<object, TextBlock> _headers = new Dictionary<object, TextBlock>();

        public RadJumpList()
        {
            _groupDescriptors.CollectionChanged += (s, e) => RaisePropertyChanged("GroupDescriptors");
        }

        public ObservableCollection<DataDescriptor> GroupDescriptors { get { return _groupDescriptors; } }

        public override IEnumerable<FrameworkElement> LogicalChildren
        {
            get
            {
                DataDescriptor descriptor = _groupDescriptors.LastOrDefault();
                IList<FrameworkElement> containers = ItemContainers;
                if (descriptor == null) return containers;
                var groups = new List<KeyValuePair<object, List<FrameworkElement>>>();
                for (int i = 0; i < containers.Count; i++)
                {
                    object key = descriptor.GroupKeyOf(Items[i]) ?? string.Empty;
                    int index = groups.FindIndex(g => Equals(g.Key, key));
                    if (index < 0)
                    {
                        groups.Add(new KeyValuePair<object, List<FrameworkElement>>(key, new List<FrameworkElement>()));
                        index = groups.Count - 1;
                    }
                    groups[index].Value.Add(containers[i]);
                }
                var children = new List<FrameworkElement>();
                foreach (var group in groups.OrderBy(g => g.Key, Comparer<object>.Default))
                {
                    children.Add(HeaderFor(group.Key));
                    children.AddRange(group.Value);
                }
                return children;
            }
        }

        private TextBlock HeaderFor(object key)
        {
            TextBlock header;
            if (!_headers.TryGetValue(key, out header))
            {
                header = new TextBlock { Text = key.ToString() };
                AddLogicalChild(header);
                _headers[key] = header;
            }
            return header;
        }
    }

    /// <summary>All its items are listed; a tap on one selects it.</summary>
    public partial class RadListPicker : Selector
    {
        public object Header { get { return Get<object>(); } set { Set(value); } }

        protected override DependencyObject GetContainerForItemOverride() { return new ListBoxItem(); }

        protected override bool IsItemItsOwnContainerOverride(object item) { return item is ListBoxItem; }
    }

    /// <summary>A tap turns it over.</summary>
    public partial class RadToggleSwitch : ContentControl
    {
        public bool IsChecked { get { return Get<bool>(); } set { Set(value); } }
        public object Header { get { return Get<object>(); } set { Set(value); } }

        protected override void OnTap(System.Windows.Input.GestureEventArgs e)
        {
            base.OnTap(e);
            if (e.Handled || !IsEnabled) return;
            e.Handled = true;
            IsChecked = !IsChecked;
        }
    }
}
