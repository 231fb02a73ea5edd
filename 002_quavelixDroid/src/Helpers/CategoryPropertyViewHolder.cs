/*
 * Binds one row of an ad's category properties to the Ad_PropertyInput held in CurrentProperty.
 * Each view property finds its view in the row on first access and caches it. The constructor
 * wires the value and price inputs so that every text change is written into
 * CurrentProperty.Value. BindCurrencies builds one button per stored currency, sets
 * CurrentProperty.Currency to the local default, and lets a tap switch the currency and recolor
 * the buttons. CurrentProperty must be set before these run, since the text handlers do nothing
 * without it and BindCurrencies reads it directly.
 */
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using AndroidX.RecyclerView.Widget;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using quavelix.Data.Base;
using quavelix.Data.Queries;
using quavelix.Data.SharedModels;
using quavelix.Data.Tables;
using Android.Media;
using Android.Graphics.Drawables;
using Android.OS;
using quavelix.Data.Bindings;

namespace quavelix.Droid.Helpers
{
    public class CategoryPropertyViewHolder : RecyclerView.ViewHolder
    {
        LinearLayout _propLayout;
        public LinearLayout propLayout
        {
            get
            {
                // Looked up in the row on first access and cached. A null result is not cached, so
                // a missing view is looked up again on each access; the other view properties
                // below work the same way.
                return _propLayout ?? (_propLayout = ItemView.FindViewById<LinearLayout>(Resource.Id.propLayout));
            }
        }

        TextView _categoryPropertyTitle;

        public TextView CategoryPropertyTitle
        {
            get
            {
                return _categoryPropertyTitle ?? (_categoryPropertyTitle =
                    ItemView.FindViewById<TextView>(Resource.Id.categoryPropertyTitle));
            }
        }

        TableLayout _textInputContainer;

        public TableLayout TextInputContainer
        {
            get
            {
                return _textInputContainer ?? (_textInputContainer =
                    ItemView.FindViewById<TableLayout>(Resource.Id.categoryPropertyTextInputContainer));
            }
        }

        EditText _categoryPropertyValueInput;

        public EditText CategoryPropertyValueInput
        {
            get
            {
                return _categoryPropertyValueInput ?? (_categoryPropertyValueInput =
                    ItemView.FindViewById<EditText>(Resource.Id.categoryPropertyInputValue));
            }
        }

        TextView _categoryPropertyAdditionalText;

        public TextView CategoryPropertyAdditionalText
        {
            get
            {
                return _categoryPropertyAdditionalText ?? (_categoryPropertyAdditionalText =
                    ItemView.FindViewById<TextView>(Resource.Id.categoryPropertyAdditionalTextValue));
            }
        }

        Spinner _categoryPropertyValueSpinner;

        public Spinner CategoryPropertyValueSpinner
        {
            get
            {
                return _categoryPropertyValueSpinner ?? (_categoryPropertyValueSpinner =
                    ItemView.FindViewById<Spinner>(Resource.Id.categoryPropertySpinnerValue));
            }
        }

        Spinner _propCheckboxes;

        public Spinner propCheckboxes
        {
            get
            {
                return _propCheckboxes ?? (_propCheckboxes =
                    ItemView.FindViewById<Spinner>(Resource.Id.propCheckbox));
            }
        }

        TableLayout _priceInputContainer;

        public TableLayout PriceInputContainer
        {
            get
            {
                return _priceInputContainer ?? (_priceInputContainer =
                    ItemView.FindViewById<TableLayout>(Resource.Id.categoryPropertyPriceInputContainer));
            }
        }

        EditText _priceValue;

        public EditText PriceValue
        {
            get
            {
                return _priceValue ?? (_priceValue =
                    ItemView.FindViewById<EditText>(Resource.Id.categoryPropertyPriceInputContainerValue));
            }
        }

        LinearLayout _propertyCurrencyLayout;

        public LinearLayout propertyCurrencyLayout
        {
            get
            {
                return _propertyCurrencyLayout ?? (_propertyCurrencyLayout =
                    ItemView.FindViewById<LinearLayout>(Resource.Id.propertyCurrencyLayout));
            }
        }

        Spinner _priceFrequencySpinner;

        public Spinner PriceFrequencySpinner
        {
            get
            {
                return _priceFrequencySpinner ?? (_priceFrequencySpinner =
                    ItemView.FindViewById<Spinner>(Resource.Id.categoryPropertyPriceFrequencySpinnerValue));
            }
        }

