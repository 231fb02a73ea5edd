/*
 * Binds a list of category properties to RecyclerView rows and collects the values entered for
 * them. SetProperties stores the property list and builds a parallel array of Ad_PropertyInput,
 * one per property in the same order. OnBindViewHolder hands each row's entry to its holder as
 * CurrentProperty, so input edits land in that array. Each row shows one kind of input chosen by
 * DisplayType: a text box, a picker for dropdown and radio button, a price input with currency and
 * frequency, or a multi-choice checkbox list. GetProps reads the array back, except for checkbox
 * lists, which come from the items' Selected flags, while the price frequency stays in the public
 * PriceFrequency field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using quavelix.Data.Enums;
using quavelix.Data.Extensions;
using quavelix.Data.Queries;
using static quavelix.Data.Queries.GetRegistrationPropertiesByCategoryQuery.Response;
using quavelix.Data.Res;
using quavelix.Data.SharedModels;
using Ad_PropertyInput = quavelix.Data.Commands.CreateAdCommand.ChangeAdPropertiesCommand.Ad_PropertyInput;

namespace quavelix.Droid.Helpers
{
    using Extensions;
    using AndroidX.AppCompat.Content.Res;
    using AndroidX.RecyclerView.Widget;
    using AndroidX.SwipeRefreshLayout.Widget;

    public class CategoryPropertiesAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Activity used to build holders, spinner adapters and touch adapters and to read
        /// dimension resources; only the Activity constructor sets it, so the other constructors
        /// leave it null.
        /// </summary>
        private Activity Context;
        private List<Property> _Properties;
        /// <summary>
        /// Parallel to _Properties by index: entry n holds the editable value for property n. It is
        /// rebuilt on every SetProperties call, which discards any earlier edits.
        /// </summary>
        private Ad_PropertyInput[] ResultProperties;
        public CategoryPropertiesAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public CategoryPropertiesAdapter()
        {
        }

        /// <summary>
        /// Builds the values to submit. A checkboxlist property with three items yields three
        /// inputs, each carrying one item's Value as ID_PropertyValue and its Selected flag as
        /// "True" or "False". Every other property yields its single entry from ResultProperties.
        /// Before SetProperties has been called the result is an empty array.
        /// </summary>
        public Ad_PropertyInput[] GetProps()
        {
            var result = new List<Ad_PropertyInput>();

            if (_Properties != null)
                foreach (var property in _Properties)
                {
                    if (property.DisplayType == DisplayTypeEnum.checkboxlist)
                    {
                        var s = property.Items.Select(r =>
                            new Ad_PropertyInput
                            {
                                Value = r.Selected.ToString(),
                                ID_PropertyValue = r.Value,
                                ID_Property = property.PropertyId
                            });

                        result.AddRange(s);
                        continue;
                    }

                    // Matched by PropertyId; First throws InvalidOperationException if no entry
                    // matches, and when ids repeat, the first matching entry is returned each
                    // time.
                    result.Add(this.ResultProperties.First(r => r.ID_Property == property.PropertyId));
                }

            return result.ToArray();
        }

        public CategoryPropertiesAdapter(Activity context)
        {
            this.Context = context;
        }

        public void SetProperties(List<Property> properties)
        {
            _Properties = properties;
            // Seed values come from the property itself, so Value and ID_PropertyValue both start
            // as r.Value.
            ResultProperties = properties.Select(r => new Ad_PropertyInput
            {
                ID_Property = r.PropertyId,
                ID_PropertyValue = r.Value,
                Value = r.Value,
                Currency = r.Currency
            }).ToArray();
            // Rebinds every row so that holders point at the new ResultProperties entries.
            NotifyDataSetChanged();
        }

        public override int ItemCount => _Properties?.Count ?? 0;

        /// <summary>
        /// Shared by the whole adapter rather than stored per property; the pricereplace picker
        /// reads and writes it, and GetProps does not include it.
        /// </summary>
        public PriceFrequency? PriceFrequency = null;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var vh = holder as CategoryPropertyViewHolder;
            var item = this._Properties[position];

            // Holders are recycled, so the inputs are given this row's stored value while the
            // holder points at no property: the previous row's value is left as it was.
            vh.CurrentProperty = null;
            vh.CategoryPropertyValueInput.Text = ResultProperties[position].Value;
            vh.PriceValue.Text = ResultProperties[position].Value;
            vh.PropItems = item.Items;
            // From here on, holder edits write straight into ResultProperties[position], which
            // GetProps later reads.
            vh.CurrentProperty = ResultProperties[position];
            switch (item.DisplayType)
            {
                case DisplayTypeEnum.textbox:
                    {
                        vh.TextInputContainer.Visibility = ViewStates.Visible;
                        // Only the control shown in a row carries the PropertyInput tag; the
                        // hidden ones are cleared to null, so a lookup by tag finds the visible
                        // input.
                        vh.TextInputContainer.Tag = "PropertyInput" + item.PropertyId.ToString();
                        vh.CategoryPropertyValueSpinner.Visibility = ViewStates.Gone;
                        vh.CategoryPropertyValueSpinner.Tag = null;
                        vh.PriceInputContainer.Visibility = ViewStates.Gone;
                        vh.PriceValue.Tag = null;
                        vh.propCheckboxes.Visibility = ViewStates.Gone;
                        vh.propCheckboxes.Tag = null;
                        if (!string.IsNullOrWhiteSpace(item.AdditionalText))
                        {
                            vh.CategoryPropertyAdditionalText.Visibility = ViewStates.Visible;
                            // AdditionalText is parsed as HTML so that markup in it is rendered.
                            vh.CategoryPropertyAdditionalText.SetText(Html.FromHtml(item.AdditionalText), TextView.BufferType.Spannable);
                        }
                        else
                            vh.CategoryPropertyAdditionalText.Visibility = ViewStates.Gone;

                        break;
                    }

                case DisplayTypeEnum.radiobutton:
                case DisplayTypeEnum.dropdown:
                    {
                        vh.TextInputContainer.Visibility = ViewStates.Gone;
                        vh.TextInputContainer.Tag = null;
                        vh.PriceInputContainer.Visibility = ViewStates.Gone;
                        vh.PriceValue.Tag = null;
                        vh.CategoryPropertyValueSpinner.Visibility = ViewStates.Visible;
                        vh.CategoryPropertyValueSpinner.Tag = "PropertyInput" + item.PropertyId.ToString();
                        vh.propCheckboxes.Visibility = ViewStates.Gone;
                        vh.propCheckboxes.Tag = null;

                        var adapter = new ArrayAdapter<string>(this.Context, Resource.Layout.support_simple_spinner_dropdown_item);

                        vh.CategoryPropertyValueSpinner.Adapter = adapter;
                        // Clicks are disabled and the touch listener takes over, so a choice
                        // arrives through settings.OnSelect instead of through the spinner's own
                        // selection.
                        vh.CategoryPropertyValueSpinner.Clickable = false;
                        vh.CategoryPropertyValueSpinner.SetOnTouchListener(new SimpleTouchAdapter<DropDownExSelectListItem, string>(this.Context, adapter, item.Items, settings =>
                        {
                            settings.EmptyTitle = item.PropertyName;
                            settings.DialogTitle = item.PropertyName;
                            // Preselects the first item flagged Selected, or nothing when no item
                            // is flagged.
                            settings.Selected = item.Items.FirstOrDefault(r => r.Selected)?.Value;
                            settings.OnSelect = selected =>
                            {
                                // Clearing the choice empties both the text and the id; it leaves
                                // the items' Selected flags as they are.
                                if (selected == null)
                                {
                                    vh.CurrentProperty.Value = null;
                                    vh.CurrentProperty.ID_PropertyValue = null;
                                }
                                else
                                {
                                    // Keeps a single selected item: every flag is cleared before
                                    // the chosen one is set, and the chosen item's Text and Value
                                    // are written into the row's property input.
                                    item.Items.DoEach(r => r.Selected = false);
                                    selected.Selected = true;
                                    vh.CurrentProperty.Value = selected.Text;
                                    vh.CurrentProperty.ID_PropertyValue = selected.Value;
                                }
                            };
                        }));
                    }

                    break;

                case DisplayTypeEnum.pricereplace:
                    {
                        vh.TextInputContainer.Visibility = ViewStates.Gone;
                        vh.TextInputContainer.Tag = null;
                        vh.PriceInputContainer.Visibility = ViewStates.Visible;
                        vh.PriceValue.Tag = "PropertyInput" + item.PropertyId.ToString();
                        vh.CategoryPropertyValueSpinner.Visibility = ViewStates.Gone;
                        vh.CategoryPropertyValueSpinner.Tag = null;
                        vh.propCheckboxes.Visibility = ViewStates.Gone;
                        vh.propCheckboxes.Tag = null;

                        vh.BindCurrencies(this.Context, holder.ItemView);

                        // The frequency options are the values of the PriceFrequency enum,
                        // obtained through the query.
                        var DurationList = new GetEnumValuesQuery().Execute<PriceFrequency>();

                        var adapter = new ArrayAdapter<string>(this.Context, Resource.Layout.support_simple_spinner_dropdown_item);

                        vh.PriceFrequencySpinner.Adapter = adapter;
                        vh.PriceFrequencySpinner.Clickable = false;
                        vh.PriceFrequencySpinner.SetOnTouchListener(new SimpleEnumNameTouchAdapter<PriceFrequency>(this.Context, adapter, DurationList, settings =>
                        {
                            settings.DialogTitle = Strings.View_InsertAd_PriceFrequency_Title;
                            settings.EmptyTitle = Strings.View_InsertAd_PriceFrequency_Title;

                            // IsSelectedNull tells the picker that no frequency is chosen yet;
                            // without it, GetValueOrDefault would present the enum's default value
                            // as if it were selected.
                            settings.IsSelectedNull = !PriceFrequency.HasValue;
                            settings.Selected = PriceFrequency.GetValueOrDefault();
                            settings.OnSelect = freq =>
                            {

                                // A null selection clears the frequency.
                                PriceFrequency = freq?.Id;
                            };
                        }));

                    }

                    break;

                case DisplayTypeEnum.checkboxlist:
                    {
                        vh.TextInputContainer.Visibility = ViewStates.Gone;
                        vh.TextInputContainer.Tag = null;
                        vh.PriceInputContainer.Visibility = ViewStates.Gone;
                        vh.PriceValue.Tag = null;
                        vh.CategoryPropertyValueSpinner.Visibility = ViewStates.Gone;
                        vh.CategoryPropertyValueSpinner.Tag = null;
                        vh.propCheckboxes.Visibility = ViewStates.Visible;
                        vh.propCheckboxes.Tag = "PropertyInput" + item.PropertyId.ToString();

                        var adapter = new ArrayAdapter<string>(this.Context, Resource.Layout.support_simple_spinner_dropdown_item);

                        vh.propCheckboxes.Adapter = adapter;
                        vh.propCheckboxes.Clickable = false;

                        vh.propCheckboxes.SetOnTouchListener(new MultichoiceTouchAdapter(this.Context, adapter, item.Items.Select(r => r.Text).ToList(), settings =>
                        {
                            settings.DialogTitle = item.PropertyName;
                            settings.EmptyTitle = item.PropertyName;
                            // Flags are taken in item order, so index i of the selection array
                            // lines up with item i of PropItems when OnSelect writes them back.
                            settings.Selected = item.Items.Select(r => r.Selected).ToArray();
                            settings.OnSelect = selection =>
                              {
                                  vh.PropItems.DoEach((i, p) => p.Selected = selection[i]);
                              };
                        }));
                    }

                    break;
            }


            // Every row type except dropdown gets the standard row height as its minimum.
            if (item.DisplayType != DisplayTypeEnum.dropdown)
                vh.propLayout.SetMinimumHeight((int)this.Context.Resources.GetDimension(Resource.Dimension.RowHeight));

            vh.CategoryPropertyTitle.Text = item.PropertyName;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Inflated with attachToRoot false so that RecyclerView can add the view itself.
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.inflater_registration_property, parent, false);

            // The holder gets the stored Activity, not parent.Context.
            return new CategoryPropertyViewHolder(Context, itemView);
        }
    }

}
