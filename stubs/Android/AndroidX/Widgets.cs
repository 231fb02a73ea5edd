// Stand-in for the AndroidX widgets (Xamarin.AndroidX.*): RecyclerView, ViewPager and PagerAdapter, SwipeRefreshLayout,
// DrawerLayout and CardView. RecyclerView and ViewPager really ask their adapters for item views and pages.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidStandIn;

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        public abstract class Adapter : Java.Lang.Object
        {
            internal event Action Changed;

            protected Adapter() { }
            protected Adapter(IntPtr javaReference, JniHandleOwnership transfer) { }

            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual int GetItemViewType(int position) => 0;

            public void NotifyDataSetChanged() => Changed?.Invoke();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView ?? throw new Java.Lang.IllegalArgumentException("itemView may not be null");
            }

            public View ItemView { get; }
            internal int ViewType { get; set; }
            internal int Position { get; set; } = -1;
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView Owner { get; set; }

            public int ItemCount => Owner?._adapter?.ItemCount ?? 0;

            /// <summary>Not called by the stand-in (nothing is measured); kept for subclasses that override it.</summary>
            public virtual void OnMeasure(Recycler recycler, State state, int widthSpec, int heightSpec) { }

            /// <summary>
            /// Empty in this stub, so the child is never measured; in AndroidX this measures the
            /// child, taking its margins and item decorations into account.
            /// </summary>
            public void MeasureChildWithMargins(View child, int widthUsed, int heightUsed) { }
            /// <summary>
            /// Gives the child's current Height in this stub, while AndroidX returns its measured
            /// height plus the top and bottom decoration insets.
            /// </summary>
            public int GetDecoratedMeasuredHeight(View child) => child.Height;
            /// <summary>
            /// Does nothing in this stub; in AndroidX it sets the measured width and height of the
            /// RecyclerView.
            /// </summary>
            public void SetMeasuredDimension(int widthSize, int heightSize) { }
        }

        /// <summary>Hands out item views for positions (bound through the adapter).</summary>
        public sealed class Recycler : Java.Lang.Object
        {
            private readonly RecyclerView _owner;
            internal Recycler(RecyclerView owner) { _owner = owner; }

            /// <summary>
            /// Here a new holder is created and bound on every call, and RecycleView is empty;
            /// AndroidX first reuses views from its scrap and recycled pool, and puts recycled
            /// views back into that pool.
            /// </summary>
            public View GetViewForPosition(int position)
            {
                var adapter = _owner._adapter;
                var holder = adapter.OnCreateViewHolder(_owner, adapter.GetItemViewType(position));
                adapter.OnBindViewHolder(holder, position);
                return holder.ItemView;
            }

            public void RecycleView(View view) { }
        }

        public class State : Java.Lang.Object
        {
        }

        public interface IOnItemTouchListener : IJavaObject
        {
            bool OnInterceptTouchEvent(RecyclerView rv, MotionEvent e);
            void OnRequestDisallowInterceptTouchEvent(bool disallowIntercept);
            void OnTouchEvent(RecyclerView rv, MotionEvent e);
        }

        private Adapter _adapter;
        private bool _layoutPosted;
        private readonly List<ViewHolder> _holders = new List<ViewHolder>();

        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool NestedScrollingEnabled { get; set; } = true;
        internal LayoutManager Layout { get; private set; }

        public virtual void SetAdapter(Adapter adapter)
        {
            _adapter = adapter;
            _holders.Clear();
            RemoveAllViews();
            if (adapter != null) adapter.Changed += RequestLayout;
            RequestLayout();
        }

        public virtual void SetLayoutManager(LayoutManager layout)
        {
            Layout = layout;
            if (layout != null) layout.Owner = this;
            RequestLayout();
        }

        private void RequestLayout()
        {
            if (_layoutPosted) return;
            _layoutPosted = true;
            Host.Post(EnsureLayout);
        }

        /// <summary>Binds again only if the adapter or layout manager changed since the last layout.</summary>
        internal void EnsureLayout()
        {
            if (_layoutPosted) LayoutNow();
        }

        /// <summary>Binds every position: a holder of the right view type is reused or created, then bound.</summary>
        internal void LayoutNow()
        {
            _layoutPosted = false;
            if (_adapter == null || Layout == null) return;
            var old = _holders.ToList();
            _holders.Clear();
            RemoveAllViews();
            // This stub binds every position up to a cap of 200, while AndroidX binds only the
            // positions the layout manager shows.
            int count = Math.Min(_adapter.ItemCount, 200);
            for (int i = 0; i < count; i++)
            {
                int type = _adapter.GetItemViewType(i);
                var holder = old.FirstOrDefault(h => h.ViewType == type);
                if (holder != null) old.Remove(holder);
                else
                {
                    holder = _adapter.OnCreateViewHolder(this, type);
                    holder.ViewType = type;
                }
                holder.Position = i;
                _adapter.OnBindViewHolder(holder, i);
                if (holder.ItemView.ParentGroup != null) holder.ItemView.ParentGroup.RemoveView(holder.ItemView);
                AddView(holder.ItemView);
                _holders.Add(holder);
            }
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public LinearLayoutManager(Context context) : this(context, Vertical, false) { }
        /// <summary>
        /// The context and reverseLayout are ignored in this stub, so items are never placed in
        /// reverse order as AndroidX places them when reverseLayout is true.
        /// </summary>
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout) { Orientation = orientation; }

        public int Orientation { get; set; }
    }
}

