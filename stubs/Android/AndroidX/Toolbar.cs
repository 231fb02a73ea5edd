// Stand-in for AndroidX.AppCompat.Widget.Toolbar (Xamarin.AndroidX.AppCompat), as MainActivity uses it: a title and a
// navigation button; set as the activity's action bar, its title is what the device prints as the screen title.
using System;
using Android.Content;
using Android.Util;
using Android.Views;

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string Title { get; set; }

        public event EventHandler<NavigationClickEventArgs> NavigationClick;

        public class NavigationClickEventArgs : EventArgs
        {
            public NavigationClickEventArgs(View view) { View = view; }
            public View View { get; }
        }

        /// <summary>The device's tap on the navigation (hamburger) button.</summary>
        internal void PerformNavigationClick() => NavigationClick?.Invoke(this, new NavigationClickEventArgs(this));

        internal override string Describe() => Title;
    }
}
