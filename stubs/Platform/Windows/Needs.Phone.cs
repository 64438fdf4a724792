// Stand-in for the phone UI runtime (System.Windows), members the phone frame needs: the frame
// raises Loaded one element at a time as elements enter the shown page's tree.
namespace System.Windows
{
    public partial class FrameworkElement
    {
        /// <summary>Raises Loaded on this element only.</summary>
        public void RaiseLoadedEvent()
        {
            RoutedEventHandler handler = Loaded;
            if (handler != null) handler(this, new RoutedEventArgs { OriginalSource = this });
        }
    }
}
