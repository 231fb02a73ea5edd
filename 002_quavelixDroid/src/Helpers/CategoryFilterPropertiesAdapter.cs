/*
 * Builds the category filter, with one row per search property turned into a single-choice,
 * from/to range or multi-choice picker depending on its display type. Picks are written straight
 * back as Selected flags on the property's item lists, and GetProps later reads those flags to
 * collect the chosen values as plain strings. Rows appear only after SetProperties is called.
 * Rebinding a recycled row replaces its spinner adapter and touch listener so that the row follows
 * the new property.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Runtime;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using quavelix.Data.Extensions;
using quavelix.Data.Queries;
using quavelix.Data.SharedModels;


using System;
using quavelix.Data.Enums;

namespace quavelix.Droid.Helpers {

    public class CategoryFilterPropertiesAdapter : RecyclerView.Adapter {

        public CategoryFilterPropertiesAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public CategoryFilterPropertiesAdapter() { }

        /// <summary>
        /// Walks the properties in list order and takes at most one selected value from ItemsFrom,
        /// at most one from ItemsTo and every selected value from Items, skipping null values. For
        /// example, a range property with 2010 picked as from and 2015 as to yields ["2010",
        /// "2015"]. With no properties set, the result is an empty array.
        /// </summary>
        public string[] GetProps() {
            var words = new List<string>();
            if (Properties != null) {
                foreach (var prop in Properties) {
                    string value;
                    value = prop.ItemsFrom.FirstOrDefault(r=>r.Selected)?.Value;
                    if (value != null) words.Add(value);
                    value = prop.ItemsTo.FirstOrDefault(r=>r.Selected)?.Value;
                    if (value != null) words.Add(value);
                    foreach (var item in prop.Items.Where(r => r.Selected)) {
                        value = item?.Value;
                        if (value != null) words.Add(value);
                    }
                }
            }
            return words.ToArray();
        }
        public CategoryFilterPropertiesAdapter(Activity context) {
            Context = context;
        }

        /// <summary>
        /// The filtered result is a new list, so the caller's list is not changed; a null argument
        /// makes Where throw.
        /// </summary>
        public void SetProperties(List<GetPropertiesListByCategoryQuery.Response> properties) {
            // None properties are dropped here, so the None case in binding is not
            // reached through this method.
            Properties = properties.Where(r => r.DisplayType != DisplaySearchTypeEnum.None).ToList();
            NotifyDataSetChanged();
        }

        public Activity Context { get; set; }
        private List<GetPropertiesListByCategoryQuery.Response> Properties;

        /// <summary>
        /// Stays at zero until SetProperties runs.
        /// </summary>
        public override int ItemCount => Properties?.Count ?? 0;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) {
            var vh = holder as CategoryFilterPropertyViewHolder;
            var property = Properties[position];

            // Kept on the holder for the checkbox callback, which maps selection positions onto
            // these items.
            vh.PropItems = property.Items;
            // Each branch sets the visibility of all three spinners, because a recycled holder may
            // still show the spinner of a different display type.
            switch (property.DisplayType) {
                case DisplaySearchTypeEnum.None:
                    vh.ItemView.Visibility = Android.Views.ViewStates.Gone;
                    break;
                case DisplaySearchTypeEnum.Single:
                case DisplaySearchTypeEnum.Radio: {
                        vh.propSingleSpinner.Visibility = Android.Views.ViewStates.Visible;
                        vh.propFromToSpinner.Visibility = Android.Views.ViewStates.Gone;
                        vh.propCheckboxesSpinner.Visibility = Android.Views.ViewStates.Gone;
                        // The copy gets an extra leading all-options entry with an empty value,
                        // while property.Items itself stays without it.
                        var items = property.Items.ToList();
                        items.Insert(0, new DropDownExSelectListItem { Text = quavelix.Data.Res.Strings.Options_All, Value = "" });
                        var arrayAdapter = new ArrayAdapter<string>(Context, Resource.Layout.simple_media_selector_item);
                        vh.propSingleSpinner.Adapter = arrayAdapter;
                        // The spinner is made non-clickable and its input goes to the touch
                        // listener set next, which receives the empty array adapter together with
                        // the items.
                        vh.propSingleSpinner.Clickable = false;
                        vh.propSingleSpinner.SetOnTouchListener(
                                new SimpleTouchAdapter<DropDownExSelectListItem, string>(
                                     Context,
                                     arrayAdapter,
                                     items,
                            settings => {
                                settings.EmptyTitle = quavelix.Data.Res.Strings.Options_All;
                                settings.DialogTitle = property.Optional;
                                settings.Selected = property.Items.FirstOrDefault(r => r.Selected)?.Value;
                                
                                // CurrentProperty is read when the user picks, not during binding,
                                // and by then it has been assigned below to this same property.
                                // All items are cleared first so that at most one stays selected;
                                // a null pick leaves none selected.
                                settings.OnSelect = selected => {
                                    vh.CurrentProperty.Items.DoEach(item => item.Selected = false);
                                    if (selected != null) selected.Selected = true;
                                };
                            }
                                 )
                    ); break; }
                case DisplaySearchTypeEnum.FromTo: {
                        vh.propFromToSpinner.Visibility = Android.Views.ViewStates.Visible;
                        vh.propCheckboxesSpinner.Visibility = Android.Views.ViewStates.Gone;
                        vh.propSingleSpinner.Visibility = Android.Views.ViewStates.Gone;
                        
                        var arrayAdapter = new ArrayAdapter<string>(Context, Resource.Layout.simple_media_selector_item);
                        vh.propFromToSpinner.Adapter = arrayAdapter;
                        vh.propFromToSpinner.Clickable = false;
                        vh.propFromToSpinner.SetOnTouchListener(
                                new RangeTouchAdapter<DropDownExSelectListItem>(
                                    Context, arrayAdapter,
                                    property.ItemsFrom.ToList(),
                                    property.ItemsTo.ToList(),
                                    settings => {
                                        
                                        settings.FromTitle = property.OptionalFrom;
                                        settings.ToTitle = property.OptionalTo;
                                        settings.DialogTitle = property.Optional;
                                        settings.SelectedFrom = property.ItemsFrom.FirstOrDefault(r => r.Selected)?.Value;
                                        settings.SelectedTo = property.ItemsTo.FirstOrDefault(r => r.Selected)?.Value;
                                        // Both ends are cleared and then set independently, so a
                                        // pick may fill only one side.
                                        settings.OnSelect = (itemFrom, itemTo) => {
                                            vh.CurrentProperty.ItemsFrom.DoEach(item => item.Selected = false);
                                            vh.CurrentProperty.ItemsTo.DoEach(item => item.Selected = false);
                                            if (itemFrom != null) itemFrom.Selected = true;
                                            if (itemTo != null) itemTo.Selected = true;
                                        };
                                    }
                               )
                        ); break; }
                case DisplaySearchTypeEnum.Checkbox: {
                        vh.propFromToSpinner.Visibility = Android.Views.ViewStates.Gone;
                        vh.propSingleSpinner.Visibility = Android.Views.ViewStates.Gone;
                        vh.propCheckboxesSpinner.Visibility = Android.Views.ViewStates.Visible;
                        
                        var arrayAdapter = new ArrayAdapter<string>(Context, Resource.Layout.simple_media_selector_item);
                        vh.propCheckboxesSpinner.Adapter = arrayAdapter;
                        vh.propCheckboxesSpinner.Clickable = false;
                        vh.propCheckboxesSpinner.SetOnTouchListener(
                                new MultichoiceTouchAdapter(
                                    Context,
                                    arrayAdapter,
                                    property.Items.Select(r => r.Text).ToList(),
                                    settings => {
                                        settings.DialogTitle = property.Optional;
                                        settings.EmptyTitle = quavelix.Data.Res.Strings.Options_All;
                                        // The flags are passed in the same order as the titles
                                        // above, which is the order of property.Items.
                                        settings.Selected = property.Items.Select(r => r.Selected).ToArray();
                                        settings.OnSelect = selection => {
                                            // selection[i] is applied to the i-th item of
                                            // PropItems, which relies on the selection array
                                            // matching the titles list in length and order.
                                            vh.PropItems.DoEach((i, item) => item.Selected = selection[i]);
                                        };
                                    }
                                )
                        ); break; }
            }

            // Assigned after the switch, because the callbacks above only read it later, when a
            // pick is made.
            vh.CurrentProperty = property;

            vh.CategoryPropertyTitle.Text = property.Optional;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(Android.Views.ViewGroup parent, int viewType) {
            // Each row uses the category property layout, and viewType is ignored because the
            // display type is handled during binding.
            var view = Android.Views.LayoutInflater.From(parent.Context).Inflate(Resource.Layout.layout_ad_category_property, parent, false);
            return new CategoryFilterPropertyViewHolder(Context, view);
        }
    }
}
