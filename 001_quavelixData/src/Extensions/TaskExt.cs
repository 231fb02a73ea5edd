using System;
using System.Threading;
using System.Threading.Tasks;

namespace quavelix.Data.Extensions
{
    /// <summary>
    /// These wrappers catch every exception and report it through OnError instead of rethrowing.
    /// </summary>
    public class TaskExt
    {
        public delegate void ErrorDelegate(Exception ex);

        /// <summary>
        /// This event is static, so handlers stay attached for the whole process. With no handler,
        /// exceptions are silently lost.
        /// </summary>
        public static event ErrorDelegate OnError;

        /// <summary>
        /// start runs outside the try block, so an exception thrown by start still propagates to
        /// the caller. stop runs once the action has ended, whether it failed or not.
        /// </summary>
        public static void SafeAction(Action action, Action start = null, Action stop = null)
        {
            start?.Invoke();
            try
            {
                action();
            }
            catch (Exception ex)
            {
                OnError?.Invoke(ex);
            }
            finally
            {
                stop?.Invoke();
            }
        }

        public static async Task SafeFunc(Func<Task> action, Action start = null, Action stop = null)
        {
            start?.Invoke();
            try
            {
                await action();
            }
            catch (Exception ex)
            {
                OnError?.Invoke(ex);
            }
            finally
            {
                stop?.Invoke();
            }
        }

        /// <summary>
        /// Returns default(T) when the action throws.
        /// </summary>
        public static async Task<T> SafeFunc<T>(Func<Task<T>> action, Action start = null, Action stop = null)
        {
            start?.Invoke();
            try
            {
                return await action();
            }
            catch (Exception ex)
            {
                OnError?.Invoke(ex);
            }
            finally
            {
                stop?.Invoke();
            }

            return default(T);
        }

        public static T SafeFunc<T>(Func<T> action)
        {
            var result = default(T);
            try
            {
                result = action();
            }
            catch (Exception ex)
            {
                OnError?.Invoke(ex);
            }
            return result;
        }

        /// <summary>
        /// Reports an exception that was caught elsewhere, as the wrappers do.
        /// </summary>
        public static void ReportError(Exception ex)
        {
            OnError?.Invoke(ex);
        }

        public static Task RunSafe(Action action)
        {
            return Task.Run(() => SafeAction(action));
        }

        public static Task RunSafeDelay(Action action, TimeSpan delay)
        {
            return Task.Run(() =>
            {
                // Blocks a pool thread for the whole delay before running the action.
                Task.Delay(delay).Wait();
                SafeAction(action);
            });
        }

        /// <summary>
        /// start and stop are passed so the awaiting SafeFunc overload is chosen, not SafeFunc&lt;T&gt;
        /// with T a task, which would let the exception escape.
        /// </summary>
        public static Task RunSafe(Func<Task> action)
        {
            return Task.Run(() => SafeFunc(action, null, null));
        }

        public static Task<T> RunSafe<T>(Func<Task<T>> action)
        {
            return Task.Run(() => SafeFunc(action, null, null));
        }

        public static Task<T> RunSafe<T>(Func<Task<T>> action, Action start, Action stop)
        {
            return Task.Run(() => SafeFunc(action, start, stop));
        }

        /// <summary>
        /// The token only stops the task from starting. An action that is already running is not
        /// cancelled.
        /// </summary>
        public static Task RunSafe(Action action, CancellationTokenSource cancellationTokenSource)
        {
            return Task.Run(() => SafeAction(action), cancellationTokenSource.Token);
        }

        /// <summary>
        /// First runs synchronously. If that throws, the exception is discarded and the action is
        /// retried once on a pool thread, where failures go to OnError.
        /// </summary>
        public static void RepeatAsync(Action action)
        {
            try
            {
                action();
            }
            catch (Exception)
            {
                RunSafe(action);
            }
        }
    }
}
