/*
 * Keeps a Bundle in a retained fragment so an activity can pass data across configuration changes.
 * pushData stores or merges the bundle, popData returns it once and clears it, and getInstance
 * finds the fragment by tag or adds one.
 */
using System;
using Android.OS;
using AndroidX.Fragment.App;
using AndroidX.AppCompat.App;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace quavelix.Droid.Helpers
{
    public class SavedInstanceFragment : Fragment
    {
        private Bundle mInstanceBundle = null;
        private static string TAG = "SavedInstanceFragment";

        public SavedInstanceFragment()
        {
            // A retained instance survives configuration changes together with its bundle, but not
            // the process being killed.
            RetainInstance = true;
        }

        public SavedInstanceFragment pushData(Bundle instanceState)
        {
            if (mInstanceBundle == null)
            {
                mInstanceBundle = instanceState;
            }
            else
            {
                // The first bundle is stored as given, and later pushes merge into it, overwriting
                // keys already present.
                mInstanceBundle.PutAll(instanceState);
            }
            return this;
        }

        public Bundle popData()
        {
            var data = mInstanceBundle;
            mInstanceBundle = null;
            return data;
        }

        public static SavedInstanceFragment getInstance(AppCompatActivity activity)
        {
            SavedInstanceFragment fragment =
                activity.SupportFragmentManager.FindFragmentByTag(TAG) as SavedInstanceFragment;

            if (fragment == null)
            {
                // When no fragment exists and the activity is finishing or destroyed, null is
                // returned.
                if (!activity.IsFinishing && !activity.IsDestroyed)
                {
                    fragment = new SavedInstanceFragment();
                    // Replace removes whatever fragment sits in fragmentContainer. Commit is
                    // asynchronous, so the tag lookup does not find the new fragment until the
                    // transaction runs.
                    FragmentTransaction transaction =
                            activity.SupportFragmentManager
                                    .BeginTransaction()
                                    .Replace(Resource.Id.fragmentContainer, fragment, TAG);
                    try
                    {
                        transaction.Commit();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return fragment;
        }
    }
}