namespace AndroidX.ViewPager.Widget
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1;
        internal const int PositionNone = -2;

        internal event Action Changed;

        protected PagerAdapter() { }
        protected PagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) { }

        public abstract int Count { get; }
        public abstract bool IsViewFromObject(View view, Java.Lang.Object @object);
        public virtual IParcelable SaveState() => null;

        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position)
            => throw new Java.Lang.RuntimeException("Required method instantiateItem was not overridden");

        public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;

        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
            => throw new Java.Lang.RuntimeException("Required method destroyItem was not overridden");

        public virtual void NotifyDataSetChanged() => Changed?.Invoke();

        internal virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object) { }
        internal virtual void FinishUpdate(ViewGroup container) { }
    }

    public class ViewPager : ViewGroup
    {
        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }

        private PagerAdapter _adapter;
        private int _current;
        private bool _populatePosted;
        private readonly Dictionary<int, Java.Lang.Object> _items = new Dictionary<int, Java.Lang.Object>();

        public ViewPager(Context context) : base(context) { }
        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ViewPager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public int OffscreenPageLimit { get; set; } = 1;

        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                if (_adapter != null)
                {
                    _adapter.Changed -= DataSetChanged;
                    foreach (var kv in _items.ToList()) _adapter.DestroyItem(this, kv.Key, kv.Value);
                    _adapter.FinishUpdate(this);
                    _items.Clear();
                }
                _adapter = value;
                _current = 0;
                if (value != null) value.Changed += DataSetChanged;
                RequestPopulate();
            }
        }

        public int CurrentItem
        {
            get => _current;
            set
            {
                int count = _adapter?.Count ?? 0;
                int position = Math.Max(0, Math.Min(value, count - 1));
                if (count == 0 || position == _current) { _current = Math.Max(0, position); return; }
                _current = position;
                PageSelected?.Invoke(this, new PageSelectedEventArgs(position));
                Populate();
            }
        }

        private void RequestPopulate()
        {
            if (_populatePosted) return;
            _populatePosted = true;
            Host.Post(Populate);
        }

        private void DataSetChanged()
        {
            if (_adapter == null) return;
            foreach (var kv in _items.ToList())
            {
                // Only pages marked as none or past the new count are handled here; AndroidX also
                // moves a page to the new index that GetItemPosition returns, while this stub
                // leaves it under its old key.
                int p = _adapter.GetItemPosition(kv.Value);
                if (p == PagerAdapter.PositionNone || kv.Key >= _adapter.Count)
                {
                    _adapter.DestroyItem(this, kv.Key, kv.Value);
                    _items.Remove(kv.Key);
                }
            }
            _adapter.FinishUpdate(this);
            RequestPopulate();
        }

        /// <summary>Instantiates the current page and its neighbours within OffscreenPageLimit; destroys the others.</summary>
        internal void Populate()
        {
            _populatePosted = false;
            if (_adapter == null) return;
            int count = _adapter.Count;
            if (_current >= count) _current = Math.Max(0, count - 1);
            int limit = Math.Max(1, OffscreenPageLimit);
            foreach (var kv in _items.Where(kv => Math.Abs(kv.Key - _current) > limit || kv.Key >= count).ToList())
            {
                _adapter.DestroyItem(this, kv.Key, kv.Value);
                _items.Remove(kv.Key);
            }
            for (int p = Math.Max(0, _current - limit); p <= Math.Min(count - 1, _current + limit); p++)
                if (!_items.ContainsKey(p)) _items[p] = _adapter.InstantiateItem(this, p);
            if (_items.TryGetValue(_current, out var primary)) _adapter.SetPrimaryItem(this, _current, primary);
            _adapter.FinishUpdate(this);
        }

        /// <summary>The current page's view (the device shows only this page).</summary>
        internal View CurrentPageView
        {
            get
            {
                if (_adapter == null || !_items.TryGetValue(_current, out var obj)) return null;
                return Children.FirstOrDefault(c => _adapter.IsViewFromObject(c, obj));
            }
        }
    }
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        public interface IOnRefreshListener : IJavaObject
        {
            void OnRefresh();
        }

        private IOnRefreshListener _listener;

        public SwipeRefreshLayout(Context context) : base(context) { }
        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// A plain flag in this stub; in AndroidX, setting it shows or hides the spinner. In
        /// neither does setting it call the refresh listener.
        /// </summary>
        public bool Refreshing { get; set; }

        public virtual void SetOnRefreshListener(IOnRefreshListener listener) => _listener = listener;

        /// <summary>The user pulls down: the spinner shows and the listener is told.</summary>
        internal void PullToRefresh()
        {
            Refreshing = true;
            _listener?.OnRefresh();
        }
    }
}

