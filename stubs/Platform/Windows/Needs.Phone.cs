// Stand-in for the phone UI runtime (System.Windows), members the phone frame needs: the frame
// raises Loaded/Unloaded one element at a time as elements enter and leave the shown page's tree.
namespace System.Windows
{
    public partial class FrameworkElement
    {
        /// <summary>True while the element is in the shown tree (Loaded raised, Unloaded not yet).</summary>
        public bool IsInLiveTree { get; internal set; }

        /// <summary>Raises Loaded on this element only.</summary>
        public void RaiseLoadedEvent()
        {
            RoutedEventHandler handler = Loaded;
            if (handler != null) handler(this, new RoutedEventArgs { OriginalSource = this });
        }

        /// <summary>Raises Unloaded on this element only.</summary>
        public void RaiseUnloadedEvent()
        {
            RoutedEventHandler handler = Unloaded;
            if (handler != null) handler(this, new RoutedEventArgs { OriginalSource = this });
        }
    }
}
