/*
 * Fixes the generic SimpleTouchAdapter to enum-backed items: T is the enum type, each item is an
 * EnumNameModel<T> and the selection is stored as a T, with all touch, dialog and summary
 * behaviour inherited unchanged.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Widget;
using quavelix.Data.SharedModels;

namespace quavelix.Droid.Helpers
{
    public class SimpleEnumNameTouchAdapter<T> : SimpleTouchAdapter<EnumNameModel<T>, T>
        where T: struct
    {
        protected SimpleEnumNameTouchAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public SimpleEnumNameTouchAdapter(Context context) : base(context)
        {
        }

        public SimpleEnumNameTouchAdapter(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
        }

        public SimpleEnumNameTouchAdapter(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public SimpleEnumNameTouchAdapter(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        /// <summary>
        /// Passes everything to the base constructor, which runs the settings callback and writes
        /// the first summary into arrayAdapter.
        /// </summary>
        public SimpleEnumNameTouchAdapter(Activity context, ArrayAdapter<string> arrayAdapter, List<EnumNameModel<T>> items, Action<SimpleTouchAdapter<EnumNameModel<T>, T>.AdapterSettings> settings) : base(context, arrayAdapter, items, settings)
        {
        }

    }
}
