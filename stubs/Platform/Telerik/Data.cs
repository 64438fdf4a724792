// Stand-in for the Telerik data descriptors (Telerik.Windows.Data): a group descriptor gives each
// item the key of the group it falls in; RadJumpList groups its items by it.
using System;

namespace Telerik.Windows.Data
{
    public abstract partial class DataDescriptor
    {
        /// <summary>The key of the group <paramref name="item"/> falls in (group descriptors only).</summary>
        internal virtual object GroupKeyOf(object item) { return null; }
    }

    public partial class GenericGroupDescriptor<TElement, TKey> : DataDescriptor
    {
        public Func<TElement, TKey> KeySelector { get; set; }

        internal override object GroupKeyOf(object item)
        {
            if (KeySelector == null || !(item is TElement)) return null;
            return KeySelector((TElement)item);
        }
    }
}
