// Stand-in for Android.App.Activity (Mono.Android): lifecycle driven by the device (create, start, resume, pause, stop,
// destroy), the window and content view, options menu, activity switching with NoHistory and ClearTask, results.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using AndroidStandIn;

namespace Android.App
{
    public class Activity : ContextThemeWrapper
    {
        private enum State { New, Created, Started, Resumed, Paused, Stopped, Destroyed }

        private State _state = State.New;
        private Window _window;
        private LayoutInflater _inflater;
        private MenuInflater _menuInflater;
        private Activity _resultTo;
        private AndroidX.Fragment.App.Fragment _resultToFragment;
        private int _requestCode = -1;
        private Result _resultCode = Result.Canceled;
        private Intent _resultData;
        internal Menu OptionsMenu;
        internal bool MenuInvalid = true;

        public Activity() { }
        protected Activity(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

        public string Title { get; set; }

        public AssetManager Assets => AssetManager.Instance;
        public Intent Intent { get; set; }
        public LayoutInflater LayoutInflater => _inflater ??= LayoutInflater.From(this);
        public MenuInflater MenuInflater => _menuInflater ??= new MenuInflater(this);
        public View CurrentFocus => Window.DecorView.FindFocused();
        public Window Window => _window ??= new PhoneWindow(this);
        public bool IsDestroyed => _state == State.Destroyed;
        public bool IsFinishing { get; private set; }
        public string LocalClassName => GetType().FullName;
        public virtual IWindowManager WindowManager => StandInWindowManager.Instance;
        internal bool IsResumed => _state == State.Resumed;
        internal bool IsCreated => _state != State.New && _state != State.Destroyed;

        public T FindViewById<T>(int id) where T : View => (T)Window.DecorView.FindViewById(id);
        public View FindViewById(int id) => Window.DecorView.FindViewById(id);

        /// <summary>
        /// Ignores the feature and always answers true, whereas in Android the answer says whether
        /// the window took the feature, and a request made after the content is set throws.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures featureId) => true;

        public virtual void SetContentView(int layoutResID)
        {
            var content = ((PhoneWindow)Window).Content;
            content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, content, true);
        }

        public virtual void SetContentView(View view)
        {
            var content = ((PhoneWindow)Window).Content;
            content.RemoveAllViews();
            content.AddView(view);
        }

        public void RunOnUiThread(Action action) => Host.RunOnMain(action);

        // ---- lifecycle (the device calls these; the base versions tell the lifecycle callbacks) ----

