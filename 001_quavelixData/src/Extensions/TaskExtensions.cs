using System;
using System.Threading.Tasks;

namespace quavelix.Data.Extensions
{
    /// <summary>
    /// Fire-and-forget helpers: exceptions go to TaskExt.OnError instead of being lost or
    /// rethrown.
    /// </summary>
    public static class TaskExtensions
    {
        /// <summary>
        /// Starts the action on the calling thread, so its code up to the first await runs there.
        /// </summary>
        public static Task RunSafe(this Func<Task> action)
        {
            // The optional arguments are spelled out: with one argument the call would bind to
            // SafeFunc<T>(Func<T>) with T = Task, which hands back the task without awaiting it.
            return TaskExt.SafeFunc(action, null, null);
        }

        /// <summary>
        /// Observes a task that is already running.
        /// </summary>
        public static Task RunSafe(this Task task)
        {
            return TaskExt.SafeFunc(() => task, null, null);
        }
    }
}
