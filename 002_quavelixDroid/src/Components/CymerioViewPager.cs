/*
 * A ViewPager that swallows IllegalArgumentException thrown by the base touch handling. It logs
 * the message at debug level and reports the event as not handled instead of crashing.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using AndroidX.ViewPager.Widget;

namespace quavelix.Droid.Components
{
    public class CymerioViewPager : ViewPager
    {

        public CymerioViewPager(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public CymerioViewPager(Context context) : base(context)
        {
        }

        public CymerioViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            try
            {
                return base.OnInterceptTouchEvent(ev);
            }
            catch (Java.Lang.IllegalArgumentException exception)
            {
                Log.Debug("InterceptTouchEvent", exception.Message);
            }
            // Returned only after a caught exception, meaning the touch is neither intercepted nor
            // consumed.
            return false;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            try
            {
                return base.OnTouchEvent(e);
            }
            catch (Java.Lang.IllegalArgumentException exception)
            {
                Log.Debug("InterceptTouchEvent", exception.Message);
            }
            // Same fallback as above. The log tag is reused for both methods.
            return false;
        }
    }
}
