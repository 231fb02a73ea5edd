/*
 * Turns fling gestures on a view into swipe callbacks for left, right, up and down. The Context
 * constructor wraps the given actions in a GestureListener inside a GestureDetector, and OnTouch
 * feeds each touch event to that detector. The listener's OnFling picks the dominant axis and
 * calls the matching action when both distance and speed pass their thresholds.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Java.Lang;
using Math = Java.Lang.Math;

namespace quavelix.Droid.Helpers
{
    public class OnSwipeTouchListener : View, View.IOnTouchListener
    {
        GestureDetector gestureDetector;

        protected OnSwipeTouchListener(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public OnSwipeTouchListener(Context context, Action onSwipeLeft = null, Action onSwipeRight = null, Action onSwipeTop = null, Action onSwipeBottom = null) : base(context)
        {
            // Only this constructor builds the detector that OnTouch passes events to.
            gestureDetector = new GestureDetector(context, new GestureListener()
            {
                OnSwipeRight = onSwipeRight,
                OnSwipeBottom = onSwipeBottom,
                OnSwipeTop = onSwipeTop,
                OnSwipeLeft = onSwipeLeft
            });
        }

        public OnSwipeTouchListener(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public OnSwipeTouchListener(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public OnSwipeTouchListener(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            // The detector's result decides whether the touch is consumed; it is true for the
            // initial down event because OnDown returns true.
            return gestureDetector.OnTouchEvent(e);
        }

        public class GestureListener : GestureDetector.SimpleOnGestureListener
        {
            public Action OnSwipeRight;
            public Action OnSwipeLeft;
            public Action OnSwipeBottom;
            public Action OnSwipeTop;

            /// <summary>
            /// A fling must move more than this many pixels between the down and up events on its
            /// main axis, at more than this many pixels per second.
            /// </summary>
            private const int SWIPE_THRESHOLD = 100;
            private const int SWIPE_VELOCITY_THRESHOLD = 100;

            /// <summary>
            /// Returning true on down lets OnTouch claim the gesture, so the later move and up
            /// events, and with them OnFling, reach the detector.
            /// </summary>
            public override bool OnDown(MotionEvent e)
            {
                return true;
            }

            public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
            {
                bool result = false;
                try
                {
                    // A missing start or end event yields no swipe.
                    if (e1 == null || e2 == null) return false;

                    var diffY = e2.GetY() - e1.GetY();
                    var diffX = e2.GetX() - e1.GetX();

                    // The axis with the larger movement wins, and a tie goes to the vertical
                    // branch. Example: diffX 150, diffY -40 and velocityX 300 pass both thresholds
                    // of 100, and the positive diffX calls OnSwipeRight.
                    if (Math.Abs(diffX) > Math.Abs(diffY))
                    {
                        if (Math.Abs(diffX) > SWIPE_THRESHOLD && Math.Abs(velocityX) > SWIPE_VELOCITY_THRESHOLD)
                        {
                            if (diffX > 0)
                            {
                                OnSwipeRight?.Invoke();
                            }
                            else
                            {
                                OnSwipeLeft?.Invoke();
                            }
                            // A horizontal fling counts as handled even when no action is set for
                            // that direction, while a vertical one counts only when its action
                            // exists.
                            result = true;
                        }
                    }
                    else if (Math.Abs(diffY) > SWIPE_THRESHOLD && Math.Abs(velocityY) > SWIPE_VELOCITY_THRESHOLD)
                    {
                        if (diffY > 0)
                        {
                            if (OnSwipeBottom != null)
                            {
                                OnSwipeBottom?.Invoke();
                                result = true;
                            }
                        }
                        else
                        {
                            if (OnSwipeTop != null)
                            {
                                OnSwipeTop?.Invoke();
                                result = true;
                            }
                        }
                    }
                }
                catch (Java.Lang.Exception ex)
                {
                    // Only Java exceptions are caught, and they are recorded as a Crashlytics key;
                    // .NET exceptions thrown by the callbacks propagate.
                    Crashlytics.Crashlytics.SetString("GestureListener-OnFling issue", ex.Message.ToString());
                }
                return result;
            }
        }
    }
}
