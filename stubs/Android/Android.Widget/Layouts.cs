// Stand-in for Android.Widget layouts and simple widgets (Mono.Android): LinearLayout, TableLayout, TableRow,
// RelativeLayout, FrameLayout, ScrollView, ImageView, ImageButton, Toast and the widget enums.
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidStandIn;

namespace Android.Widget
{
    /// <summary>
    /// Imitates the layout and simple widget classes: the layouts keep only their orientation and
    /// layout params, with LinearLayout sizing weighted children, and Toast records its text in
    /// Host.Toasts for the device to list.
    /// </summary>
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public enum LayoutRules
    {
        AlignParentTop = 10,
        CenterInParent = 13,
        CenterHorizontal = 14,
    }

    public enum ScrollState
    {
        Idle = 0,
        TouchScroll = 1,
        Fling = 2,
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class LinearLayout : ViewGroup
    {
        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public GravityFlags Gravity { get; set; }
            public float Weight { get; set; }
        }

        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs is XmlAttributeSet set && set.Get("orientation") == "vertical") Orientation = Orientation.Vertical;
        }

        public Orientation Orientation { get; set; }
        /// <summary>
        /// Gravity is ignored here, as in RelativeLayout below, while Android's layouts use it to
        /// place their children.
        /// </summary>
        public void SetGravity(GravityFlags gravity) { }

        internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height) => new LayoutParams(width, height);

        /// <summary>A child of size 0 with a weight along the orientation gets its weight's share of this layout.</summary>
        internal override int RoomFor(View child, bool horizontal, int spec)
        {
            if (spec != 0 || horizontal != (Orientation == Orientation.Horizontal) || !(child.LayoutParameters is LayoutParams lp) || lp.Weight <= 0)
                return base.RoomFor(child, horizontal, spec);
            var weights = Shown.Sum(c => (c.LayoutParameters as LayoutParams)?.Weight ?? 0);
            return Math.Max(0, (int)(LaidOut(horizontal) * lp.Weight / Math.Max(weights, lp.Weight)) - Margins(child, horizontal));
        }

        /// <summary>wrap_content along the orientation: the children one after another.</summary>
        internal override int ContentSize(bool horizontal)
            => horizontal != (Orientation == Orientation.Horizontal) ? base.ContentSize(horizontal)
                : Shown.Sum(c => c.FixedOrContentSize(horizontal) + Margins(c, horizontal));
    }

    public class TableLayout : LinearLayout
    {
        public TableLayout(Context context) : base(context) { Orientation = Orientation.Vertical; }
        public TableLayout(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = Orientation.Vertical; }
    }

    public class TableRow : LinearLayout
    {
        public new class LayoutParams : LinearLayout.LayoutParams
        {
            public LayoutParams(int column) : base(MatchParent, WrapContent) { Column = column; }
            public LayoutParams(int w, int h) : base(w, h) { }
            public LayoutParams(int w, int h, float initWeight) : base(w, h) { Weight = initWeight; }
            internal int Column { get; }
        }

        public TableRow(Context context) : base(context) { }
        public TableRow(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height) => new LayoutParams(width, height);
    }

    public class RelativeLayout : ViewGroup
    {
        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            private readonly System.Collections.Generic.Dictionary<LayoutRules, int> _rules = new System.Collections.Generic.Dictionary<LayoutRules, int>();
            public LayoutParams(int w, int h) : base(w, h) { }
            /// <summary>
            /// Rules are only recorded and never move a child, unlike Android's RelativeLayout,
            /// which positions children by them.
            /// </summary>
            public virtual void AddRule(LayoutRules verb, int subject) => _rules[verb] = subject;
        }

        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public void SetGravity(GravityFlags gravity) { }

        internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height) => new LayoutParams(width, height);
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>
        /// Does nothing here, whereas Android's ScrollView scrolls its content to the offset.
        /// </summary>
        public void ScrollTo(int x, int y) { }
    }

    public class ImageView : View
    {
        public sealed class ScaleType : Java.Lang.Object
        {
            private readonly string _name;
            private ScaleType(string name) { _name = name; }
            public static ScaleType CenterCrop { get; } = new ScaleType("CENTER_CROP");
            public static ScaleType CenterInside { get; } = new ScaleType("CENTER_INSIDE");
            public static ScaleType FitCenter { get; } = new ScaleType("FIT_CENTER");
            public override string ToString() => _name;
        }

        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs is XmlAttributeSet set && set.Get("src") is string src) ImageDescription = ResourceTable.Parse(src).Name ?? src;
        }

        /// <summary>The image URL given to Picasso or UrlImageViewHelper, if any.</summary>
        internal string ImageUrl { get; set; }

        public virtual void SetAdjustViewBounds(bool adjustViewBounds) { }
        public virtual void SetImageBitmap(Bitmap bm) { ImageUrl = null; ImageDescription = bm == null ? null : "bitmap " + bm.Width + "x" + bm.Height; }
        public virtual void SetImageDrawable(Drawable drawable) { ImageUrl = null; ImageDescription = drawable?.ToString(); }
        public virtual void SetImageResource(int resId) { ImageUrl = null; ImageDescription = Host.Resources.NameOf(resId); }
        public void SetScaleType(ScaleType scaleType) { }

        internal override string Describe() => ImageUrl != null ? "image " + ImageUrl : ImageDescription != null ? "image " + ImageDescription : null;
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ShareActionProvider : Java.Lang.Object
    {
    }

    public class Toast : Java.Lang.Object
    {
        private readonly string _text;
        private Toast(string text) { _text = text; }

        /// <summary>
        /// Context and duration are ignored, and Show only records the text, where Android puts the
        /// toast on screen for that time.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public virtual void SetGravity(GravityFlags gravity, int xOffset, int yOffset) { }

        /// <summary>Listed on the device's next screen print.</summary>
        public virtual void Show()
        {
            lock (Host.Toasts) Host.Toasts.Add(_text);
        }
    }
}