        /// <summary>
        /// Target of every edit in this row. Set it before writing text into the inputs, because
        /// each text change, including one made by code, is copied into whichever property is
        /// current.
        /// </summary>
        public quavelix.Data.Commands.CreateAdCommand.ChangeAdPropertiesCommand.Ad_PropertyInput CurrentProperty;

        public List<DropDownExSelectListItem> PropItems { get; set; }

        /// <summary>
        /// Ids of the buttons from the latest BindCurrencies call, in currency order; click
        /// handlers read this field when tapped, so they always see the latest set.
        /// </summary>
        int[] _currencyButtons;
        /// <summary>
        /// Adds one button per stored currency and marks the local default as selected. Each call
        /// (every bind of a recycled row) replaces the buttons an earlier call added.
        /// </summary>
        public void BindCurrencies(Activity context, View itemView)
        {
            var currencies = new Repository<Currencies>().GetAll();

            // Every call resets the property's currency to the local default, whatever was chosen
            // before; CurrentProperty must not be null here.
            CurrentProperty.Currency = new GetLocalDefaultCurrencyQuery().Execute().Currency;

            var i = 0;
            var c = itemView.FindViewById<LinearLayout>(Resource.Id.propertyCurrencyLayout);
            // Removing the old buttons first keeps a rebind of a recycled row from adding a second
            // set.
            c.RemoveAllViews();

            // An empty currency list gives an empty array and no buttons.
            _currencyButtons = new int[currencies.Count];

            foreach (var r in currencies)
            {
                var btnCurrency = new Button(context);

                // The last button gets no right margin: with three currencies the first two get
                // margin_small and the third gets 0.
                var isLast = i == currencies.Count - 1;

                btnCurrency.LayoutParameters = new LinearLayout.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent,
                    ViewGroup.LayoutParams.WrapContent)
                {
                    Height = LinearLayout.LayoutParams.WrapContent,
                    Width = LinearLayout.LayoutParams.WrapContent,
                    Gravity = GravityFlags.Center,
                    RightMargin = isLast ? 0 : (int)context.Resources.GetDimension(Resource.Dimension.margin_small)
                };

                btnCurrency.SetText(r.Display, TextView.BufferType.Normal);
                btnCurrency.SetTextSize(ComplexUnitType.Sp, 14);

                // The button matching the current currency is drawn in colorPrimary, and all
                // others in the disabled color.
                var backColor = ContextCompat.GetColor(context,
                    CurrentProperty.Currency == r.Currency ? Resource.Color.colorPrimary : Resource.Color.disabled);

                btnCurrency.SetBackgroundColor(new Color(backColor));

                var textColor = ContextCompat.GetColor(context, Resource.Color.secondary_text);

                btnCurrency.SetTextColor(new Color(textColor));

                // Ids are 1000, 2000, 3000 and so on for the first, second and third currency.
                // They are not unique across rows, so a row finds its buttons in its own layout.
                btnCurrency.Id = (i + 1) * 1000;
                _currencyButtons[i] = btnCurrency.Id;

                // Copied to a local so each handler switches to its own button's currency.
                var currency = r.Currency;

                btnCurrency.Click += (sender, args) =>
                {
                    // A tap while no property is bound changes nothing.
                    if (CurrentProperty == null) return;
                    CurrentProperty.Currency = currency;

                    // Every button of the row is recolored so that only the tapped one shows
                    // colorPrimary.
                    foreach (var btnId in _currencyButtons)
                    {
                        // The lookup stays inside this row's currency layout, as other rows use
                        // the same ids.
                        var btn = c.FindViewById<Button>(btnId);

                        backColor = ContextCompat.GetColor(context,
                            btn.Id == btnCurrency.Id ? Resource.Color.colorPrimary : Resource.Color.disabled);

                        btn.SetBackgroundColor(new Color(backColor));
                    }
                };

                c.AddView(btnCurrency);
                i++;
            }
        }

        public CategoryPropertyViewHolder(Activity context, View itemView) : base(itemView)
        {
            // These handlers are added once per holder, not per bind, so recycling the row does
            // not stack them; both inputs write the same Value field, so the input edited last
            // wins.
            CategoryPropertyValueInput.TextChanged += (sender, args) =>
                {
                    if (CurrentProperty == null) return;
                    CurrentProperty.Value = CategoryPropertyValueInput.Text;
                };

            PriceValue.TextChanged += (sender, args) =>
                {
                    if (CurrentProperty == null) return;
                    CurrentProperty.Value = PriceValue.Text;
                };
        }
    }
}
