/*
 * A touch listener packaged as a View whose OnTouch always returns false, so it never consumes an
 * event and the view it is attached to keeps handling touches itself; the constructors only pass
 * through to View.
 */
using Android.Content;
using Android.Util;
using Android.Views;

namespace quavelix.Droid.Helpers
{
    public class NoTouchListener: View, View.IOnTouchListener
    {
        public bool OnTouch(View v, MotionEvent e)
        {
            return false;
        }

        public NoTouchListener(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public NoTouchListener(Context context) : base(context)
        {
        }

        public NoTouchListener(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public NoTouchListener(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public NoTouchListener(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }
    }
}
