// Stand-in for the Exrin.Common package, which no registry here serves: keeps the UI thread's
// synchronization context and runs work on it.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Exrin.Common
{
    public static class ThreadHelper
    {
        static SynchronizationContext context;

        public static void Init(SynchronizationContext uiContext)
        {
            context = uiContext;
        }

        /// <summary>
        /// Posts the action to the kept context, or runs it at once where there is none.
        /// </summary>
        public static void RunOnUIThread(Func<Task> action)
        {
            if (context == null)
                action();
            else
                context.Post(state => action(), null);
        }
    }
}