        protected virtual void OnCreate(Bundle savedInstanceState) => Application.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));
        protected virtual void OnStart() => Application.Dispatch(c => c.OnActivityStarted(this));
        protected virtual void OnRestart() { }
        protected virtual void OnResume() => Application.Dispatch(c => c.OnActivityResumed(this));
        protected virtual void OnPause() => Application.Dispatch(c => c.OnActivityPaused(this));
        protected virtual void OnStop() => Application.Dispatch(c => c.OnActivityStopped(this));
        protected virtual void OnDestroy() => Application.Dispatch(c => c.OnActivityDestroyed(this));
        protected virtual void OnSaveInstanceState(Bundle outState) => Application.Dispatch(c => c.OnActivitySaveInstanceState(this, outState));
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void InvalidateOptionsMenu()
        {
            MenuInvalid = true;
        }

        public virtual void OnBackPressed() => Finish();

        /// <summary>Recreates the activity: a new instance of the same class with the same intent replaces this one.</summary>
        public virtual void Recreate()
        {
            Host.Post(() =>
            {
                if (IsDestroyed) return;
                // The new instance gets only the intent and is created with a null saved state,
                // unlike Android's recreate, which saves this instance's state and passes that
                // bundle to the new instance's OnCreate.
                var next = (Activity)Activator.CreateInstance(GetType(), nonPublic: true);
                next.Intent = Intent;
                int index = Host.Activities.IndexOf(this);
                MoveTo(State.Destroyed);
                if (index >= 0) Host.Activities[index] = next;
                next.MoveTo(index == Host.Activities.Count - 1 ? State.Resumed : State.Created);
            });
        }

        public virtual void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            Host.Post(() => FinishNow());
        }

        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            _resultCode = resultCode;
            _resultData = data;
        }

        public override void StartActivity(Intent intent) => Launch(this, intent, -1, null);

        public virtual void StartActivityForResult(Intent intent, int requestCode) => Launch(this, intent, requestCode, null);

        // ---- the device's side ----

        /// <summary>Builds the options menu if it was invalidated: activity first, then the fragments that have one.</summary>
        internal Menu EnsureOptionsMenu()
        {
            if (!MenuInvalid && OptionsMenu != null) return OptionsMenu;
            MenuInvalid = false;
            var menu = new Menu(this);
            // The return values of OnCreateOptionsMenu and OnPrepareOptionsMenu are ignored in
            // this stub, while Android shows no menu when either returns false.
            OnCreateOptionsMenu(menu);
            DispatchCreateOptionsMenu(menu);
            OnPrepareOptionsMenu(menu);
            DispatchPrepareOptionsMenu(menu);
            OptionsMenu = menu;
            return menu;
        }

        internal void SelectMenuItem(IMenuItem item)
        {
            if (!OnOptionsItemSelected(item)) DispatchOptionsItemSelected(item);
        }

        internal virtual void DispatchCreateOptionsMenu(IMenu menu) { }
        internal virtual void DispatchPrepareOptionsMenu(IMenu menu) { }
        internal virtual bool DispatchOptionsItemSelected(IMenuItem item) => false;
        internal virtual void DispatchState(int state) { }
        internal virtual void DispatchActivityResult(int requestCode, Result resultCode, Intent data, AndroidX.Fragment.App.Fragment fragment)
            => OnActivityResult(requestCode, resultCode, data);
        internal void DeliverRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grants) => OnRequestPermissionsResult(requestCode, permissions, grants);

        internal const int StateCreated = 1, StateStarted = 2, StateResumed = 3, StatePaused = 4, StateStopped = 5, StateDestroyed = 6;

        private void MoveTo(State target)
        {
            if (_state == State.New && target >= State.Created)
            {
                _state = State.Created;
                OnCreate(null);
                DispatchState(StateCreated);
            }
            if ((_state == State.Created || _state == State.Stopped) && target >= State.Started && target <= State.Resumed)
            {
                if (_state == State.Stopped) OnRestart();
                _state = State.Started;
                OnStart();
                DispatchState(StateStarted);
            }
            if ((_state == State.Started || _state == State.Paused) && target == State.Resumed)
            {
                _state = State.Resumed;
                OnResume();
                DispatchState(StateResumed);
                MenuInvalid = true;
            }
            if (_state == State.Resumed && target >= State.Paused)
            {
                _state = State.Paused;
                DispatchState(StatePaused);
                OnPause();
            }
            if ((_state == State.Paused || _state == State.Started || _state == State.Created) && target >= State.Stopped)
            {
                if (_state != State.Created)
                {
                    // This bundle is dropped after OnSaveInstanceState, so no activity ever
                    // receives saved state; Android keeps it for a later re-creation.
                    var outState = new Bundle();
                    OnSaveInstanceState(outState);
                }
                _state = State.Stopped;
                DispatchState(StateStopped);
                OnStop();
            }
            if (_state == State.Stopped && target == State.Destroyed)
            {
                _state = State.Destroyed;
                DispatchState(StateDestroyed);
                OnDestroy();
                lock (Host.Dialogs) Host.Dialogs.RemoveAll(d => d.OwnerActivity == this);
            }
        }

        private static ActivityAttribute AttributeOf(Type t) => t.GetCustomAttribute<ActivityAttribute>();

        /// <summary>An app activity whose [IntentFilter] takes the intent's action and data scheme, or null.</summary>
        internal static Type FindByIntentFilter(Intent intent)
        {
            if (Host.AppAssembly == null || intent.Action == null) return null;
            foreach (var t in SafeTypes(Host.AppAssembly).Where(t => typeof(Activity).IsAssignableFrom(t)))
            {
                foreach (var f in t.GetCustomAttributes<IntentFilterAttribute>())
                {
                    if (f.Actions == null || !f.Actions.Contains(intent.Action)) continue;
                    var scheme = intent.Data?.Scheme;
                    if (f.DataSchemes != null && f.DataSchemes.Length > 0 && (scheme == null || !f.DataSchemes.Contains(scheme))) continue;
                    if (f.DataPath != null && intent.Data?.Path != f.DataPath) continue;
                    return t;
                }
            }
            return null;
        }

        internal static IEnumerable<Type> SafeTypes(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        /// <summary>
        /// startActivity: an app activity is created and shown (on the main thread, after the caller's current work);
        /// any other intent is noted as sent to another app.
        /// </summary>
        internal static void Launch(Activity from, Intent intent, int requestCode, AndroidX.Fragment.App.Fragment fromFragment)
        {
            if (intent == null) throw new ArgumentNullException(nameof(intent));
            var type = intent.ComponentType ?? FindByIntentFilter(intent);
            if (type == null)
            {
                if (intent.ResolveActivity(null) == null) throw new ActivityNotFoundException("No Activity found to handle " + intent);
                Host.Note("intent to another app: " + intent);
                if (requestCode >= 0 && from != null)
                    Host.Post(() => from.DispatchActivityResult(requestCode, Result.Canceled, null, fromFragment));
                return;
            }
            if (!typeof(Activity).IsAssignableFrom(type)) throw new ActivityNotFoundException(type.FullName + " is not an activity");
            Host.Post(() =>
            {
                var attr = AttributeOf(type);
                bool singleTop = attr?.LaunchMode == LaunchMode.SingleTop || intent.Flags.HasFlag(ActivityFlags.SingleTop);
                // ClearTop: an instance already in the stack comes to the top; the activities above it finish.
                var existing = intent.Flags.HasFlag(ActivityFlags.ClearTop) ? Host.Activities.LastOrDefault(a => a.GetType() == type && !a.IsFinishing) : null;
                if (existing != null)
                {
                    foreach (var above in Host.Activities.Skip(Host.Activities.IndexOf(existing) + 1).Reverse().ToList())
                    {
                        above.IsFinishing = true;
                        above.MoveTo(State.Destroyed);
                        Host.Activities.Remove(above);
                    }
                    if (singleTop)
                    {
                        // The Intent property is replaced before OnNewIntent runs, whereas in
                        // Android it keeps the original intent until the app calls SetIntent.
                        existing.Intent = intent;
                        existing.OnNewIntent(intent);
                        existing.MoveTo(State.Resumed);
                        return;
                    }
                    existing.IsFinishing = true;
                    existing.MoveTo(State.Destroyed);
                    Host.Activities.Remove(existing);
                }
                var top = Host.TopActivity;
                if (top != null && top.GetType() == type && singleTop && !top.IsFinishing)
                {
                    // As with ClearTop above, Intent is overwritten here, unlike Android, where it
                    // keeps returning the first intent.
                    top.Intent = intent;
                    top.OnNewIntent(intent);
                    return;
                }
                var next = (Activity)Activator.CreateInstance(type, nonPublic: true);
                next.Intent = intent;
                next.Title ??= attr?.Label;
                if (requestCode >= 0) { next._resultTo = from; next._resultToFragment = fromFragment; next._requestCode = requestCode; }
                Show(next, intent.Flags);
            });
        }

        /// <summary>Puts an activity on top: the old top pauses, the new one is created and resumed, the old one stops.</summary>
        internal static void Show(Activity next, ActivityFlags flags)
        {
            var previous = Host.TopActivity;
            previous?.MoveTo(State.Paused);
            Host.Activities.Add(next);
            next.MoveTo(State.Resumed);
            if (flags.HasFlag(ActivityFlags.ClearTask))
            {
                foreach (var a in Host.Activities.Where(a => a != next).ToList())
                {
                    a.IsFinishing = true;
                    Host.Activities.Remove(a);
                    a.MoveTo(State.Destroyed);
                }
                return;
            }
            if (previous == null || previous.IsDestroyed) return;
            previous.MoveTo(State.Stopped);
            if (previous.IsFinishing || (AttributeOf(previous.GetType())?.NoHistory ?? false))
            {
                previous.IsFinishing = true;
                Host.Activities.Remove(previous);
                previous.MoveTo(State.Destroyed);
            }
        }

        private void FinishNow()
        {
            if (IsDestroyed) return;
            bool wasTop = Host.TopActivity == this;
            if (!Host.Activities.Contains(this))
            {
                if (_state != State.New) MoveTo(State.Destroyed);
                return;
            }
            MoveTo(State.Paused);
            Host.Activities.Remove(this);
            var below = Host.TopActivity;
            if (wasTop && below != null)
            {
                // The result reaches the requester only when it is the activity directly below,
                // while Android delivers it to the requesting activity wherever it sits in the
                // stack.
                if (_resultTo != null && _resultTo == below)
                    below.DispatchActivityResult(_requestCode, _resultCode, _resultData, _resultToFragment);
                below.MoveTo(State.Resumed);
            }
            MoveTo(State.Destroyed);
        }

        /// <summary>Ends every activity (the device is switched off).</summary>
        internal static void FinishAll()
        {
            foreach (var a in Host.Activities.AsEnumerable().Reverse().ToList())
            {
                a.IsFinishing = true;
                a.MoveTo(State.Destroyed);
            }
            Host.Activities.Clear();
        }
    }
}
