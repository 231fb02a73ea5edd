/*
 * Keeps per-object saved state outside the Bundle the system passes in. Only a generated UUID goes
 * into that Bundle. The real data goes into an in-memory map and into private SharedPreferences as
 * a Base64 string of a marshalled Parcel. saveInstanceState assigns the UUID, asks the
 * SavedStateHandler to fill a fresh Bundle, and stores it. restoreInstanceState finds the UUID,
 * loads the Bundle from memory or disk, hands it back to the handler, then deletes it.
 * Application-wide lifecycle callbacks decide when stored data may be wiped or cleared.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Annotations;
using quavelix.Droid.Components.LiveFrontBridge.Wrapper;

namespace quavelix.Droid.Components.Bridge
{
    public class BridgeDelegate : Java.Lang.Object
    {
        private static string TAG = nameof(BridgeDelegate);

        /// <summary>
        /// A Java format string; "%s" is filled with the UUID, giving the SharedPreferences key of
        /// the encoded Bundle.
        /// </summary>
        private static string KEY_BUNDLE = "bundle_%s";

        /// <summary>
        /// Filled with the target's Java class name, giving the key under which the UUID is put
        /// into the system Bundle.
        /// </summary>
        private static string KEY_UUID = "uuid_%s";

        private SavedStateHandler mSavedStateHandler;
        private ISharedPreferences mSharedPreferences;
        /// <summary>
        /// Becomes true on any activity creation. It is reset to the finishing state on each
        /// destroy, so clear is ignored after a destroy that is not finishing, such as a
        /// configuration change.
        /// </summary>
        private bool mIsClearAllowed = false;
        /// <summary>
        /// Only the first activity created after this delegate exists may wipe stored data.
        /// </summary>
        private bool mIsFirstCreateCall = true;
        private Dictionary<string, Bundle> mUuidBundleMap = new Dictionary<string, Bundle>();
        private Dictionary<Java.Lang.Object, string> mObjectUuidMap = new Dictionary<Java.Lang.Object, string>();

        public BridgeDelegate([NonNull] Context context, [NonNull] SavedStateHandler savedStateHandler)
        {
            this.mSharedPreferences = context.GetSharedPreferences(TAG, FileCreationMode.Private);
            this.mSavedStateHandler = savedStateHandler;
            registerForLifecycleEvents(context);
        }

        public void clear([NonNull] Java.Lang.Object target)
        {
            // At process recreation from save instance state we might end up having 
            // onDestroy being called before onCreate. To ignore this we'll check 
            // to see if we allowed to clear. If the activity has been detroyed 
            // intentionally this flag will be set to true in registerForLifecycleEvents()
            if (!mIsClearAllowed)
            {
                return;
            }
            // A missing target leaves uuid null and returns with nothing removed from memory or
            // disk.
            mObjectUuidMap.TryGetValue(target, out var uuid);
            mObjectUuidMap.Remove(target);
            if (uuid == null)
            {
                return;
            }
            clearDataForUuid(uuid);
        }

        public void clearAll()
        {
            mUuidBundleMap.Clear();
            mObjectUuidMap.Clear();
            mSharedPreferences.Edit().Clear().Apply();
        }
        
        private void clearDataForUuid([NonNull] string uuid)
        {
            mUuidBundleMap.Remove(uuid);
            clearDataFromDisk(uuid);
        }
        
        private void clearDataFromDisk([NonNull] string uuid)
        {
            mSharedPreferences.Edit().Remove(getKeyForEncodedBundle(uuid)).Apply();
        }

        private string getKeyForEncodedBundle([NonNull] string uuid)
        {
            return Java.Lang.String.Format(KEY_BUNDLE, uuid);
        }

        /// <summary>
        /// For a target whose Java class name is a.b.MainActivity, this gives
        /// "uuid_a.b.MainActivity". Two targets of the same class therefore use the same key in one
        /// Bundle.
        /// </summary>
        private string getKeyForUuid([NonNull] Java.Lang.Object target)
        {
            return Java.Lang.String.Format(KEY_UUID, target.Class.Name);
        }
        
        private Bundle readFromDisk([NonNull] string uuid)
        {
            string encodedString = mSharedPreferences.GetString(getKeyForEncodedBundle(uuid), null);
            if (encodedString == null)
            {
                return null;
            }

            // Reverses writeToDisk: Base64 decode, unmarshall into a Parcel, rewind to position 0,
            // then read the Bundle with this class's class loader.
            byte[] marshallBytes = Java.Util.Base64.GetDecoder().Decode(encodedString);

            Parcel p = Parcel.Obtain();
            p.Unmarshall(marshallBytes, 0, marshallBytes.Length);
            p.SetDataPosition(0);
            Bundle bundle = p.ReadBundle(Class.ClassLoader);
            p.Recycle();

            return bundle;
        }

        [Android.Annotation.SuppressLint(Value = new[] { "NewApi" })]
        private void registerForLifecycleEvents([NonNull] Context context)
        {
            ((Application)context.ApplicationContext).RegisterActivityLifecycleCallbacks(new ActivityLifecycleCallbacksAdapter
            {
                OnCreated = (activity, savedInstanceState) =>
                {
                    // Any creation re-enables clear, even when the code below returns early.
                    mIsClearAllowed = true;
                    if (!mIsFirstCreateCall)
                    {
                        return;
                    }
                    mIsFirstCreateCall = false;
                    // No saved state on the first creation means nothing can be restored, so all
                    // persisted bundles are dropped.
                    if (savedInstanceState == null)
                    {
                        // an activity is first created and no saved state
                        // the process has been either killed and recreated
                        // or it was terminated by pressing back
                        mSharedPreferences.Edit().Clear().Apply();
                    }
                },
                OnDestroyed = activity =>
                {
                    // the activity either being destroyed by user press back
                    // or destroyed because of configuration change
                    mIsClearAllowed = activity.IsFinishing;
                }
            });
        }

        public void restoreInstanceState([NonNull] Java.Lang.Object target, Bundle state)
        {
            if (state == null)
            {
                return;
            }
            string uuid = null;
            // Prefers the UUID already known in memory. Otherwise it reads it from the Bundle,
            // which is needed after the process was recreated and the maps are empty.
            if (!mObjectUuidMap.ContainsKey(target) || !mObjectUuidMap.TryGetValue(target, out uuid))
            {
                uuid = state.GetString(getKeyForUuid(target), null);
            }
            if (uuid == null)
            {
                return;
            }
            mObjectUuidMap[target] = uuid;

            Bundle bundle = null;
            // Falls back to disk when memory has no Bundle for the UUID, for example after process
            // death.
            if (!mUuidBundleMap.ContainsKey(uuid) || !mUuidBundleMap.TryGetValue(uuid, out bundle))
            {
                bundle = readFromDisk(uuid);
            }
            if (bundle == null)
            {
                return;
            }

            // Bitmaps that were wrapped before persisting are put back as plain Bitmaps before the
            // handler sees them.
            WrapperUtils.unwrapOptimizedObjects(bundle);
            mSavedStateHandler.restoreInstanceState(target, bundle);
            // Each stored Bundle is delivered once. Memory and disk copies are removed after
            // restoring, and the UUID mapping is kept.
            clearDataForUuid(uuid);
        }

        public void saveInstanceState([NonNull] Java.Lang.Object target, [NonNull] Bundle state)
        {
            string uuid = null;
            mObjectUuidMap.TryGetValue(target, out uuid);
            if (uuid == null)
            {
                // A target keeps the same UUID across repeated saves, so later saves overwrite
                // earlier data.
                uuid = Java.Util.UUID.RandomUUID().ToString();
                mObjectUuidMap[target] = uuid;
            }
            // The UUID is written even when the handler adds nothing. In that case any Bundle
            // stored earlier for this UUID is left as it was.
            state.PutString(getKeyForUuid(target), uuid);

            Bundle bundle = new Bundle();
            mSavedStateHandler.saveInstanceState(target, bundle);
            if (bundle.IsEmpty)
            {
                return;
            }
            WrapperUtils.wrapOptimizedObjects(bundle);
            mUuidBundleMap[uuid] = bundle;
            writeToDisk(uuid, bundle);
        }

        /// <summary>
        /// Marshalls the Bundle through a Parcel, Base64-encodes the bytes, and stores them
        /// asynchronously with Apply under "bundle_&lt;uuid&gt;".
        /// </summary>
        private void writeToDisk([NonNull] string uuid, [NonNull] Bundle bundle)
        {
            Parcel p = Parcel.Obtain();
            p.WriteBundle(bundle);
            var encodedByteString = Java.Util.Base64.GetEncoder().EncodeToString(p.Marshall());
            mSharedPreferences.Edit().PutString(getKeyForEncodedBundle(uuid), encodedByteString).Apply();
            p.Recycle();
        }

    }
}
