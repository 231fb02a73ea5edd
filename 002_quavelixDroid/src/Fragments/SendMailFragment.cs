/*
 * Shows a form for sending a message about an ad or store and submits it as an
 * AppSendMessageCommand. On the first view creation it wires field validation and the submit
 * handler, then pre-fills name, email and phone. Those values come from the logged-in user's
 * profile, or for a guest from what was entered on an earlier submit. Callers set AdId, StoreId,
 * Title and UserName before showing the fragment: the ids go into the command, and the two strings
 * are passed on when a logged-in sender is taken to the matching chat. Async work is started
 * through TaskExt.RunSafe.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using quavelix.Data.Commands;
using quavelix.Data.Extensions;
using quavelix.Data.Queries;
using quavelix.Data.Res;
using quavelix.Data.Shared;
using quavelix.Droid.Extensions;
using static quavelix.Droid.Extensions.AndroidDesignerExtensions;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace quavelix.Droid.Fragments
{
    public class SendMailFragment : BaseFragment
    {
        #region init
        /// <summary>
        /// Kept across view re-creation, so OnCreateView returns the same inflated tree and the
        /// cached widget fields below keep pointing at views inside it.
        /// </summary>
        private View _rootView;

        /// <summary>
        /// Set only when _rootView is first inflated and cleared by the next OnViewCreated, so
        /// binding and loading run once per inflated layout rather than on every re-attach.
        /// </summary>
        private bool isFirstLoad;

        public SendMailFragment(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public SendMailFragment()
        {
        }

        #region Properties

        /// <summary>
        /// Copied into the command on submit; AdId also keys the conversation lookup after a
        /// successful send.
        /// </summary>
        public long AdId { get; set; }
        public long StoreId { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// UserName and Title are only forwarded to the chat screen when a conversation is found
        /// after sending.
        /// </summary>
        public string UserName { get; set; }
        public override void OnResume()
        {
            base.OnResume();
            this.GetMain().SetToolbarTitle(Strings.Fragment_SendMail_Title);
        }

        #endregion

        #endregion

        #region Desingers

        private EditText _txtUserName;

        public EditText TxtUserName
        {
            // Each widget getter looks its view up once and caches it in the backing field for
            // later calls.
            get { return _txtUserName ?? (_txtUserName = this.FindViewById<EditText>(Resource.Id.txt_name)); }
        }

        private EditText _txtEmail;

        public EditText TxtEmail
        {
            get { return _txtEmail ?? (_txtEmail = this.FindViewById<EditText>(Resource.Id.txt_email)); }
        }

        private EditText _txtPhone;

        public EditText TxtPhone
        {
            get { return _txtPhone ?? (_txtPhone = this.FindViewById<EditText>(Resource.Id.txt_phone)); }
        }


        private EditText _txtMessage;

        public EditText TxtMessage
        {
            get { return _txtMessage ?? (_txtMessage = this.FindViewById<EditText>(Resource.Id.txt_message)); }
        }

        private Button _btnSubmit;

        public Android.Widget.Button BtnSubmit
        {
            get { return _btnSubmit ?? (_btnSubmit = this.FindViewById<Button>(Resource.Id.btn_submit)); }
        }

        #endregion



        public override View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            if (_rootView == null)
            {
                _rootView = inflater.Inflate(Resource.Layout.send_mail, container, false);
                isFirstLoad = true;
            }

            return _rootView;
        }


        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Without this guard a re-attached view would subscribe the Click handler a second
            // time, and one tap would then send the message twice.
            if (isFirstLoad)
            {
                isFirstLoad = false;
                BindView();
                
                TaskExt.RunSafe(BindSendMail);
            }
        }

        private async Task BindSendMail()
        {
            string name;
            string email;
            string phone;

            if(PazarSettings.IsLoggedIn)
            {
                this.GetMain().ShowProgressLoading();
                // The error callback reports validation errors and then navigates to the login
                // screen.
                var response = await new GetAdvertiserAsProfilePageQuery().Execute(error =>
                {
                    this.ProceedValidations(error);
                    this.GetMain().GotoLogin();
                }).ConfigureAwait(false);

                this.GetMain().HideProgress();

                // A failed profile load leaves the form as it is; nothing is pre-filled.
                if (!response.Success)
                    return;

                // If Edit is null, all three values stay null and no field is touched below.
                var info = response.Data.Edit;

                name = info?.Name;
                email = info?.Email;
                phone = info?.Telephone;
            }
            else
            {
                name = PazarSettings.MailDataInfoName;
                email = PazarSettings.MailDataInfoEmail;
                phone = PazarSettings.MailDataInfoPhone;
            }

            // ConfigureAwait(false) lets the logged-in path continue off the UI thread, so widget
            // writes are marshalled back here. Blank values are skipped: a stored email of "   "
            // leaves the email field unchanged.
            this.RunOnUi(() =>
            {
                if(!string.IsNullOrWhiteSpace(name))
                    TxtUserName.Text = name;

                if (!string.IsNullOrWhiteSpace(email))
                    TxtEmail.Text = email;

                if (!string.IsNullOrWhiteSpace(phone))
                    TxtPhone.Text = phone;

            });
        }


        private void BindView()
        {
            TxtUserName.SetValidation((AppSendMessageCommand r) => r.VisitorName);
            TxtEmail.SetValidation((AppSendMessageCommand r) => r.VisitorEmail);
            TxtPhone.SetValidation((AppSendMessageCommand r) => r.VisitorPhone);
            TxtMessage.SetValidation((AppSendMessageCommand r) => r.MessageText);
            // The async handler is started through RunSafe and not awaited, so the Click event
            // returns immediately.
            BtnSubmit.Click += (sender, args) => TaskExt.RunSafe(_SubmitBtn_Click);
        }

        private async Task _SubmitBtn_Click()
        {
            var message = new AppSendMessageCommand
            {
                AdId = AdId,
                StoreId = StoreId,
                VisitorPhone = TxtPhone.Text,
                VisitorEmail = TxtEmail.Text,
                VisitorName = TxtUserName.Text,
                MessageText = TxtMessage.Text,
                SendToMe = false
            };
            // A guest's entries are stored before sending, so they are kept even if the send fails
            // and pre-fill the form on the next opening.
            if (!PazarSettings.IsLoggedIn)
            {
                PazarSettings.MailDataInfoName = TxtUserName.Text;
                PazarSettings.MailDataInfoEmail = TxtEmail.Text;
                PazarSettings.MailDataInfoPhone = TxtPhone.Text;
            }

            this.GetMain().ShowProgressSubmitting();

            var result = await message.Execute(error => this.ProceedValidations(error)).ConfigureAwait(false);

            this.GetMain().HideProgress();

            if (result.Success)
            {
                // Only a logged-in user with a positive advertiser id is looked up as sender of a
                // conversation on this ad; if one is found, the screen switches to that chat and
                // skips the toast.
                if (PazarSettings.IsLoggedIn && PazarSettings.AdvertiserId > 0)
                {
                    var conversationId = await new FindConversationIdQuery()
                    {
                        AdId = AdId,
                        WhoSendId = PazarSettings.AdvertiserId
                    }.Execute(error => this.ProceedValidations(error)).ConfigureAwait(false);

                    if (conversationId.Success && conversationId.Data.HasValue)
                    {
                        this.GetMain().GotoChatMessage(conversationId.Data.Value, UserName, Title);
                        return;
                    }
                }

                // Reached on success for guests or when no conversation id came back: confirm,
                // hide the keyboard and leave the form.
                Activity.ShowToast(Strings.Fragment_SendMail_Success);
                this.RunOnUi(() =>
                {
                    this.GetMain().HideSoftInput();
                    this.GetMain().OnBackPressed();
                });
            }
        }
    }
}
