using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.IO;
using quavelix.Data;
using quavelix.Data.Bindings;
using quavelix.Data.Commands;
using quavelix.Data.Extensions;
using quavelix.Data.Res;
using quavelix.Data.Shared;
using quavelix.Droid.Extensions;

namespace quavelix.Droid.Fragments
{
    public class BankTransferInvoiceDoneFragment : BaseFragment
    {
        private Android.Widget.Button _btnDownload;
        public Android.Widget.Button BtnDownload => _btnDownload ?? (_btnDownload = this.FindViewById<Android.Widget.Button>(quavelix.Droid.Resource.Id.btnDownload));

        public BankTransferInvoiceDoneFragment() { }

        public BankTransferInvoiceDoneFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public long InvoiceId { get; set; }

        public BankTransferInvoiceDoneFragment(long invoiceId)
        {
            InvoiceId = invoiceId;
        }

        /// <summary>
        /// After the system recreates the fragment through the parameterless constructor, the
        /// invoice is read back from the saved state.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (savedInstanceState != null)
                InvoiceId = savedInstanceState.GetLong("invoiceId");
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutLong("invoiceId", InvoiceId);
            base.OnSaveInstanceState(outState);
        }

        public override void OnResume()
        {
            // The toolbar title is set on every resume, before the base call.
            this.GetMain().SetToolbarTitle(Strings.Fragment_BankTransferInvoiceDone_Title);
            base.OnResume();
        }

        Android.Views.View _rootView = null;
        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            if (_rootView == null)
            {
                // Cached so later OnCreateView calls reuse the view and skip binding again.
                _rootView = inflater.Inflate(Resource.Layout.Fragment_BankTransferInvoiceDone, container, false);
                isFirstLoad = true;
            }
            return _rootView;
        }

        private bool isFirstLoad = false;
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            if (isFirstLoad)
            {
                isFirstLoad = false;
                BindView();
            }
        }

        private void BindView()
        {
            BtnDownload.Click += (sender, args) =>
            {
                TaskExt.RunSafe(DownloadInvoice);
            };
        }

        private async System.Threading.Tasks.Task DownloadInvoice()
        {
            // The URL ends in the invoice id; for InvoiceId 42 it ends in
            // "Registration/BankTransfer/DownloadInvoicePdf/42".
            var url = $"{Data.Helpers.SettingsHelper.SiteUrl}{PazarSettings.GetUrlLocale()}Registration/BankTransfer/DownloadInvoicePdf/{InvoiceId.ToString()}";


            // Mkdirs also creates any missing parent folders.
            Java.IO.File dir = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments), "Invoices");
            if (!dir.Exists())
            {
                dir.Mkdirs();
            }

            // For InvoiceId 42 the file is Invoice42.pdf; a copy from an earlier download is
            // deleted before the new one is written.
            var fileName = $"Invoice{InvoiceId.ToString()}.pdf";
            var file = new Java.IO.File(dir.AbsolutePath, fileName);

            if (file.Exists())
                file.Delete();

            await new DownloadFileCommand()
            {
                Url = url,
                SaveFile = (d) =>
                {
                    try
                    {
                        // Null data writes nothing, and write exceptions are caught here, so the
                        // method goes on to the opening step either way.
                        if (d != null)
                        {
                            System.IO.File.WriteAllBytes(file.AbsolutePath, d);
                        }
                    }
                    catch (Exception) { }
                },
            }.Execute().ConfigureAwait(false);

            var pdfOpenintent = new Android.Content.Intent(Intent.ActionView);
            // GrantReadUriPermission lets the viewer app read the content URI built below.
            pdfOpenintent.SetFlags(pdfOpenintent.Flags | ActivityFlags.ClearTop | ActivityFlags.GrantReadUriPermission);
            // From Android 7 a file:// URI may not leave the app, so the viewer gets a content URI
            // of the app's FileProvider, with read access granted.
            Android.Net.Uri uri = AndroidX.Core.Content.FileProvider.GetUriForFile(Activity, Activity.PackageName + ".fileprovider", file);
            pdfOpenintent.SetDataAndType(uri, "application/pdf");
            // ResolveActivity returns null when no installed app handles this intent.
            ComponentName appToOpenPDF = pdfOpenintent.ResolveActivity(Activity.PackageManager);

            if (appToOpenPDF == null)
            {
                // Falls back to a generic application type when no PDF viewer is found.
                pdfOpenintent.SetDataAndType(uri, "application/*");
                appToOpenPDF = pdfOpenintent.ResolveActivity(Activity.PackageManager);
            }

            if (appToOpenPDF != null)
            {
                try
                {
                    // Started from the fragment with request code 0.
                    this.StartActivityForResult(pdfOpenintent, 0);
                }
                catch (ActivityNotFoundException e)
                {
                    // Covers the case where the resolved app cannot be started after all.
                    Activity.ShowToast($"{Strings.Error_PdfOpen}: {e.Message}");
                }
            }
            else
            {
                // With no app found, the toast gives the saved file path so it can be opened by
                // hand.
                Activity.ShowToast($"{Strings.Error_PdfOpen} {Strings.Error_PdfFindManually}: {file.AbsolutePath}");
            }
        }
    }
}
