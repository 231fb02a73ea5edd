/*
 * Runs a worker thread that writes a debug log line, and guards it with a flag so that one service
 * instance starts it at most once. OnCreate builds the thread. OnStartCommand starts it while
 * isRunning is false and asks Android to keep the service sticky. OnDestroy clears the flag.
 * Binding is not offered.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Widget;
using quavelix.Data.Extensions;

namespace quavelix.Droid
{
    [Service(Exported = true)]
    public class BackgroundService : Service
    {
        const string TAG = "cymerio.live";
        bool isRunning;
        Context context;
        System.Threading.Thread thread;

        public override void OnCreate()
        {
            base.OnCreate();
            context = this;
            isRunning = false;
            // The thread is only created here. OnStartCommand starts it, and a Thread object can
            // be started only once.
            thread = new System.Threading.Thread(myTask);

        }

        public async void myTask()
        {

            try
            {
                await TaskExt.RunSafe(async () => runmessage()).ConfigureAwait(false);

            }
            catch (Exception exception)
            {
                Toast.MakeText(this, "Latitude and Longitude is null." + exception.Message, ToastLength.Long).Show();
            }
        }

        private async Task runmessage()
        {          
            Log.Debug(TAG, "SMS Services is Running");
        }

        public override void OnDestroy()
        {
            isRunning = false;
        }

        public override IBinder OnBind(Intent intent)
        {
            // Returning null refuses binding, so the service runs only through StartService.
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            try
            {
                // The flag stops repeated start commands from calling Start on the same thread a
                // second time.
                if (!isRunning)
                {
                    isRunning = true;
                    thread.Start();
                }
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, "Error occurred StartCommandResult" + ex.Message, ToastLength.Long).Show();
            }

            // Sticky asks Android to recreate the service after it kills it for memory.
            return StartCommandResult.Sticky;
        }
    }
}
