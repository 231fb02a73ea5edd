/*
 * A SavedStateHandler that neither writes nor reads anything, so bridge calls complete without
 * touching state.
 */
using Android.OS;
using AndroidX.Annotations;

namespace quavelix.Droid.Components.Bridge
{
    public class NoOpSavedStateHandler : SavedStateHandler
    {
        public virtual void saveInstanceState([NonNull] Java.Lang.Object target, [NonNull] Bundle state)
        {
        }

        public virtual void restoreInstanceState([NonNull] Java.Lang.Object target, Bundle state)
        {
        }
    }
}
