/*
 * A dialog fragment that loads the available payment types from GetPaymentOptionsQuery. When
 * Payable is set, it shows them as a two-column grid of icon-and-label buttons; otherwise it shows
 * a single continue button that pays from balance. Optional password fields are checked before a
 * choice is passed to the OnComplete handler, and the dialog closes only if that handler returns
 * true. ShowPassword, Payable, NotPhone, Balance and DefaultCardNumber are read while the dialog
 * is being built, so they must be set before it is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using quavelix.Data;
using quavelix.Data.Base;
using quavelix.Data.Enums;
using quavelix.Data.Extensions;
using quavelix.Data.Queries;
using quavelix.Data.Shared;
using quavelix.Droid.Extensions;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;

namespace quavelix.Droid.Dialogs
{
    public class PaymentDialog : AndroidX.Fragment.App.DialogFragment
    {
        public string Balance { get; set; }
        public bool Payable { get; set; }
        public bool NotPhone { get; set; }
        public string DefaultCardNumber { get; set; }
        public bool ShowPassword = false;
        private EditText TxtPassword;
        private EditText TxtPassword2;
        private View _dialogView;
        private Button BtnContinueReview;
        private LinearLayout BtnContinueLayout;
        private TableLayout _buttonsTable;

        private List<AdPaymentType> _paymentOptions;

        /// <summary>
        /// A choice is passed as the entered password plus the chosen type. The returned bool
        /// decides whether the dialog is dismissed.
        /// </summary>
        public delegate Task<bool> CompleteEventHandler(string password, AdPaymentType paymentType);

        public event ErrorEventHandler OnError;

        public delegate void ErrorEventHandler(object sender, HttpMessageBase.ResponseError e);

        public event CompleteEventHandler OnComplete;

        protected PaymentDialog(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public PaymentDialog()
        {
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // No dialog is built while the host activity is finishing; null is returned instead.
            if (Activity.IsFinishing)
            {
                return null;
            }

            var builder = new AlertDialog.Builder(Activity);
            var inflater = Activity.LayoutInflater;
            // BindView must run after this inflate, because every view lookup goes through
            // _dialogView.
            _dialogView = inflater.Inflate(Resource.Layout.PaymentDialog, null);
            builder.SetView(_dialogView);
            BindView();
            return builder.Create();
        }

        private void BindView()
        {
            TxtPassword = _dialogView.FindViewById<EditText>(Resource.Id.TxtPassword);
            TxtPassword2 = _dialogView.FindViewById<EditText>(Resource.Id.TxtPassword2);
            _buttonsTable = _dialogView.FindViewById<TableLayout>(Resource.Id.ButtonsTable);
            BtnContinueReview = _dialogView.FindViewById<Button>(Resource.Id.BtnContinueReview);
            BtnContinueLayout = _dialogView.FindViewById<LinearLayout>(Resource.Id.ContinueButtonLayout);

            // Both password fields are shown or hidden together, following ShowPassword.
            TxtPassword.Visibility = ShowPassword ? ViewStates.Visible : ViewStates.Gone;
            TxtPassword2.Visibility = ShowPassword ? ViewStates.Visible : ViewStates.Gone;

            TaskExt.RunSafe(BindOptions);
        }

        private async Task BindOptions()
        {
            this.GetMain().Do(activity => activity.ShowProgressLoading());
            // ConfigureAwait(false) may resume off the UI thread, which is why every view change
            // below goes through RunOnUi. On a query error, OnError is raised and the dialog is
            // dismissed.
            var result = await new GetPaymentOptionsQuery().Execute((error) =>
            {
                OnError?.Invoke(this, error);
                Dismiss();
            }).ConfigureAwait(false);
            this.GetMain().Do(activity => activity.HideProgress());

            // A failed query leaves the button table empty.
            if (!result.Success)
                return;

            _paymentOptions = result.Data;

            // When both Card and SavedCard are offered, only SavedCard stays. _paymentOptions is
            // the same list as result.Data, so that list is changed in place.
            if (result.Data != null && result.Data.Contains(AdPaymentType.Card) && result.Data.Contains(AdPaymentType.SavedCard))
            {
                _paymentOptions.Remove(AdPaymentType.Card);
            }

            this.RunOnUi(() =>
            {
                // When not payable, the options list is ignored and the continue button always
                // pays with Balance.
                if (!Payable)
                {
                    _buttonsTable.Visibility = ViewStates.Gone;
                    BtnContinueLayout.Visibility = ViewStates.Visible;
                    
                    BtnContinueReview.Click += (sender, args) =>
                    {
                        PaymentSelect(AdPaymentType.Balance);
                    };
                }
                else
                {
                    TableRow rowOfButtons = null;
                    int index = 0;
                    foreach (var pType in _paymentOptions)
                    {
                        // Skipped types do not advance index, so the grid has no gaps. Balance
                        // needs a logged-in user; Phone is dropped when NotPhone is set.
                        if (pType == AdPaymentType.Balance && !CymerioSettings.IsLoggedIn)
                            continue;
                        if (pType == AdPaymentType.Phone && NotPhone)
                        {
                            continue;
                        }


                        var context = Activity;
                        // A new row starts whenever the last one holds two buttons. For example,
                        // three shown options give a row with indices 0 and 1, then a row with
                        // index 2.
                        if (rowOfButtons == null)
                        {
                            rowOfButtons = new TableRow(context);
                            rowOfButtons.LayoutParameters = new TableRow.LayoutParams(
                                ViewGroup.LayoutParams.MatchParent,
                                ViewGroup.LayoutParams.WrapContent)
                            {Gravity = GravityFlags.CenterHorizontal};
                            _buttonsTable.AddView(rowOfButtons);
                        }

                        var singleButton = new LinearLayout(context);
                        singleButton.Orientation = Orientation.Vertical;
                        // The left-column button (even index) gets 10 px of right padding as a
                        // gap. Both columns get 35 px on top.
                        if (index % 2 == 0)
                        {
                            singleButton.SetPadding(0, 35, 10, 0);
                        }
                        else
                        {
                            singleButton.SetPadding(0, 35, 0, 0);
                        }

                        var buttonIcon = new ImageView(context);
                        buttonIcon.Clickable = false;
                        buttonIcon.Focusable = false;
                        // The icon is a square of half the table width minus 10. A 600 px wide
                        // table gives 290 x 290.
                        buttonIcon.LayoutParameters = new LinearLayout.LayoutParams(_buttonsTable.Width / 2 - 10, _buttonsTable.Width / 2 - 10);
                        buttonIcon.SetScaleType(ImageView.ScaleType.CenterInside);
                        var textColor = ContextCompat.GetColor(context, Resource.Color.text_black);

                        var buttonText = new TextView(context);
                        buttonText.SetTextColor(new Android.Graphics.Color(textColor));
                        var text = pType.ToResourceString();

                        if (pType == AdPaymentType.SavedCard && !string.IsNullOrEmpty(DefaultCardNumber))
                        {
                            // Shows the last four characters of the card number, so
                            // DefaultCardNumber needs at least four characters. Shorter values
                            // make Substring throw.
                            text = Data.Res.Strings.SavedCardToPay + " " + DefaultCardNumber.Substring(DefaultCardNumber.Length - 4,4);
                        }

                        if (pType == AdPaymentType.Balance)
                        {
                            // The balance option's label is followed by the Balance string in
                            // parentheses.
                            text = $"{text} ({Balance})";
                        }

                        buttonText.SetText(text, TextView.BufferType.Normal);
                        buttonText.Clickable = false;
                        buttonText.Focusable = false;
                        // The drawable is found by reflection under "Ic" plus the enum name, for
                        // example IcSavedCard for SavedCard. A type without such a field makes
                        // GetField return null and this line throw.
                        var icon = typeof(Resource.Drawable).GetField($"Ic{pType.ToString()}").GetValue(null);

                        buttonIcon.SetImageResource((int) icon);
                        buttonText.Gravity = GravityFlags.Center;
                        singleButton.AddView(buttonIcon);
                        singleButton.AddView(buttonText);

                        // Ids step by 1002 per shown button: 1002, 2004, 3006 and so on.
                        singleButton.Id = (index + 1) * 1002;
                        // Copying into a local gives each click handler its own payment type.
                        var p = pType;
                        singleButton.Click += (sender, args) => { PaymentSelect(p); };

                        rowOfButtons.AddView(singleButton);

                        index++;
                        if (index % 2 == 0) rowOfButtons = null;
                    }
                }
            });
        }

        private void PaymentSelect(AdPaymentType paymentType)
        {
            // With passwords shown, an empty first field or a mismatched second field puts an
            // error on that field and stops. Only valid input reaches Complete.
            if (ShowPassword)
            {
                this.RunOnUi(() =>
                {
                    if (TxtPassword.Text == string.Empty)
                    {
                        TxtPassword.Error = Data.Res.Strings.Validation_Password_Required;
                        return;
                    }
                    else if (TxtPassword2.Text != TxtPassword.Text)
                    {
                        TxtPassword2.Error = Data.Res.Strings.Validation_Password_DoesntMatch;
                        return;
                    }

                    TaskExt.RunSafe(() => Complete(paymentType));
                });
            }
            else
            {
                // With the fields hidden, a fixed text is written into TxtPassword, so Complete
                // always reads a value from it.
                TxtPassword.Text = "11111";
                TaskExt.RunSafe(() => Complete(paymentType));
            }
        }

        private async Task Complete(AdPaymentType paymentType)
        {
            // Without a subscriber, a choice does nothing and the dialog stays open. With several
            // subscribers, only the last one's result decides dismissal.
            if (OnComplete != null)
            {
                var success = await OnComplete(TxtPassword.Text, paymentType).ConfigureAwait(false);
                if (success)
                    this.RunOnUi(Dismiss);
            }
        }
    }
}
