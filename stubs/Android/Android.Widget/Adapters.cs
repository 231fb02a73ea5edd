// Stand-in for Android.Widget adapters and adapter views (Mono.Android): BaseAdapter, BaseAdapter<T>, ArrayAdapter,
// ArrayAdapter<T>, AdapterView, AbsListView, ListView, AbsSpinner and Spinner. An adapter view really asks its adapter
// for each item's view (GetView) whenever it is laid out: after the adapter is set or changes, and before the device reads it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidStandIn;

namespace Android.Widget
{
    /// <summary>
    /// Adapters hold the items and raise Changed when told of new data. An adapter view subscribes
    /// to Changed and asks for a layout, which is posted once to the main thread through Host.Post
    /// or run at once by EnsureLayout before a read. LayoutNow then rebuilds the children from the
    /// headers and the adapter's views, passing each position's earlier view back as convertView.
    /// AbsListView reports the shown range through its scroll events after each layout, and Spinner
    /// keeps only the selected item's view.
    /// </summary>
    public interface IListAdapter : IJavaObject
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface ISpinnerAdapter : IJavaObject
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
        View GetDropDownView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        internal event Action Changed;

        protected BaseAdapter() { }
        protected BaseAdapter(IntPtr javaReference, JniHandleOwnership transfer) { }

        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);

        public virtual void NotifyDataSetChanged() => Changed?.Invoke();
        public virtual void NotifyDataSetInvalidated() => Changed?.Invoke();
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        protected BaseAdapter() { }
        protected BaseAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public abstract T this[int position] { get; }

        public override Java.Lang.Object GetItem(int position) => this[position] as Java.Lang.Object;
    }

    /// <summary>Shows each item's text in the given layout (its root, or the TextView with textViewResourceId).</summary>
    public class ArrayAdapter : BaseAdapter
    {
        private readonly Context _context;
        private readonly int _resource;
        private readonly int _textViewId;
        internal readonly List<object> Items = new List<object>();

        public ArrayAdapter(Context context, int textViewResourceId, IList objects) : this(context, textViewResourceId, 0, objects) { }

        internal ArrayAdapter(Context context, int resource, int textViewResourceId, IEnumerable objects)
        {
            _context = context ?? Host.TopActivity;
            _resource = resource;
            _textViewId = textViewResourceId;
            if (objects != null) foreach (var o in objects) Items.Add(o);
        }

        protected ArrayAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { _context = Host.TopActivity; }

        internal Context AdapterContext => _context;

        public override int Count => Items.Count;
        public override Java.Lang.Object GetItem(int position) => Wrap(Items[position]);
        public override long GetItemId(int position) => position;

        public void Add(Java.Lang.Object @object) { Items.Add(@object); NotifyDataSetChanged(); }
        public void Clear() { Items.Clear(); NotifyDataSetChanged(); }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(_context).Inflate(_resource, parent, false);
            var text = _textViewId != 0 ? view.FindViewById<TextView>(_textViewId) : view as TextView;
            if (text == null) throw new Java.Lang.IllegalStateException("ArrayAdapter requires the resource ID to be a TextView");
            text.Text = Items[position]?.ToString() ?? string.Empty;
            return view;
        }

        private static Java.Lang.Object Wrap(object o) => o switch
        {
            null => null,
            Java.Lang.Object j => j,
            string s => s,
            int i => i,
            _ => o.ToString(),
        };
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int textViewResourceId) : base(context, textViewResourceId, 0, null) { }
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId, 0, objects) { }
        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : base(context, textViewResourceId, 0, objects) { }
        public ArrayAdapter(Context context, int resource, int textViewResourceId) : base(context, resource, textViewResourceId, null) { }
        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects) : base(context, resource, textViewResourceId, objects) { }
        public ArrayAdapter(Context context, int resource, int textViewResourceId, T[] objects) : base(context, resource, textViewResourceId, objects) { }
        protected ArrayAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public new T GetItem(int position) => (T)Items[position];
        public void Add(T @object) { Items.Add(@object); NotifyDataSetChanged(); }
    }

    public abstract class AdapterView : ViewGroup
    {
        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
            public bool Handled { get; set; } = true;
        }

        private bool _layoutPosted;
        private bool _newAdapter;
        private int _selected;
        internal readonly List<View> HeaderViews = new List<View>();
        /// <summary>Item views by position (headers first), from the last layout.</summary>
        internal readonly List<View> ItemViews = new List<View>();

        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        internal abstract BaseAdapterView Source { get; }
        /// <summary>
        /// Views are built for every item up to this cap, not only for the rows that fit on screen
        /// as in Android's list views.
        /// </summary>
        internal virtual int MaxItems => 200;

        public View SelectedView { get { EnsureLayout(); return ShowsOnlySelection ? ItemViews.FirstOrDefault() : ItemViews.ElementAtOrDefault(_selected + HeaderViews.Count); } }
        internal virtual bool ShowsOnlySelection => false;
        /// <summary>
        /// Always 0 here, even after SetSelection or ScrollToEnd, whereas Android reports the first
        /// row actually shown.
        /// </summary>
        public int FirstVisiblePosition => 0;
        public long SelectedItemId => Source != null && _selected < Source.Count ? Source.GetItemId(_selected) : long.MinValue;
        internal int SelectedItemPosition => _selected;

        public virtual void SetSelection(int position)
        {
            _selected = position;
            RequestLayout();
        }

        internal void AttachAdapter(object adapter)
        {
            if (adapter is BaseAdapter b) b.Changed += RequestLayout;
            // As setAdapter does, the previous adapter's rows are dropped: a new adapter builds its own.
            _newAdapter = true;
            RequestLayout();
        }

        /// <summary>Asks for a layout on the main thread, after the current work (as a real view would on the next frame).</summary>
        internal void RequestLayout()
        {
            if (_layoutPosted) return;
            _layoutPosted = true;
            Host.Post(EnsureLayout);
        }

        /// <summary>Lays out only if something changed since the last layout (as a frame would).</summary>
        internal void EnsureLayout()
        {
            if (_layoutPosted) LayoutNow();
        }

        /// <summary>Asks the adapter for every item's view (passing the view it made before as convertView) and shows them.</summary>
        internal void LayoutNow()
        {
            _layoutPosted = false;
            var source = Source;
            // The view that an item had at the same position in the last layout becomes its
            // convertView, and after a new adapter there is none; Android's ListView instead hands
            // back any scrapped row of the same view type.
            var old = _newAdapter ? new List<View>() : ItemViews.Skip(HeaderViews.Count).ToList();
            _newAdapter = false;
            RemoveAllViews();
            ItemViews.Clear();
            foreach (var h in HeaderViews) { AddView(h); ItemViews.Add(h); }
            if (source == null) return;
            int count = Math.Min(source.Count, MaxItems);
            for (int i = 0; i < count; i++)
            {
                if (ShowsOnlySelection && i != _selected) continue;
                var convert = ShowsOnlySelection ? old.FirstOrDefault() : i < old.Count ? old[i] : null;
                if (convert != null && convert.ParentGroup != null) convert.ParentGroup.RemoveView(convert);
                var v = source.GetView(i, convert, this);
                if (v == null) continue;
                if (v.ParentGroup != null) v.ParentGroup.RemoveView(v);
                AddView(v);
                ItemViews.Add(v);
            }
            AfterLayout();
        }

        internal virtual void AfterLayout() { }

        internal int TotalCount => HeaderViews.Count + (Source?.Count ?? 0);

        internal void PerformItemClick(int position)
        {
            EnsureLayout();
            var view = ItemViews.ElementAtOrDefault(position);
            long id = position >= HeaderViews.Count && Source != null ? Source.GetItemId(position - HeaderViews.Count) : -1;
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
        }

        internal bool PerformItemLongClick(int position)
        {
            EnsureLayout();
            if (ItemLongClick == null) return false;
            var view = ItemViews.ElementAtOrDefault(position);
            long id = position >= HeaderViews.Count && Source != null ? Source.GetItemId(position - HeaderViews.Count) : -1;
            ItemLongClick.Invoke(this, new ItemLongClickEventArgs(this, view, position, id));
            return true;
        }

        internal bool HasItemClick => ItemClick != null;
    }

    /// <summary>The adapter of an adapter view, whichever interface it came through.</summary>
    internal sealed class BaseAdapterView
    {
        private readonly IListAdapter _list;
        private readonly ISpinnerAdapter _spinner;
        public BaseAdapterView(IListAdapter list) { _list = list; }
        public BaseAdapterView(ISpinnerAdapter spinner) { _spinner = spinner; }
        public int Count => _list?.Count ?? _spinner.Count;
        public long GetItemId(int position) => _list?.GetItemId(position) ?? _spinner.GetItemId(position);
        public Java.Lang.Object GetItem(int position) => _list != null ? _list.GetItem(position) : _spinner.GetItem(position);
        public View GetView(int position, View convertView, ViewGroup parent)
            => _list != null ? _list.GetView(position, convertView, parent) : _spinner.GetView(position, convertView, parent);
    }

    public abstract class AbsListView : AdapterView
    {
        public class ScrollEventArgs : EventArgs
        {
            public ScrollEventArgs(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
            {
                View = view; FirstVisibleItem = firstVisibleItem; VisibleItemCount = visibleItemCount; TotalItemCount = totalItemCount;
            }
            public AbsListView View { get; }
            public int FirstVisibleItem { get; }
            public int VisibleItemCount { get; }
            public int TotalItemCount { get; }
        }

        public class ScrollStateChangedEventArgs : EventArgs
        {
            public ScrollStateChangedEventArgs(AbsListView view, ScrollState scrollState) { View = view; ScrollState = scrollState; }
            public AbsListView View { get; }
            public ScrollState ScrollState { get; }
        }

        /// <summary>How many rows fit on the simulated screen (what the Scroll event reports as visible).</summary>
        internal const int ScreenRows = 8;
        private int _first;

        protected AbsListView(Context context) : base(context) { }
        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool ScrollingCacheEnabled { get; set; }
        public event EventHandler<ScrollEventArgs> Scroll;
        public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;

        internal override void AfterLayout()
        {
            int total = TotalCount;
            _first = Math.Max(0, Math.Min(_first, total - 1));
            Scroll?.Invoke(this, new ScrollEventArgs(this, _first, Math.Min(ScreenRows, total - _first), total));
        }

        /// <summary>Also scrolls the list so that the row is the first one shown.</summary>
        public override void SetSelection(int position)
        {
            _first = position;
            base.SetSelection(position);
        }

        /// <summary>The device scrolls the list to the end: rows from the end are visible and the listeners are told.</summary>
        internal void ScrollToEnd()
        {
            EnsureLayout();
            int total = TotalCount;
            ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs(this, ScrollState.TouchScroll));
            _first = Math.Max(0, total - ScreenRows);
            Scroll?.Invoke(this, new ScrollEventArgs(this, _first, Math.Min(ScreenRows, total - _first), total));
            ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs(this, ScrollState.Idle));
        }
    }

    public class ListView : AbsListView
    {
        private IListAdapter _adapter;

        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public IListAdapter Adapter { get => _adapter; set { _adapter = value; AttachAdapter(value); } }
        /// <summary>
        /// Divider and DividerHeight are only stored here, while Android draws them between the
        /// rows.
        /// </summary>
        public Drawable Divider { get; set; }
        public int DividerHeight { get; set; }

        internal override BaseAdapterView Source => _adapter == null ? null : new BaseAdapterView(_adapter);

        public void AddHeaderView(View v)
        {
            HeaderViews.Add(v);
            RequestLayout();
        }
    }

    public abstract class AbsSpinner : AdapterView
    {
        protected AbsSpinner(Context context) : base(context) { }
        protected AbsSpinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    /// <summary>Shows only the selected item's view; the device's "pick" selects another.</summary>
    public class Spinner : AbsSpinner
    {
        private ISpinnerAdapter _adapter;

        public Spinner(Context context) : base(context) { }
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public ISpinnerAdapter Adapter { get => _adapter; set { _adapter = value; AttachAdapter(value); } }
        public string Prompt { get; set; }

        internal override BaseAdapterView Source => _adapter == null ? null : new BaseAdapterView(_adapter);
        internal override bool ShowsOnlySelection => true;

        /// <summary>The text of every item (the spinner's drop-down list).</summary>
        internal IEnumerable<string> ItemTexts()
        {
            if (_adapter == null) yield break;
            for (int i = 0; i < _adapter.Count; i++)
            {
                var v = _adapter.GetDropDownView(i, null, this);
                yield return DeviceText.Of(v);
            }
        }
    }
}
