// Stand-in for AndroidX.Fragment.App (Xamarin.AndroidX.Fragment): Fragment, FragmentActivity, FragmentManager,
// FragmentTransaction, DialogFragment and FragmentStatePagerAdapter. Fragments follow their host's lifecycle; transactions
// run on the main thread after Commit; the back stack undoes them; child fragment managers nest.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidStandIn;
using Resources = Android.Content.Res.Resources;

namespace AndroidX.Fragment.App
{
    public class Fragment : Java.Lang.Object
    {
        internal const int Initializing = 0, Created = 1, ViewCreated = 2, Started = 3, Resumed = 4;

        private FragmentManager _childManager;
        private bool _hasOptionsMenu;
        internal int State = Initializing;
        internal bool MenuVisible = true;
        internal bool Removing;

        public Fragment() { }
        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) { }

        /// <summary>
        /// A detached fragment gets the shared Resources.Instance here, unlike AndroidX, where
        /// reading Resources on a fragment not attached to a context throws IllegalStateException.
        /// </summary>
        public Resources Resources => Activity?.Resources ?? Resources.Instance;
        public Bundle Arguments { get; set; }
        public Context Context => Activity;
        public FragmentActivity Activity { get; internal set; }
        public FragmentManager FragmentManager { get; internal set; }
        public FragmentManager ChildFragmentManager => _childManager ??= new FragmentManager(this);
        public View View { get; internal set; }
        /// <summary>
        /// RetainInstance and EnterTransition are only stored and nothing here reads them, unlike
        /// AndroidX, where a retained fragment outlives its activity's recreation and the enter
        /// transition animates the view.
        /// </summary>
        public bool RetainInstance { get; set; }
        public Java.Lang.Object EnterTransition { get; set; }

        public bool HasOptionsMenu
        {
            get => _hasOptionsMenu;
            set { _hasOptionsMenu = value; Activity?.InvalidateOptionsMenu(); }
        }

        internal string FragmentTag { get; set; }
        internal int ContainerId { get; set; }
        internal ViewGroup Container { get; set; }
        internal Fragment ParentFragment => FragmentManager?.ParentFragment;
        internal FragmentManager ChildManagerIfAny => _childManager;

        public virtual void OnAttach(Context context) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        public virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnLowMemory() { }
        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual void OnPrepareOptionsMenu(IMenu menu) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void SetMenuVisibility(bool menuVisible)
        {
            if (MenuVisible == menuVisible) return;
            MenuVisible = menuVisible;
            Activity?.InvalidateOptionsMenu();
        }

        public void StartActivity(Intent intent) => Android.App.Activity.Launch(Activity, intent, -1, null);

        public void StartActivityForResult(Intent intent, int requestCode) => Android.App.Activity.Launch(Activity, intent, requestCode, this);

        /// <summary>Moves the fragment up or down its lifecycle to the target state, calling the callbacks in order.</summary>
        internal void MoveTo(int target)
        {
            if (State < Created && target >= Created)
            {
                Activity = FragmentManager.HostActivity;
                OnAttach(Activity);
                OnCreate(null);
                State = Created;
                AfterCreate();
            }
            if (State < ViewCreated && target >= ViewCreated)
            {
                Container = ContainerId != 0 ? FragmentManager.FindContainer(ContainerId) : null;
                var view = OnCreateView(Activity.LayoutInflater, Container, null);
                View = view;
                if (view != null)
                {
                    if (Container != null)
                    {
                        if (view.ParentGroup != null) view.ParentGroup.RemoveView(view);
                        Container.AddView(view);
                    }
                    OnViewCreated(view, null);
                }
                AfterCreateView();
                OnActivityCreated(null);
                State = ViewCreated;
                _childManager?.MoveAll(ViewCreated);
            }
            if (State < Started && target >= Started)
            {
                OnStart();
                State = Started;
                _childManager?.MoveAll(Started);
                AfterStart();
            }
            if (State < Resumed && target >= Resumed)
            {
                OnResume();
                State = Resumed;
                _childManager?.MoveAll(Resumed);
                Activity?.InvalidateOptionsMenu();
            }
            if (State >= Resumed && target < Resumed)
            {
                _childManager?.MoveAll(Started);
                OnPause();
                State = Started;
            }
            if (State >= Started && target < Started)
            {
                _childManager?.MoveAll(ViewCreated);
                // The bundle is dropped after the call, so nothing saved in it reaches a later
                // OnCreate or OnCreateView, unlike AndroidX, which keeps it for the recreated
                // fragment.
                OnSaveInstanceState(new Bundle());
                BeforeStop();
                OnStop();
                State = ViewCreated;
            }
            if (State >= ViewCreated && target < ViewCreated)
            {
                _childManager?.MoveAll(Created);
                OnDestroyView();
                if (View != null && View.ParentGroup != null) View.ParentGroup.RemoveView(View);
                View = null;
                State = Created;
            }
            if (State >= Created && target < Created)
            {
                _childManager?.MoveAll(Initializing);
                OnDestroy();
                OnDetach();
                State = Initializing;
                Activity?.InvalidateOptionsMenu();
                // A detached fragment has no activity.
                Activity = null;
            }
        }

