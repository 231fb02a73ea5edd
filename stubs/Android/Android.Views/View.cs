// Stand-in for Android.Views.View and ViewGroup with their LayoutParams (Mono.Android). Views hold state only
// (id, tag, visibility, enabled, children, layout params, listeners) and the size their layout params give them;
// nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views.Animations;
using AndroidStandIn;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public enum LayoutDirection
    {
        Ltr = 0,
        Rtl = 1,
    }

    public class View : Java.Lang.Object
    {
        public interface IOnTouchListener : IJavaObject
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public static class MeasureSpec
        {
            public static int GetSize(int measureSpec) => measureSpec & 0x3FFFFFFF;
            public static int GetMode(int measureSpec) => measureSpec & unchecked((int)0xC0000000);
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }

        private static readonly IBinder Token = new Binder();
        private Java.Lang.Object _tag;
        private ViewStates _visibility = ViewStates.Visible;
        private IOnTouchListener _touchListener;
        private bool? _clickable;
        private int _minimumHeight;
        private EventHandler _click;

        public View(Context context) { Context = context ?? Host.TopActivity; }
        public View(Context context, IAttributeSet attrs) : this(context) { ApplyAttributes(attrs); }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs) { }
        protected View(IntPtr javaReference, JniHandleOwnership transfer) { Context = Host.TopActivity; }

        public Context Context { get; }
        internal ViewGroup ParentGroup { get; set; }
        internal bool HasFocus { get; set; }
        internal string ImageDescription { get; set; }
        /// <summary>android:layout_gravity from the layout XML (DrawerLayout reads it to find its drawers).</summary>
        internal string LayoutGravity { get; set; }

        public Animation Animation { get; set; }
        public Drawable Background { get; internal set; }
        /// <summary>
        /// The same shared token comes back whether or not the view is in a window; on Android,
        /// WindowToken is null until the view is attached to a window.
        /// </summary>
        public IBinder WindowToken => Token;
        public Java.Lang.Object Tag { get => _tag; set => _tag = value; }
        public LayoutDirection LayoutDirection { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public ViewStates Visibility { get => _visibility; set => _visibility = value; }
        public bool Clickable { get => _clickable ?? (_click != null); set => _clickable = value; }
        public bool Enabled { get; set; } = true;
        public bool Focusable { get; set; } = true;
        public int Id { get; set; } = -1;

        /// <summary>
        /// Width and Height are worked out from the layout params on every read, with no layout
        /// pass; on Android both stay 0 until the view has been laid out.
        /// </summary>
        public int Width => LaidOut(true);
        public int Height => LaidOut(false);
        /// <summary>
        /// Views have no position here, so Bottom is just Height; on Android it is the view's top
        /// edge plus its height, measured from its parent.
        /// </summary>
        public int Bottom => Height;

        /// <summary>
        /// The size its layout gives the view along one axis, as a phone's layout pass would: a fixed size as it is
        /// (dimensions are read in pixels), the window (a view with no parent) the display's size, match_parent or a
        /// weight the room its parent gives (<see cref="ViewGroup.RoomFor"/>), wrap_content its content within that room.
        /// </summary>
        internal int LaidOut(bool horizontal)
        {
            int spec = LayoutParameters == null ? ViewGroup.LayoutParams.MatchParent : horizontal ? LayoutParameters.Width : LayoutParameters.Height;
            int size = spec > 0 ? spec
                : ParentGroup == null ? (horizontal ? Display.DefaultWidth : Display.DefaultHeight)
                : spec == ViewGroup.LayoutParams.WrapContent ? System.Math.Min(ContentSize(horizontal), ParentGroup.RoomFor(this, horizontal, ViewGroup.LayoutParams.MatchParent))
                : ParentGroup.RoomFor(this, horizontal, spec);
            return horizontal ? size : System.Math.Max(_minimumHeight, size);
        }

        /// <summary>The size wrap_content gives: nothing is drawn, so an empty view keeps a small one (48 dp).</summary>
        internal virtual int ContentSize(bool horizontal) => (int)(48 * Android.Util.DisplayMetrics.DefaultDensity);

        /// <summary>A size given in the layout params, else what wrap_content gives (a parent's wrap_content adds these up).</summary>
        internal int FixedOrContentSize(bool horizontal)
        {
            int spec = LayoutParameters == null ? 0 : horizontal ? LayoutParameters.Width : LayoutParameters.Height;
            int size = spec > 0 ? spec : ContentSize(horizontal);
            return horizontal ? size : System.Math.Max(_minimumHeight, size);
        }

        public View RootView
        {
            get
            {
                var v = this;
                while (v.ParentGroup != null) v = v.ParentGroup;
                return v;
            }
        }

        public event EventHandler Click { add { _click += value; } remove { _click -= value; } }
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        internal bool HasClickHandlers => _click != null;

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public View FindViewById(int id)
        {
            if (id == -1) return null;
            return FindView(v => v.Id == id);
        }

        public View FindViewWithTag(Java.Lang.Object tag) => tag == null ? null : FindView(v => tag.Equals(v.Tag));

        internal virtual View FindView(Func<View, bool> match) => match(this) ? this : null;

        internal View FindFocused() => FindView(v => v.HasFocus && !(v is ViewGroup));

        /// <summary>
        /// GetX and GetY always return 0 here; on Android they give the view's left or top position
        /// plus its translation.
        /// </summary>
        public float GetX() => 0;
        public float GetY() => 0;

        public static View Inflate(Context context, int resource, ViewGroup root) => LayoutInflater.From(context).Inflate(resource, root);

        public void SetOnTouchListener(IOnTouchListener l) => _touchListener = l;
        internal bool HasTouchListener => _touchListener != null;

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (_touchListener != null && Enabled && _touchListener.OnTouch(this, e)) return true;
            return OnTouchEvent(e);
        }

        /// <summary>Clicks are performed by the device after the touch; this only reports whether the view takes touches.</summary>
        public virtual bool OnTouchEvent(MotionEvent e) => Enabled && Clickable;

        public virtual bool PerformClick()
        {
            if (_click == null) return false;
            _click(this, EventArgs.Empty);
            return true;
        }

        internal virtual bool PerformLongClick() => false;

        internal void SetFocus(bool focused)
        {
            if (HasFocus == focused) return;
            if (focused)
            {
                var previous = RootView.FindFocused();
                previous?.SetFocus(false);
            }
            HasFocus = focused;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(focused));
        }

        public virtual void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public virtual void SetBackgroundResource(int resid) => Background = Drawable.FromResource(resid);
        /// <summary>
        /// Padding is dropped, so it changes no size here; Android keeps it and takes it into
        /// account when measuring and drawing.
        /// </summary>
        public virtual void SetPadding(int left, int top, int right, int bottom) { }
        /// <summary>
        /// Only Right and Bottom are set here, and Left and Top keep whatever the caller put there;
        /// on Android, Left and Top get the scroll offsets and the width and height are added to
        /// them.
        /// </summary>
        public void GetDrawingRect(Rect outRect) { outRect.Right = Width; outRect.Bottom = Height; }
        public void SetMinimumHeight(int minHeight) => _minimumHeight = minHeight;

        /// <summary>The whole screen (the soft keyboard never covers part of it).</summary>
        public void GetWindowVisibleDisplayFrame(Rect outRect)
        {
            outRect.Left = 0; outRect.Top = 0; outRect.Right = Display.DefaultWidth; outRect.Bottom = Display.DefaultHeight;
        }

        private ViewTreeObserver _observer;
        public ViewTreeObserver ViewTreeObserver => RootView == this ? (_observer ??= new ViewTreeObserver()) : RootView.ViewTreeObserver;
        public void StartAnimation(Animation animation)
        {
            Animation = animation;
            if (animation != null) Host.Post(animation.RunToEnd);
        }

        /// <summary>Reads the common XML attributes: id, tag, visibility, enabled, clickable, focusable.</summary>
        private void ApplyAttributes(IAttributeSet attrs)
        {
            if (!(attrs is XmlAttributeSet set)) return;
            var id = set.Get("id");
            if (id != null) Id = Host.Resources.IdFor(id);
            var tag = set.Get("tag");
            if (tag != null) Tag = Host.Resources.Text(tag);
            switch (set.Get("visibility"))
            {
                case "gone": Visibility = ViewStates.Gone; break;
                case "invisible": Visibility = ViewStates.Invisible; break;
            }
            if (set.Get("enabled") == "false") Enabled = false;
            if (set.Get("clickable") is string c) Clickable = c == "true";
            if (set.Get("focusable") == "false") Focusable = false;
            var bg = set.Get("background");
            if (bg != null) Background = Drawable.FromReference(bg);
        }

        /// <summary>The text the device prints for this view (TextView text, image, state...).</summary>
        internal virtual string Describe() => null;

        public override string ToString() => GetType().Name + (Id != -1 ? "#" + (Host.Resources.NameOf(Id) ?? Id.ToString()) : string.Empty);
    }

    public abstract class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        protected ViewGroup(Context context) : base(context) { }
        protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int ChildCount => _children.Count;
        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;
        internal IReadOnlyList<View> Children => _children;

        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        public virtual void AddView(View child) => AddView(child, -1, null);
        public virtual void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);

        internal void AddView(View child, int index, LayoutParams @params)
        {
            if (child == null) throw new Java.Lang.IllegalArgumentException("Cannot add a null child view to a ViewGroup");
            if (child.ParentGroup != null)
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            if (@params != null) child.LayoutParameters = @params;
            else if (child.LayoutParameters == null) child.LayoutParameters = GenerateLayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            child.ParentGroup = this;
            // An index past the last child appends the view here, while Android throws
            // IndexOutOfBoundsException for it.
            if (index < 0 || index > _children.Count) _children.Add(child);
            else _children.Insert(index, child);
        }

        public virtual void RemoveAllViews()
        {
            foreach (var c in _children) c.ParentGroup = null;
            _children.Clear();
        }

        public virtual void RemoveView(View view)
        {
            if (view != null && _children.Remove(view)) view.ParentGroup = null;
        }

        /// <summary>
        /// The room this group gives a child along one axis for match_parent (its own size less the child's margins); a
        /// size of 0 gets none (LinearLayout gives weights their share).
        /// </summary>
        internal virtual int RoomFor(View child, bool horizontal, int spec)
            => spec == LayoutParams.MatchParent ? System.Math.Max(0, LaidOut(horizontal) - Margins(child, horizontal)) : 0;

        internal static int Margins(View child, bool horizontal)
            => child.LayoutParameters is MarginLayoutParams m ? (horizontal ? m.LeftMargin + m.RightMargin : m.TopMargin + m.BottomMargin) : 0;

        /// <summary>What wrap_content gives a group: its largest visible child with its margins.</summary>
        internal override int ContentSize(bool horizontal)
            => Shown.Select(c => c.FixedOrContentSize(horizontal) + Margins(c, horizontal)).DefaultIfEmpty(0).Max();

        /// <summary>The children that take room (not gone).</summary>
        internal IEnumerable<View> Shown => _children.Where(c => c.Visibility != ViewStates.Gone);

        /// <summary>The layout params a child of this group gets (the inflater and AddView use it).</summary>
        internal virtual LayoutParams GenerateLayoutParams(int width, int height) => new MarginLayoutParams(width, height);

        internal override View FindView(Func<View, bool> match)
        {
            if (match(this)) return this;
            foreach (var c in _children.ToList())
            {
                var found = c.FindView(match);
                if (found != null) return found;
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height) { Width = width; Height = height; }

            public int Height { get; set; }
            public int Width { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }

            public int BottomMargin { get; set; }
            public int LeftMargin { get; set; }
            public int RightMargin { get; set; }
            public int TopMargin { get; set; }
        }
    }

    /// <summary>A plain container used for windows' decor and content, and for layout elements the stand-in does not know.</summary>
    internal class FrameContainer : ViewGroup
    {
        public FrameContainer(Context context) : base(context) { }
        public FrameContainer(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper() { }
        protected ContextThemeWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}
