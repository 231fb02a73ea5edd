/*
 * Fixes SimpleTouchIconAdapter to EnumValueModel<T, IconText> items keyed by an enum value of type
 * T, so dialog rows and summary carry icons; all behaviour is inherited.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using quavelix.Data.Bindings;
using quavelix.Data.SharedModels;
using Color = Android.Graphics.Color;

namespace quavelix.Droid.Helpers
{
    public class SimpleEnumValueTouchAdapter<T> : SimpleTouchIconAdapter<EnumValueModel<T, IconText>, T>
        where T: struct
    {
        public SimpleEnumValueTouchAdapter(Activity context, ArrayAdapter<IconText> arrayAdapter, List<EnumValueModel<T, IconText>> items, Action<SimpleTouchIconAdapter<EnumValueModel<T, IconText>, T>.AdapterSettings> settings)
            : base(context, arrayAdapter, items, settings)
        {

        }
    }
}
