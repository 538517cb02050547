using System;
using System.Threading;
using System.Threading.Tasks;

namespace Drarotro.Platform.CoreServices100
{
    /// <summary>
    /// Passes the creating thread's id to the new task through the "ParentThreadId" data slot, so
    /// code inside the task can see where it came from. The thread's earlier value is put back
    /// when the task ends.
    /// </summary>
    public static class PriTaskFactory
    {
        public static Task StartNewThread(Action action)
        {
            // Read on the calling thread, before the task runs on a pool thread.
            int parentThreadId = Thread.CurrentThread.ManagedThreadId;

            return Task.Factory.StartNew(() =>
            {
                var previous = Thread.GetData(Thread.GetNamedDataSlot("ParentThreadId"));
                Thread.SetData(Thread.GetNamedDataSlot("ParentThreadId"), parentThreadId);
                try
                {
                    action.Invoke();
                }
                finally
                {
                    Thread.SetData(Thread.GetNamedDataSlot("ParentThreadId"), previous);
                }
            });
        }

        /// <summary>
        /// Same as StartNewThread, but the task is not started; the caller must call Start.
        /// </summary>
        public static Task GetNewTask(Action action)
        {
            int parentThreadId = Thread.CurrentThread.ManagedThreadId;

            return new Task(() =>
            {
                var previous = Thread.GetData(Thread.GetNamedDataSlot("ParentThreadId"));
                Thread.SetData(Thread.GetNamedDataSlot("ParentThreadId"), parentThreadId);
                try
                {
                    action.Invoke();
                }
                finally
                {
                    Thread.SetData(Thread.GetNamedDataSlot("ParentThreadId"), previous);
                }
            });
        }
    }
}
