/*
 * Runs asynchronous delegates to completion from synchronous code by starting them on the thread
 * pool and blocking the caller until they finish. Each run stores a parent thread id in the pool
 * thread's "ParentThreadId" data slot, and GetParentThreadReference reads that slot, so nested
 * calls pass the same id on.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Drarotro.Platform.CoreServices100
{
    public static class AsyncUtil
    {
        /// <summary>
        /// The delegate runs on the default pool scheduler, so it starts on a pool thread with no
        /// synchronization context. Its awaits therefore do not try to resume on the blocked
        /// caller's thread.
        /// </summary>
        private static readonly TaskFactory _taskFactory = new
            TaskFactory(CancellationToken.None,
                        TaskCreationOptions.None,
                        TaskContinuationOptions.None,
                        TaskScheduler.Default);

        public static void RunSync(Func<Task> task)
        {
            // Keeps the original parent id across nested calls rather than replacing it with the
            // current thread's id. The pool thread's earlier value is put back afterwards, so a
            // later caller on that thread does not inherit this one.
            int threadId = GetParentThreadReference();

            // Unwrap waits for the task the delegate returns, not just the lambda that produced
            // it. GetResult rethrows the task's exception directly rather than wrapping it in an
            // AggregateException.
            _taskFactory.StartNew<Task>(() =>
            {
                var previous = Thread.GetData(Thread.GetNamedDataSlot("ParentThreadId"));
                Thread.SetData(Thread.GetNamedDataSlot("ParentThreadId"), threadId);
                try
                {
                    // The slot is put back as soon as task() returns its Task, which can be before
                    // that Task completes. Slot data is per thread, so code after an await that
                    // resumes on another thread does not see this id.
                    return task();
                }
                finally
                {
                    Thread.SetData(Thread.GetNamedDataSlot("ParentThreadId"), previous);
                }
            }).Unwrap().GetAwaiter().GetResult();
        }

        public static TResult RunSync<TResult>(Func<Task<TResult>> task)
        {
            int threadId = GetParentThreadReference();

            return _taskFactory.StartNew<Task<TResult>>(() =>
            {
                var previous = Thread.GetData(Thread.GetNamedDataSlot("ParentThreadId"));
                Thread.SetData(Thread.GetNamedDataSlot("ParentThreadId"), threadId);
                try
                {
                    return task();
                }
                finally
                {
                    Thread.SetData(Thread.GetNamedDataSlot("ParentThreadId"), previous);
                }
            }).Unwrap<TResult>().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Gives the id set by an enclosing RunSync or PriTaskFactory call, or the current thread's
        /// id when the slot is empty.
        /// </summary>
        private static int GetParentThreadReference()
        {
            object result = Thread.GetData(Thread.GetNamedDataSlot("ParentThreadId"));

            return result == null
                        ? Thread.CurrentThread.ManagedThreadId
                        : (int)result;
        }
    }
}
