/*
 * Holds the views of one category-property row in a RecyclerView. The title and three spinners are
 * looked up in ItemView on first access and cached in private fields. CurrentProperty and
 * PropItems are set from outside to carry the row's data. The constructor passes only itemView to
 * the base and does not keep the activity.
 */
using System;
using Android.App;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Android.Widget;
using quavelix.Data.Queries;
using quavelix.Data.Res;
using quavelix.Data.SharedModels;

namespace quavelix.Droid.Helpers
{
    public class CategoryFilterPropertyViewHolder : RecyclerView.ViewHolder
    {
        private TextView _categoryPropertyTitle;
        private enum SelectType : int
        {
            Single
        }

        private Spinner _propSingleSpinner;
        private Spinner _propFromToSpinner;
        private Spinner _propCheckboxesSpinner;

        /// <summary>
        /// The null-coalescing assignment runs FindViewById once and then reuses the cached view.
        /// If the id is absent, null is cached, so the lookup is repeated on every access.
        /// </summary>
        public TextView CategoryPropertyTitle => _categoryPropertyTitle ?? (_categoryPropertyTitle = ItemView.FindViewById<TextView>(Resource.Id.CategoryPropertyTitle));
        public Spinner propSingleSpinner => _propSingleSpinner ?? (_propSingleSpinner = ItemView.FindViewById<Spinner>(Resource.Id.propSingleSpinner));
        public Spinner propFromToSpinner => _propFromToSpinner ?? (_propFromToSpinner = ItemView.FindViewById<Spinner>(Resource.Id.propFromToSpinner));
        public Spinner propCheckboxesSpinner => _propCheckboxesSpinner ?? (_propCheckboxesSpinner = ItemView.FindViewById<Spinner>(Resource.Id.propCheckboxesSpinner));

        public GetPropertiesListByCategoryQuery.Response CurrentProperty;
        public DropDownExSelectListItem[] PropItems { get; set; }

        public CategoryFilterPropertyViewHolder(Activity context, View itemView) : base(itemView)
        {
        }
    }
}
