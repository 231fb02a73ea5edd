/*
 * A static front for one shared BridgeDelegate. Callers must call initialize with a context and a
 * SavedStateHandler first. After that, clear, restoreInstanceState and saveInstanceState forward
 * to the delegate.
 */
using System;
using Android.Content;
using Android.OS;
using AndroidX.Annotations;

namespace quavelix.Droid.Components.Bridge
{
    public sealed class Bridge
    {
        // The singleton delegate object for all bridge operations.
        private static BridgeDelegate sDelegate;

        /// <summary>
        /// Guards every forwarding method except clearAll. Calling one before initialize throws
        /// IllegalStateException.
        /// </summary>
        private static void checkInitialization()
        {
            if (sDelegate == null)
            {
                throw new Java.Lang.IllegalStateException("You must first call initialize before calling any other methods");
            }
        }

        public static void clear([NonNull] Java.Lang.Object target)
        {
            checkInitialization();
            sDelegate.clear(target);
        }

        public static void clearAll([NonNull] Context context)
        {
            // Works before initialize by building a throwaway delegate with a no-op handler. That
            // constructor also registers lifecycle callbacks on the application.
            var bridgeDelegate = sDelegate ?? new BridgeDelegate(context, new NoOpSavedStateHandler());
            bridgeDelegate.clearAll();
        }
        

        public static void initialize([NonNull] Context context, [NonNull] SavedStateHandler savedStateHandler)
        {
            // Each call replaces the shared delegate, and with it the in-memory maps of the
            // previous one.
            sDelegate = new BridgeDelegate(context, savedStateHandler);
        }

        public static void restoreInstanceState([NonNull] Java.Lang.Object target, Bundle state)
        {
            checkInitialization();
            sDelegate.restoreInstanceState(target, state);
        }

        public static void saveInstanceState([NonNull] Java.Lang.Object target, [NonNull] Bundle state)
        {
            checkInitialization();
            sDelegate.saveInstanceState(target, state);
        }
    }
}
