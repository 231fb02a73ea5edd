/*
 * Shows a list of ad properties as name and value rows in a RecyclerView. SetProps replaces the
 * list and asks for a full rebind, and each holder keeps its two text views so that binding only
 * copies the two strings into them.
 */
using System.Collections.Generic;
using Android.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using quavelix.Data.Queries;


using System;

namespace quavelix.Droid.Helpers {
    internal class AdDetailsPropertiesAdapter : RecyclerView.Adapter {

        public Activity Context;

        /// <summary>
        /// Runtime constructor used when a managed wrapper is made for an existing Java object; it
        /// leaves Context unset.
        /// </summary>
        public AdDetailsPropertiesAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) {}

        public AdDetailsPropertiesAdapter() { }

        public AdDetailsPropertiesAdapter(Activity context) {
            Context = context;
        }

        public void SetProps(List<GetAdIndexQuery.AdDetailContainer.AdDetailModel.AdPropertyVm> props) {
            Props = props;
            // Every row is rebound because the whole list may differ from the previous one.
            NotifyDataSetChanged();
        }

        private List<GetAdIndexQuery.AdDetailContainer.AdDetailModel.AdPropertyVm> Props;

        /// <summary>
        /// Reports zero rows until SetProps has supplied a list, so binding never runs against a
        /// null list.
        /// </summary>
        public override int ItemCount => Props?.Count ?? 0;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) {
            var vh = holder as AdDetailViewHolder;
            var prop = Props[position];
            vh.TxtPropertyName.Text = prop.PropertyName;
            vh.TxtValue.Text = prop.Value;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(Android.Views.ViewGroup parent, int viewType) {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.layout_ad_detail_property, parent, false);
            return new AdDetailViewHolder(Context, view);
        }

        public class AdDetailViewHolder: RecyclerView.ViewHolder  {
            public TextView TxtPropertyName;
            public TextView TxtValue;

            public AdDetailViewHolder(Activity context, View itemView) : base(itemView) {
                TxtPropertyName = itemView.FindViewById<TextView>(Resource.Id.txtPropertyName);
                TxtValue = itemView.FindViewById<TextView>(Resource.Id.txtValue);
            }
        }
    }
}
