/*
 * Slides a view in or out from above by animating its top margin between zero and minus its
 * height, writing the layout params back on every frame. The constructors that take no view leave
 * the layout params null, so ApplyTransformation then moves nothing.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;

namespace quavelix.Droid.Animations
{
    public class TopMarginAnimation : Animation
    {
        readonly View _animObject;
        readonly bool _show;
        readonly ViewGroup.MarginLayoutParams _layoutParams;

        public TopMarginAnimation(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public TopMarginAnimation() { }

        public TopMarginAnimation(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public TopMarginAnimation(View animObject,  bool show)
        {
            _animObject = animObject;
            _show = show;
            _layoutParams = _animObject.LayoutParameters as ViewGroup.MarginLayoutParams;
        }

        protected override void ApplyTransformation(float interpolatedTime, Transformation t)
        {
            if (_layoutParams != null)
            {
                // A fixed positive layout height is used as is; wrap or match values (zero or
                // negative) fall back to the measured height.
                var hiddenHeight =  -1 * (_layoutParams.Height > 0 ? _layoutParams.Height : _animObject.Height);
                // Showing runs the margin from minus the height up to 0, and hiding runs it from 0
                // down; e.g. height 120 at time 0.25 gives -90 when showing and -30 when hiding.
                _layoutParams.TopMargin = (int)(hiddenHeight * (_show ? (1 - interpolatedTime) : interpolatedTime));
                _animObject.LayoutParameters = _layoutParams;
            }
        }
    }
}
