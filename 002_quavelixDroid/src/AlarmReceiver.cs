/*
 * Starts BackgroundService when the device finishes booting, using the boot-completed broadcast
 * filter declared on the receiver.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Widget;
using quavelix.Data.Extensions;

namespace quavelix.Droid
{
    [BroadcastReceiver(Enabled = true)]
    [IntentFilter(new[] { "android.intent.action.BOOT_COMPLETED" })]
    public class AlarmReceiver : BroadcastReceiver
    {
        const string TAG = "cymerio.live";
        public override void OnReceive(Context context, Intent intent)
        {

            // Any exception from starting the service is caught and dropped, so a failed start
            // leaves no trace and the receiver still returns normally.
            try
            {
                var serviceIntent = new Intent(context, typeof(BackgroundService));
                if (serviceIntent != null)
                {
                    context.StartService(serviceIntent);
                }

            }
            catch (Exception)
            {
            }
        }
    }
}
