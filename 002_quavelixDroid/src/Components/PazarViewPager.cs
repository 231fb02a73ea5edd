using System;
using Android.Content;
using Android.Util;

namespace quavelix.Droid.Components
{
    /// <summary>
    /// The pager of the ad pages and image galleries; it keeps CymerioViewPager's guard against
    /// the zoom gestures' touch exceptions.
    /// </summary>
    public class PazarViewPager : CymerioViewPager
    {
        public PazarViewPager(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public PazarViewPager(Context context) : base(context)
        {
        }

        public PazarViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
