// Stand-in for Android.Views.Window, IWindowManager, Display, MotionEvent, GestureDetector and the view enums (Mono.Android).
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    /// <summary>
    /// Imitates the window, display and touch classes: a phone window nests a content frame inside
    /// its decor view, the window manager hands out one fixed display, and a gesture detector turns
    /// a Down and Up pair into a tap or a fling.
    /// </summary>
    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        CenterVertical = 16,
        Center = 17,
        Top = 48,
        Bottom = 80,
    }

    [Flags]
    public enum MetaKeyStates
    {
        None = 0,
        NumLockOn = 2097152,
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    [Flags]
    public enum SoftInput
    {
        AdjustUnspecified = 0,
        AdjustResize = 16,
    }

    public enum WindowFeatures
    {
        NoTitle = 1,
    }

    [Flags]
    public enum WindowManagerFlags
    {
        Fullscreen = 1024,
        TranslucentStatus = 67108864,
        DrawsSystemBarBackgrounds = int.MinValue,
    }

    /// <summary>Global layout listeners of a view tree (the device never lays out, so they are not called).</summary>
    public sealed class ViewTreeObserver : Java.Lang.Object
    {
        public event EventHandler GlobalLayout;
        internal void DispatchGlobalLayout() => GlobalLayout?.Invoke(this, EventArgs.Empty);
    }

    public abstract class Window : Java.Lang.Object
    {
        public abstract View DecorView { get; }
        public virtual void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        public virtual void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
        public virtual void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
        public virtual void SetBackgroundDrawableResource(int resId) { }
        public virtual void SetLayout(int width, int height) { }
        public virtual void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
        internal WindowManagerFlags Flags { get; private set; }
        internal SoftInput SoftInputMode { get; private set; }
    }

    /// <summary>A window: a decor view holding the content frame (android.R.id.content).</summary>
    internal sealed class PhoneWindow : Window
    {
        internal const int ContentId = 0x01020002;
        private readonly FrameContainer _decor;

        public PhoneWindow(Context context)
        {
            _decor = new FrameContainer(context);
            Content = new FrameContainer(context) { Id = ContentId };
            _decor.AddView(Content, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        public override View DecorView => _decor;
        public ViewGroup Content { get; }
    }

    public interface IWindowManager : IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    internal sealed class StandInWindowManager : Java.Lang.Object, IWindowManager
    {
        public static readonly StandInWindowManager Instance = new StandInWindowManager();
        public Display DefaultDisplay { get; } = new Display();
    }

    /// <summary>A 1080x1920 portrait screen at density 1.</summary>
    public class Display : Java.Lang.Object
    {
        internal const int DefaultWidth = 1080;
        internal const int DefaultHeight = 1920;

        internal Display() { }

        /// <summary>
        /// Only the pixel size is filled in here and density is left as it was, unlike Android,
        /// which fills in all the metrics.
        /// </summary>
        public void GetMetrics(DisplayMetrics outMetrics)
        {
            outMetrics.WidthPixels = DefaultWidth;
            outMetrics.HeightPixels = DefaultHeight;
        }

        public void GetRealSize(Point outSize)
        {
            outSize.X = DefaultWidth;
            outSize.Y = DefaultHeight;
        }

        /// <summary>The hidden getRawWidth/getRawHeight reached by reflection on old Android versions.</summary>
        public int getRawWidth() => DefaultWidth;
        public int getRawHeight() => DefaultHeight;
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        private readonly float _x, _y;

        private MotionEvent(long downTime, long eventTime, MotionEventActions action, float x, float y)
        {
            DownTime = downTime; EventTime = eventTime; Action = action; _x = x; _y = y;
        }

        public MotionEventActions Action { get; }
        internal long DownTime { get; }
        internal long EventTime { get; }
        public float GetX() => _x;
        public float GetY() => _y;

        /// <summary>
        /// The meta state is dropped in this stub, while Android's MotionEvent keeps it with the
        /// event.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, MetaKeyStates metaState)
            => new MotionEvent(downTime, eventTime, action, x, y);
    }

    public class GestureDetector : Java.Lang.Object
    {
        public interface IOnGestureListener : IJavaObject
        {
            bool OnDown(MotionEvent e);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
            void OnLongPress(MotionEvent e);
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
            void OnShowPress(MotionEvent e);
            bool OnSingleTapUp(MotionEvent e);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
        {
            public SimpleOnGestureListener() { }
            public virtual bool OnDown(MotionEvent e) => false;
            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
            public virtual void OnLongPress(MotionEvent e) { }
            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;
            public virtual void OnShowPress(MotionEvent e) { }
            public virtual bool OnSingleTapUp(MotionEvent e) => false;
        }

        private readonly IOnGestureListener _listener;
        private MotionEvent _down;

        public GestureDetector(Context context, IOnGestureListener listener) { _listener = listener; }

        /// <summary>Down, then Up: a fling when the finger moved far (more than 100 px), else a single tap.</summary>
        public virtual bool OnTouchEvent(MotionEvent ev)
        {
            switch (ev.Action)
            {
                case MotionEventActions.Down:
                    _down = ev;
                    return _listener.OnDown(ev);
                case MotionEventActions.Up:
                    var down = _down;
                    _down = null;
                    if (down == null) return false;
                    float dx = ev.GetX() - down.GetX(), dy = ev.GetY() - down.GetY();
                    if (System.Math.Abs(dx) > 100 || System.Math.Abs(dy) > 100)
                    {
                        float seconds = System.Math.Max(1, ev.EventTime - down.EventTime) / 1000f;
                        return _listener.OnFling(down, ev, dx / seconds, dy / seconds);
                    }
                    return _listener.OnSingleTapUp(ev);
                // Move gives false here and never reaches OnScroll, and OnShowPress and
                // OnLongPress are never called; Android's detector reports all three and judges a
                // fling by velocity, not by the 100 px distance above.
                default:
                    return false;
            }
        }
    }
}
