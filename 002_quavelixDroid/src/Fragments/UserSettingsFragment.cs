/*
 * Lets a logged-in advertiser view and edit profile contact details and ad location, and offers
 * logout from the options menu. On the first view creation it attaches validation rules and the
 * submit handler, then loads the profile. The loaded edit data replaces EditCommand before the
 * fields are filled. The location spinner starts with only a placeholder; touching it opens a
 * multi-level location picker whose selection is written straight into
 * EditCommand.ChangeAdLocationCmd. Submitting copies the text fields into that same EditCommand
 * and executes it, so properties the form does not show keep the values the profile load returned.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using quavelix.Data.Commands;
using quavelix.Data.Extensions;
using quavelix.Data.Queries;
using quavelix.Data.Res;
using quavelix.Droid.Extensions;
using static quavelix.Droid.Extensions.AndroidDesignerExtensions;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace quavelix.Droid.Fragments
{
    public class UserSettingsFragment : BaseFragment
    {
        #region init
        /// <summary>
        /// Reused across view re-creation so the cached widget fields stay tied to the same
        /// inflated layout.
        /// </summary>
        private View _rootView;

        /// <summary>
        /// True only between inflation and the next OnViewCreated; keeps binding, the profile load
        /// and the Click subscription to one run per layout.
        /// </summary>
        private bool isFirstLoad;

        /// <summary>
        /// Starts with a non-null ChangeAdLocationCmd so the command has a location target before
        /// the profile load finishes; BindUserSettings then replaces the whole instance.
        /// </summary>
        private EditAdvertiserCommand EditCommand = new EditAdvertiserCommand()
        {
            ChangeAdLocationCmd = new ChangeAdLocationCommand()
        };

        public UserSettingsFragment(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public UserSettingsFragment()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Required for OnCreateOptionsMenu to be called, which adds the logout action.
            HasOptionsMenu = true;
        }

        public override void OnResume()
        {
            base.OnResume();
            this.GetMain().SetToolbarTitle(Strings.Fragment_UserSettings_Title);
        }

        #endregion

        #region Desingers

        private TextView _labelName;

        public TextView LabelName
        {
            // Each getter finds its view once and caches it in the backing field.
            get { return _labelName ?? (_labelName = this.FindViewById<TextView>(Resource.Id.lbl_name)); }
        }

        private Spinner _spnLocation;

        public Spinner SpnLocation
        {
            get { return _spnLocation ?? (_spnLocation = this.FindViewById<Spinner>(Resource.Id.spn_location)); }
        }

        private EditText _txtName;

        public EditText TxtName
        {
            get { return _txtName ?? (_txtName = this.FindViewById<EditText>(Resource.Id.txt_name)); }
        }

        private EditText _txtEmail;

        public EditText TxtEmail
        {
            get { return _txtEmail ?? (_txtEmail = this.FindViewById<EditText>(Resource.Id.txt_email)); }
        }


        private EditText _txtAddress;

        public EditText TxtAddress
        {
            get { return _txtAddress ?? (_txtAddress = this.FindViewById<EditText>(Resource.Id.txt_address)); }
        }


        private EditText _txtViber;

        public EditText TxtViber
        {
            get { return _txtViber ?? (_txtViber = this.FindViewById<EditText>(Resource.Id.txt_viber)); }
        }

        private EditText _txtSkype;

        public EditText TxtSkype
        {
            get { return _txtSkype ?? (_txtSkype = this.FindViewById<EditText>(Resource.Id.txt_skype)); }
        }

        private EditText _txtWhatsApp;

        public EditText TxtWhatsApp
        {
            get { return _txtWhatsApp ?? (_txtWhatsApp = this.FindViewById<EditText>(Resource.Id.txt_whatsApp)); }
        }

        private EditText _txtPhone;

        public EditText TxtPhone
        {
            get { return _txtPhone ?? (_txtPhone = this.FindViewById<EditText>(Resource.Id.txt_phone)); }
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
                _rootView = inflater.Inflate(Resource.Layout.user_settings, container, false);
                isFirstLoad = true;
            }

            return _rootView;
        }


        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Without this, a re-attached view would add a second Click handler and reload the
            // profile, overwriting any unsaved edits.
            if (isFirstLoad)
            {
                isFirstLoad = false;
                BindView();
                TaskExt.RunSafe(BindUserSettings);
            }
        }

        private async Task BindUserSettings()
        {
            // The error callback reports validation errors and sends the user to login.
            var response = await new GetAdvertiserAsProfilePageQuery().Execute(error =>
            {
                this.ProceedValidations(error);
                this.GetMain().GotoLogin();
            }).ConfigureAwait(false);

            if (!response.Success)
                return;

            // A successful response without data is treated the same way as a missing session and
            // also goes to login.
            if (response.Data is null)
            {
                this.GetMain().GotoLogin();
                return;
            }


            // The picker lambdas and the submit handler read the field at call time, so from here
            // on they all work on this loaded instance.
            EditCommand = response.Data.Edit;

            // ConfigureAwait(false) may leave this method off the UI thread, so all widget work is
            // marshalled back here.
            this.RunOnUi(() =>
            {
                TxtSkype.Text = EditCommand.Skype;
                TxtName.Text = EditCommand.Name;
                TxtEmail.Text = EditCommand.Email;
                TxtAddress.Text = EditCommand.Address;
                TxtPhone.Text = EditCommand.Telephone;
                TxtViber.Text = EditCommand.Viber;
                TxtWhatsApp.Text = EditCommand.WhatsApp;

                // The adapter starts with only the placeholder entry and is handed to the touch
                // adapter below.
                var list = new[] { Strings.Fragment_InsertAd_LocationSelect_Placeholder }.ToList();
                var adapter = new ArrayAdapter<string>(Activity, Resource.Layout.support_simple_spinner_dropdown_item, list);
                SpnLocation.Adapter = adapter;
                // Selection is driven by the touch listener set next, not by a normal spinner
                // click.
                SpnLocation.Clickable = false;

                // SelectedId preselects the saved location, or is null when the loaded command has
                // no location command. GetAllItems reads every Locations row from the repository,
                // GetTitle builds breadcrumb text for an id, and OnSelect stores the picked id for
                // the next submit.
                SpnLocation.SetOnTouchListener(new Helpers.MultiLevelTouchAdapter<Data.Tables.Locations>(Activity, adapter, settings =>
                {
                    settings.DialogTitle = Strings.Fragment_InsertAd_LocationSelect_Label;
                    settings.SelectedId = EditCommand.ChangeAdLocationCmd?.LocationId;

                    settings.GetAllItems = () => new Data.Tables.Repository<Data.Tables.Locations>().GetAll();

                    settings.GetTitle = id => new GetLocationBreadCrumbsQuery(id).Execute();
                    settings.OnSelect = item => EditCommand.ChangeAdLocationCmd.LocationId = item.Id;
                }));
            });


        }
        private void BindView()
        {
            TxtSkype.SetValidation((EditAdvertiserCommand r) => r.Skype);
            TxtName.SetValidation((EditAdvertiserCommand r) => r.Name);
            TxtEmail.SetValidation((EditAdvertiserCommand r) => r.Email);
            TxtAddress.SetValidation((EditAdvertiserCommand r) => r.Address);
            TxtPhone.SetValidation((EditAdvertiserCommand r) => r.Telephone);
            TxtViber.SetValidation((EditAdvertiserCommand r) => r.Viber);
            TxtWhatsApp.SetValidation((EditAdvertiserCommand r) => r.WhatsApp);

            // The location id rule is attached to the spinner, since it has no text field of its
            // own.
            SpnLocation.SetValidation((EditAdvertiserCommand r) => r.ChangeAdLocationCmd.LocationId);

            // Started through RunSafe without awaiting, so the Click event returns at once.
            BtnSubmit.Click += (sender, args) => TaskExt.RunSafe(_SubmitBtn_Click);
        }

        private async Task _SubmitBtn_Click()
        {
            // Only the text fields are copied here; the location id was already set by the
            // picker's OnSelect.
            EditCommand.Name = TxtName.Text;
            EditCommand.Email = TxtEmail.Text;
            EditCommand.Address = TxtAddress.Text;
            EditCommand.Telephone = TxtPhone.Text;
            EditCommand.Skype = TxtSkype.Text;
            EditCommand.Viber = TxtViber.Text;
            EditCommand.WhatsApp = TxtWhatsApp.Text;

            this.GetMain().ShowProgressSubmitting();
            // On failure the error callback handles validation and no success toast is shown.
            var result = await EditCommand.Execute(error => this.ProceedValidations(error)).ConfigureAwait(false);
            this.GetMain().HideProgress();
            if (result.Success)
                Activity.ShowToast(Strings.Fragment_UserSettings_Save_Success);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.user_settings, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Logout runs asynchronously through RunSafe while the item is reported as handled
                // immediately.
                case Resource.Id.action_logout:
                    TaskExt.RunSafe(() => this.GetMain().Logout());
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
