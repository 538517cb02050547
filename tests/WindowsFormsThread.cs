using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// The one long-lived thread on which every test makes and shows its forms and controls. Under
    /// Mono, WindowsFormsSynchronizationContext posts through a single control of the whole process,
    /// owned by the thread that made the first form; an await in a form resumes on that thread, so
    /// forms made on any other thread never see their awaits resume.
    /// </summary>
    public static class WindowsFormsThread
    {
        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static WindowsFormsThread()
        {
            var thread = new Thread(() => { foreach (var action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static T Run<T>(Func<T> call)
        {
            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { result = call(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    done.Set();
                });
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        public static void Run(Action action) => Run<object>(() => { action(); return null; });
    }
}
