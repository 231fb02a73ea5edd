/*
 * Writes a target object's instance state into a Bundle and reads it back; the restore bundle is
 * not marked NonNull.
 */
using Android.OS;
using Java.Lang;

namespace quavelix.Droid.Components.Bridge
{
    public interface SavedStateHandler
    {
        void saveInstanceState([AndroidX.Annotations.NonNull] Object target, [AndroidX.Annotations.NonNull] Bundle state);
        void restoreInstanceState([AndroidX.Annotations.NonNull] Object target, Bundle state);
    }
}
