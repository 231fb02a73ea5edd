/*
 * An item touch listener packaged as a View that blocks all touches on a RecyclerView.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using AndroidX.RecyclerView.Widget;


namespace quavelix.Droid.Helpers
{
    public class SkipTouchListener: View, RecyclerView.IOnItemTouchListener
    {
        public SkipTouchListener(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public SkipTouchListener(Context context) : base(context)
        {
        }

        public SkipTouchListener(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public SkipTouchListener(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public SkipTouchListener(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        public bool OnInterceptTouchEvent(RecyclerView recyclerView, MotionEvent @event)
        {
            // Intercepting every event makes the RecyclerView route the whole gesture to
            // OnTouchEvent below, not to its children or its own scrolling. Because OnTouchEvent
            // is empty, taps and scrolls on the list do nothing while this listener is attached.
            return true;
        }

        public void OnRequestDisallowInterceptTouchEvent(bool disallow)
        {
        }

        public void OnTouchEvent(RecyclerView recyclerView, MotionEvent @event)
        {
        }
    }
}
