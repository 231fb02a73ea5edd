/*
 * Carries a drawer's view, slide offset and new state to event handlers.
 */
using System;
using Android.Views;

namespace quavelix.Droid.Helpers
{
    public class ActionBarDrawerEventArgs : EventArgs
    {
        public View DrawerView { get; set; }

        public float SlideOffset { get; set; }

        public int NewState { get; set; }
    }
}
