// Stand-in for the phone UI runtime's touch gestures (System.Windows.Input.GestureEventArgs, the
// Hold event of System.Windows.UIElement and what a tap does). The phone host raises them with
// RaiseTap/RaiseHold; like the real gestures they bubble from the touched
// element up its parents until one marks them handled, and reach nothing that is collapsed,
// disabled or not hit-test visible.
using System;
using System.Windows.Controls;

namespace System.Windows.Input
{
    public partial class GestureEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }
}

namespace System.Windows
{
    using System.Windows.Input;

    public partial class UIElement
    {
        public event EventHandler<GestureEventArgs> Hold;

        /// <summary>
        /// Whether a touch can reach the element: it and all its parents are visible and
        /// hit-test visible, and no control on the way is disabled.
        /// </summary>
        public bool CanBeTouched
        {
            get
            {
                for (UIElement e = this; e != null; e = (e as FrameworkElement) != null ? ((FrameworkElement)e).Parent : null)
                {
                    if (e.Visibility != Visibility.Visible || !e.IsHitTestVisible) return false;
                    Control control = e as Control;
                    if (control != null && !control.IsEnabled) return false;
                }
                return true;
            }
        }

        /// <summary>The phone host's tap: reaches this element and each parent (buttons click, list items select). False when the touch cannot reach the element.</summary>
        public bool RaiseTap() { return Raise(true); }

        /// <summary>The phone host's hold (touch and keep): raises Hold here and on each parent.</summary>
        public bool RaiseHold() { return Raise(false); }

        private bool Raise(bool tap)
        {
            if (!CanBeTouched) return false;
            var args = new GestureEventArgs { OriginalSource = this };
            for (UIElement e = this; e != null && !args.Handled; e = (e as FrameworkElement) != null ? ((FrameworkElement)e).Parent : null)
            {
                EventHandler<GestureEventArgs> handler = tap ? null : e.Hold;
                if (handler != null) handler(e, args);
                if (args.Handled) break;
                if (tap) e.OnTap(args);
                else e.OnHold(args);
            }
            return true;
        }

        /// <summary>What the element itself does when a tap reaches it.</summary>
        protected virtual void OnTap(GestureEventArgs e) { }

        /// <summary>What the element itself does when a hold reaches it (after its Hold handlers).</summary>
        protected virtual void OnHold(GestureEventArgs e) { }
    }
}