        internal virtual void AfterCreate() { }
        internal virtual void AfterCreateView() { }
        internal virtual void AfterStart() { }
        internal virtual void BeforeStop() { }

        internal bool ShowsMenu => HasOptionsMenu && MenuVisible && State >= Created && !Removing;
    }

    public class FragmentActivity : AndroidX.Core.App.ComponentActivity
    {
        private FragmentManager _manager;

        public FragmentActivity() { }
        protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual FragmentManager SupportFragmentManager => _manager ??= new FragmentManager(this);

        internal override void DispatchState(int state)
        {
            var manager = _manager;
            if (manager == null && state != StateCreated) return;
            manager ??= SupportFragmentManager;
            switch (state)
            {
                case StateCreated: manager.MoveAll(Fragment.ViewCreated); break;
                case StateStarted: manager.MoveAll(Fragment.Started); break;
                case StateResumed: manager.MoveAll(Fragment.Resumed); break;
                case StatePaused: manager.MoveAll(Fragment.Started); break;
                case StateStopped: manager.MoveAll(Fragment.ViewCreated); break;
                case StateDestroyed: manager.MoveAll(Fragment.Initializing); break;
            }
        }

        internal override void DispatchCreateOptionsMenu(IMenu menu)
        {
            foreach (var f in _manager?.AllWithMenus() ?? Enumerable.Empty<Fragment>()) f.OnCreateOptionsMenu(menu, MenuInflater);
        }

        internal override void DispatchPrepareOptionsMenu(IMenu menu)
        {
            foreach (var f in _manager?.AllWithMenus() ?? Enumerable.Empty<Fragment>()) f.OnPrepareOptionsMenu(menu);
        }

        internal override bool DispatchOptionsItemSelected(IMenuItem item)
        {
            foreach (var f in _manager?.AllWithMenus() ?? Enumerable.Empty<Fragment>())
                if (f.OnOptionsItemSelected(item)) return true;
            return false;
        }

        internal override void DispatchActivityResult(int requestCode, Result resultCode, Intent data, Fragment fragment)
        {
            if (fragment != null) fragment.OnActivityResult(requestCode, (int)resultCode, data);
            else base.DispatchActivityResult(requestCode, resultCode, data, null);
        }

        /// <summary>Back pops the fragment back stack first, then finishes the activity.</summary>
        public override void OnBackPressed()
        {
            if (_manager != null && _manager.BackStackEntryCount > 0) _manager.PopBackStackImmediate();
            else base.OnBackPressed();
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly FragmentActivity _activity;
        internal readonly List<Fragment> Added = new List<Fragment>();
        private readonly List<FragmentTransaction> _backStack = new List<FragmentTransaction>();

        internal FragmentManager(FragmentActivity activity) { _activity = activity; }
        internal FragmentManager(Fragment parent) { ParentFragment = parent; }

        internal Fragment ParentFragment { get; }
        internal FragmentActivity HostActivity => _activity ?? ParentFragment?.Activity;

        /// <summary>The state the fragments of this manager may reach (their host's).</summary>
        internal int HostState
        {
            get
            {
                if (ParentFragment != null) return ParentFragment.State;
                return _hostState;
            }
        }

        private int _hostState;

        public int BackStackEntryCount => _backStack.Count;
        internal IReadOnlyList<Fragment> Fragments => Added;

        public Fragment FindFragmentByTag(string tag)
            => Added.LastOrDefault(f => f.FragmentTag == tag)
               ?? _backStack.SelectMany(t => t.Removed).LastOrDefault(f => f.FragmentTag == tag);

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        /// <summary>Undoes the last back-stack transaction (after the current main-thread work).</summary>
        public void PopBackStack() => Host.Post(() => PopBackStackImmediate());

        public const int PopBackStackInclusive = 1;

        /// <summary>With a null name and PopBackStackInclusive, pops everything.</summary>
        public bool PopBackStackImmediate(string name, int flags)
        {
            if (name != null) throw new NotSupportedException("named back-stack entries are not kept by the stand-in");
            bool popped = false;
            if ((flags & PopBackStackInclusive) != 0) while (PopBackStackImmediate()) popped = true;
            else popped = PopBackStackImmediate();
            return popped;
        }

        public bool PopBackStackImmediate()
        {
            if (_backStack.Count == 0) return false;
            var t = _backStack[_backStack.Count - 1];
            _backStack.RemoveAt(_backStack.Count - 1);
            t.Undo();
            return true;
        }

        internal ViewGroup FindContainer(int id)
        {
            var root = ParentFragment != null ? ParentFragment.View : _activity?.Window.DecorView;
            var found = root?.FindViewById(id) as ViewGroup;
            if (found == null)
                throw new Java.Lang.IllegalArgumentException("No view found for id 0x" + id.ToString("x") + " (" + Host.Resources.NameOf(id) + ") for fragment");
            return found;
        }

        internal void MoveAll(int state)
        {
            if (ParentFragment == null) _hostState = state;
            foreach (var f in Added.ToList()) f.MoveTo(Math.Min(state, HostState));
        }

        internal void AddFragment(Fragment f, int containerId, string tag)
        {
            f.FragmentManager = this;
            f.ContainerId = containerId;
            if (tag != null) f.FragmentTag = tag;
            f.Removing = false;
            if (!Added.Contains(f)) Added.Add(f);
            f.MoveTo(HostState);
        }

        /// <summary>Takes the fragment off; kept (at Created) when a back-stack entry may bring it back, else destroyed.</summary>
        internal void RemoveFragment(Fragment f, bool keep)
        {
            Added.Remove(f);
            f.Removing = true;
            f.MoveTo(keep ? Fragment.Created : Fragment.Initializing);
        }

        internal void PushBackStack(FragmentTransaction t) => _backStack.Add(t);

        /// <summary>Fragments that show options-menu items, children after their parent.</summary>
        internal IEnumerable<Fragment> AllWithMenus()
        {
            foreach (var f in Added.ToList())
            {
                if (f.ShowsMenu) yield return f;
                if (f.ChildManagerIfAny != null && f.MenuVisible)
                    foreach (var c in f.ChildManagerIfAny.AllWithMenus()) yield return c;
            }
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private enum Kind { Add, Replace, Remove }

        private readonly FragmentManager _manager;
        private readonly List<(Kind Kind, int ContainerId, Fragment Fragment, string Tag)> _ops = new List<(Kind, int, Fragment, string)>();
        internal readonly List<Fragment> Removed = new List<Fragment>();
        private readonly List<Fragment> _addedNow = new List<Fragment>();
        private bool _addToBackStack;
        private bool _committed;

        internal FragmentTransaction(FragmentManager manager) { _manager = manager; }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) { _ops.Add((Kind.Replace, containerViewId, fragment, tag)); return this; }
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) { _ops.Add((Kind.Add, containerViewId, fragment, tag)); return this; }
        internal FragmentTransaction Add(Fragment fragment, string tag) { _ops.Add((Kind.Add, 0, fragment, tag)); return this; }
        public FragmentTransaction Remove(Fragment fragment) { _ops.Add((Kind.Remove, 0, fragment, null)); return this; }
        /// <summary>
        /// The name is ignored, so named entries cannot be popped (PopBackStackImmediate with a
        /// name throws), unlike AndroidX, which records the name on the entry.
        /// </summary>
        public FragmentTransaction AddToBackStack(string name) { _addToBackStack = true; return this; }
        /// <summary>
        /// Transitions and custom animations are accepted and dropped, so fragments appear and
        /// leave without animation, unlike AndroidX.
        /// </summary>
        public FragmentTransaction SetTransition(int transit) => this;
        public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit) => this;
        /// <summary>
        /// Commit here never checks whether the activity has saved its state, so it and
        /// CommitAllowingStateLoss behave alike, unlike AndroidX, where Commit throws once the
        /// state is saved.
        /// </summary>
        public int CommitAllowingStateLoss() => Commit();

        /// <summary>Schedules the transaction on the main thread.</summary>
        public int Commit()
        {
            if (_committed) throw new Java.Lang.IllegalStateException("commit already called");
            _committed = true;
            Host.Post(Run);
            return _addToBackStack ? _manager.BackStackEntryCount : -1;
        }

        /// <summary>
        /// Unlike AndroidX's CommitNow, this refuses neither a transaction marked for the back
        /// stack nor a second commit.
        /// </summary>
        internal void CommitNow()
        {
            _committed = true;
            Run();
        }

        private void Run()
        {
            foreach (var (kind, containerId, fragment, tag) in _ops)
            {
                switch (kind)
                {
                    case Kind.Replace:
                        foreach (var old in _manager.Added.Where(f => f.ContainerId == containerId && f != fragment).ToList())
                        {
                            Removed.Add(old);
                            _manager.RemoveFragment(old, _addToBackStack);
                        }
                        _manager.AddFragment(fragment, containerId, tag);
                        _addedNow.Add(fragment);
                        break;
                    case Kind.Add:
                        _manager.AddFragment(fragment, containerId, tag);
                        _addedNow.Add(fragment);
                        break;
                    case Kind.Remove:
                        if (!_manager.Added.Contains(fragment)) break;
                        Removed.Add(fragment);
                        _manager.RemoveFragment(fragment, _addToBackStack);
                        break;
                }
            }
            if (_addToBackStack) _manager.PushBackStack(this);
        }

        /// <summary>Pops this transaction: what it added is destroyed, what it removed comes back.</summary>
        internal void Undo()
        {
            foreach (var f in _addedNow.AsEnumerable().Reverse().ToList())
                if (_manager.Added.Contains(f)) _manager.RemoveFragment(f, false);
            foreach (var f in Removed) _manager.AddFragment(f, f.ContainerId, f.FragmentTag);
        }
    }

    public class DialogFragment : Fragment
    {
        private bool _dismissed;

        public DialogFragment() { }
        protected DialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        internal Dialog Dialog { get; private set; }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

        public virtual void Show(FragmentManager manager, string tag)
        {
            _dismissed = false;
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        public virtual void Dismiss()
        {
            Host.RunOnMain(() =>
            {
                if (_dismissed) return;
                _dismissed = true;
                Dialog?.Dismiss();
                if (FragmentManager != null && FragmentManager.Added.Contains(this)) FragmentManager.BeginTransaction().Remove(this).CommitNow();
            });
        }

        internal override void AfterCreateView()
        {
            Dialog = OnCreateDialog(null);
            if (Dialog == null) return;
            Dialog.OwnerFragment = this;
            if (View != null) Dialog.SetContentView(View);
        }

        internal override void AfterStart() => Dialog?.Show();

        internal override void BeforeStop()
        {
            if (!Removing) return;
            Dialog?.Dismiss();
        }

        internal void OnDialogDismissed()
        {
            if (_dismissed) return;
            Dismiss();
        }
    }

    public abstract class FragmentStatePagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
    {
        private readonly FragmentManager _manager;
        private FragmentTransaction _pending;
        private Fragment _primary;

        protected FragmentStatePagerAdapter(FragmentManager fm) { _manager = fm; }
        protected FragmentStatePagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public abstract Fragment GetItem(int position);

        /// <summary>
        /// GetItem is called every time, with no reuse of a fragment already made for the position
        /// and no saved state applied, unlike AndroidX, which keeps one fragment per position and
        /// restores its saved state.
        /// </summary>
        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            var f = GetItem(position);
            f.SetMenuVisibility(false);
            if (container.Id == -1) throw new Java.Lang.IllegalStateException("ViewPager with adapter requires a view id");
            (_pending ??= _manager.BeginTransaction()).Add(container.Id, f, null);
            return f;
        }

        /// <summary>
        /// DestroyItem only queues the removal, and no state is kept for the position, unlike
        /// AndroidX's FragmentStatePagerAdapter, which saves each removed fragment's state and
        /// restores it when the page is instantiated again.
        /// </summary>
        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            (_pending ??= _manager.BeginTransaction()).Remove((Fragment)@object);
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object @object) => ((Fragment)@object).View == view;

        internal override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            var f = @object as Fragment;
            if (f == _primary) return;
            _primary?.SetMenuVisibility(false);
            f?.SetMenuVisibility(true);
            _primary = f;
        }

        internal override void FinishUpdate(ViewGroup container)
        {
            var t = _pending;
            _pending = null;
            t?.CommitNow();
        }
    }
}
