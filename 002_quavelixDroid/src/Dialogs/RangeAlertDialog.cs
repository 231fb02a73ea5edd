/*
 * An AppCompat AlertDialog subclass that adds no behaviour. Each constructor passes its arguments
 * straight to the matching base constructor, including the JNI handle constructor the Android
 * runtime uses.
 */
using System;
using AndroidX.AppCompat.App;
using Android.Content;
using Android.Runtime;

namespace quavelix.Droid.Dialogs
{
    public class RangeAlertDialog : AlertDialog
    {
        public RangeAlertDialog(Context context, bool cancelable, EventHandler cancelHandler) : base(context, cancelable, cancelHandler)
        {
        }

        public RangeAlertDialog(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public RangeAlertDialog(Context context, bool cancelable, IDialogInterfaceOnCancelListener cancelListener) : base(context, cancelable, cancelListener)
        {
        }

        public RangeAlertDialog(Context context, int theme) : base(context, theme)
        {
        }

        public RangeAlertDialog(Context context) : base(context)
        {
        }
    }
}