namespace AndroidX.DrawerLayout.Widget
{
    /// <summary>Children with layout_gravity start/left or end/right are drawers, shown only while open.</summary>
    public class DrawerLayout : ViewGroup
    {
        public const int LockModeUnlocked = 0;
        public const int LockModeLockedClosed = 1;
        internal const int GravityLeft = 3, GravityRight = 5;

        private readonly HashSet<View> _open = new HashSet<View>();
        private readonly Dictionary<View, int> _lock = new Dictionary<View, int>();

        public DrawerLayout(Context context) : base(context) { }
        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public virtual void SetDrawerLockMode(int lockMode, View drawerView)
        {
            if (drawerView == null) return;
            _lock[drawerView] = lockMode;
            if (lockMode == LockModeLockedClosed) CloseDrawer(drawerView);
        }

        internal static bool IsLeft(View v) => v.LayoutGravity is string g && (g.Contains("start") || g.Contains("left"));
        internal static bool IsRight(View v) => v.LayoutGravity is string g && (g.Contains("end") || g.Contains("right"));
        internal bool IsDrawer(View v) => v.ParentGroup == this && (IsLeft(v) || IsRight(v));
        internal bool IsOpen(View v) => _open.Contains(v);

        /// <summary>Left/start (3, 0x800003) or right/end (5, 0x800005).</summary>
        internal View DrawerAt(int gravity) => Children.FirstOrDefault(c => (gravity & 0x7) == GravityRight ? IsRight(c) : IsLeft(c));

        public class DrawerOpenedEventArgs : EventArgs
        {
            public DrawerOpenedEventArgs(View drawerView) { DrawerView = drawerView; }
            public View DrawerView { get; }
        }

        public class DrawerClosedEventArgs : EventArgs
        {
            public DrawerClosedEventArgs(View drawerView) { DrawerView = drawerView; }
            public View DrawerView { get; }
        }

        public event EventHandler<DrawerOpenedEventArgs> DrawerOpened;
        public event EventHandler<DrawerClosedEventArgs> DrawerClosed;

        public virtual void SetDrawerLockMode(int lockMode, int edgeGravity) => SetDrawerLockMode(lockMode, DrawerAt(edgeGravity));

        /// <summary>
        /// A gravity with no matching drawer is ignored here, while AndroidX throws
        /// IllegalArgumentException; CloseDrawer(int) behaves the same way.
        /// </summary>
        public void OpenDrawer(int gravity) { var d = DrawerAt(gravity); if (d != null) OpenDrawer(d); }
        public void OpenDrawer(View drawerView)
        {
            if (drawerView == null || !_open.Add(drawerView)) return;
            // Raised at once in this stub; AndroidX raises it only after the opening animation
            // settles.
            DrawerOpened?.Invoke(this, new DrawerOpenedEventArgs(drawerView));
        }
        public void CloseDrawer(int gravity) { var d = DrawerAt(gravity); if (d != null) CloseDrawer(d); }
        public void CloseDrawer(View drawerView)
        {
            if (drawerView == null || !_open.Remove(drawerView)) return;
            DrawerClosed?.Invoke(this, new DrawerClosedEventArgs(drawerView));
        }
        public void CloseDrawers() { foreach (var d in _open.ToList()) CloseDrawer(d); }
        public bool IsDrawerOpen(int gravity) { var d = DrawerAt(gravity); return d != null && _open.Contains(d); }
        public bool IsDrawerOpen(View drawerView) => _open.Contains(drawerView);

        /// <summary>The device's swipe: opens the drawer unless it is locked closed.</summary>
        internal bool TryOpen(bool left)
        {
            var d = Children.FirstOrDefault(c => left ? IsLeft(c) : IsRight(c));
            if (d == null) return false;
            if (_lock.TryGetValue(d, out var mode) && mode == LockModeLockedClosed) return false;
            OpenDrawer(d);
            return true;
        }
    }
}

namespace AndroidX.CardView.Widget
{
    public class CardView : FrameLayout
    {
        public CardView(Context context) : base(context) { }
        public CardView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public ColorStateList CardBackgroundColor { get; set; }
        public float Radius { get; set; }
    }
}
