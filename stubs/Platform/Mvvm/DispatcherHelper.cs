// Stand-in for MVVM Light's GalaSoft.MvvmLight.Threading.DispatcherHelper (from the package's
// Platform assembly, which is kept out of the build by stubs/Platform/MvvmLight.targets): it keeps
// the UI thread's dispatcher so view models can post work back to that thread.
using System;
using System.Windows.Threading;

namespace GalaSoft.MvvmLight.Threading
{
    public static partial class DispatcherHelper
    {
        /// <summary>The dispatcher captured by the last Initialize call.</summary>
        public static Dispatcher UIDispatcher { get; private set; }

        /// <summary>Captures the calling thread's dispatcher; call it on the UI thread.</summary>
        public static void Initialize()
        {
            UIDispatcher = Dispatcher.CurrentDispatcher;
        }
    }
}
