// Stand-in for the Android process itself: the main thread's message queue (Looper), the running application,
// the activity stack, the open dialogs, toasts and the app's resources. Used by the stand-in types and by Device.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace AndroidStandIn
{
    /// <summary>The state of the one simulated Android process.</summary>
    internal static class Host
    {
        public static Assembly AppAssembly;
        public static Android.App.Application Application;
        public static string DataDir;
        public static string PackageName = "app";
        public static int VersionCode = 1;
        public static string VersionName = "1.0";
        public static int MainThreadId = -1;

        /// <summary>The activity stack; the last one is on screen.</summary>
        public static readonly List<Android.App.Activity> Activities = new List<Android.App.Activity>();
        /// <summary>Open dialogs in the order shown; the last one is on top.</summary>
        public static readonly List<Android.App.Dialog> Dialogs = new List<Android.App.Dialog>();
        public static readonly List<string> Toasts = new List<string>();
        public static readonly List<string> Events = new List<string>();
        public static readonly List<string> Errors = new List<string>();
        public static readonly List<Android.App.Service> Services = new List<Android.App.Service>();

        private static ResourceTable _resources;
        public static string ResourcesDir;

        public static ResourceTable Resources => _resources ??= ResourceTable.Load(AppAssembly, ResourcesDir);

        public static Android.App.Activity TopActivity => Activities.Count == 0 ? null : Activities[Activities.Count - 1];

        public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == MainThreadId;

        private static readonly ConcurrentQueue<Action> Queue = new ConcurrentQueue<Action>();
        private static readonly SemaphoreSlim Signal = new SemaphoreSlim(0);

        /// <summary>Queues work for the main thread (any thread may call it).</summary>
        public static void Post(Action action)
        {
            Queue.Enqueue(action);
            Signal.Release();
        }

        /// <summary>Runs at once on the main thread, else queues.</summary>
        public static void RunOnMain(Action action)
        {
            if (IsMainThread || MainThreadId == -1) action();
            else Post(action);
        }

        public static void Note(string text)
        {
            lock (Events) Events.Add(text);
        }

        /// <summary>Runs one queued item; false when the queue is empty.</summary>
        public static bool RunOne()
        {
            if (!Queue.TryDequeue(out var action)) return false;
            Run(action);
            return true;
        }

        public static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                ReportError(ex);
            }
        }

        public static void ReportError(Exception ex)
        {
            if (ex is TargetInvocationException tie && tie.InnerException != null) ex = tie.InnerException;
            bool handled = false;
            try { handled = Android.Runtime.AndroidEnvironment.Raise(ex); } catch { }
            lock (Errors) Errors.Add((handled ? "handled: " : "") + ex.GetType().Name + ": " + ex.Message);
            if (!handled) Console.Error.WriteLine("[device] unhandled exception on the main thread: " + ex);
        }

        /// <summary>
        /// Runs the main-thread queue until it stays empty for <paramref name="settle"/>, no tracked HTTP request is in
        /// flight and the thread pool has nothing queued; gives up after <paramref name="timeout"/>.
        /// </summary>
        public static void RunUntilIdle(TimeSpan settle, TimeSpan timeout)
        {
            var clock = Stopwatch.StartNew();
            while (clock.Elapsed < timeout)
            {
                while (RunOne()) { if (clock.Elapsed >= timeout) return; }
                bool busy = HttpTracker.InFlight > 0 || ThreadPool.PendingWorkItemCount > 0;
                var wait = busy ? TimeSpan.FromMilliseconds(20) : settle;
                if (Signal.Wait(wait)) continue;
                if (!busy && Queue.IsEmpty && HttpTracker.InFlight == 0 && ThreadPool.PendingWorkItemCount == 0) return;
            }
        }

        /// <summary>Forgets the previous process (a new device starts from nothing).</summary>
        public static void Reset()
        {
            while (Queue.TryDequeue(out _)) { }
            Activities.Clear();
            Dialogs.Clear();
            Services.Clear();
            lock (Toasts) Toasts.Clear();
            lock (Events) Events.Clear();
            lock (Errors) Errors.Clear();
            _resources = null;
            Application = null;
            AppAssembly = null;
            Android.Runtime.AndroidEnvironment.Reset();
            Android.App.PendingIntent.Reset();
        }

        /// <summary>The app's type for a Java-style or .NET class name (case-insensitive), or null.</summary>
        public static Type FindAppType(string name)
        {
            if (AppAssembly == null || string.IsNullOrEmpty(name)) return null;
            Type[] types;
            try { types = AppAssembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            return types.FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase))
                ?? types.FirstOrDefault(t => string.Equals(t.FullName?.Replace('+', '.'), name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>The main thread's SynchronizationContext: awaits resumed on the main thread come back through the queue.</summary>
    internal sealed class MainSynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => Host.Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Host.IsMainThread) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Host.Post(() => { try { d(state); } finally { done.Set(); } });
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;
    }

    /// <summary>Counts HTTP requests in flight (except long-lived SignalR ones) through HttpClient's diagnostics.</summary>
    internal static class HttpTracker
    {
        private static readonly HashSet<object> Requests = new HashSet<object>();
        private static bool _started;

        public static int InFlight { get { lock (Requests) return Requests.Count; } }

        public static void Start()
        {
            if (_started) return;
            _started = true;
            DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(new Observer<KeyValuePair<string, object>>(OnEvent), name => name.StartsWith("System.Net.Http.HttpRequestOut", StringComparison.Ordinal));
            }));
        }

        private static void OnEvent(KeyValuePair<string, object> e)
        {
            var request = e.Value?.GetType().GetProperty("Request")?.GetValue(e.Value) as System.Net.Http.HttpRequestMessage;
            if (request == null) return;
            if (request.RequestUri?.AbsolutePath.IndexOf("signalr", StringComparison.OrdinalIgnoreCase) >= 0) return;
            lock (Requests)
            {
                if (e.Key.EndsWith(".Start", StringComparison.Ordinal)) Requests.Add(request);
                else if (e.Key.EndsWith(".Stop", StringComparison.Ordinal)) Requests.Remove(request);
            }
        }

        private sealed class Observer<T> : IObserver<T>
        {
            private readonly Action<T> _onNext;
            public Observer(Action<T> onNext) { _onNext = onNext; }
            public void OnCompleted() { }
            public void OnError(Exception error) { }
            public void OnNext(T value) => _onNext(value);
        }
    }
}
