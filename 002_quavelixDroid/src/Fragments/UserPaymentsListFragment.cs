/*
 * Shows the user's payment invoices and lets each row save and open a PDF. OnViewCreated first
 * awaits the invoice query, then BindView gives the adapter both the items and the SavePdf
 * delegate, which takes a file name and a download link. SavePdf deletes any existing file of that
 * name in the public Downloads directory, downloads the bytes with the cookies stored for the
 * link's host, checks storage permission, and writes the file. It then looks for an activity to
 * view the file, first as a PDF and then as any application type. Download and permission errors
 * go to Crashlytics instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Crashlytics;
using Java.IO;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using quavelix.Data.Base;
using quavelix.Data.Queries;
using quavelix.Data.Res;
using quavelix.Data.Shared;
using quavelix.Droid.Adapters;
using quavelix.Droid.Extensions;
using Environment = Android.OS.Environment;
using Uri = Android.Net.Uri;

#pragma warning disable CS0618 // Type or member is obsolete


namespace quavelix.Droid.Fragments
{
    public class UserPaymentsListFragment : BaseFragment
    {
        View _rootView;
        ListView _listView;
        /// <summary>
        /// Stays null if the query fails; BindView then passes null to the adapter.
        /// </summary>
        List<StoreInvoiceVm> _paymentListItems;
        /// <summary>
        /// Set in BindView and handed to the adapter; its parameters are the file name, then the
        /// link.
        /// </summary>
        Func<string, string, Task> _savePdfAction;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

        }


        public async override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Awaited before BindView so the adapter is built with the loaded items.
            await GetPaymentsAsync();

            BindView();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The inflated view is cached, so the layout is inflated only once per fragment
            // instance and is reused when the view is recreated.
            if (_rootView == null)
            {
                base.OnCreateView(inflater, container, savedInstanceState);
                _rootView = inflater.Inflate(Resource.Layout.UserPaymentsFragmentLayout, container, false);
            }


            return _rootView;
        }

        void BindView()
        {
            _savePdfAction = SavePdf;

            _listView = _rootView.FindViewById<ListView>(Resource.Id._UserPaymentsFragment_listView);


            _listView.Adapter = new PaymentHistoryAdapter(Context, _paymentListItems, _savePdfAction);


        }


        async Task GetPaymentsAsync()
        {
            // Only the first page of invoices is requested.
            var result = await new GetAdvertiserCreditsQuery { Page = 1 }.Execute()
                                                                         .ConfigureAwait(false);
            if (result.Success)
            {
                _paymentListItems = result.Data.Items;
            }
        }

        async Task SavePdf(string filename, string link)
        {
            var builder = new StrictMode.VmPolicy.Builder();
            StrictMode.SetVmPolicy(builder.Build());
            StrictMode.AllowThreadDiskReads();
            StrictMode.AllowThreadDiskWrites();

            Java.IO.File pathFile = Environment.GetExternalStoragePublicDirectory(Environment.DirectoryDownloads);
            var path = pathFile.AbsolutePath;
            if (!pathFile.Exists())
            {
                pathFile.Mkdirs();
            }

            var file = new Java.IO.File(path, filename);
            file.SetReadable(true);

            // An existing file with the same name is deleted so the new download replaces it.
            if (file.Exists())
            {
                file.Delete();
            }

            // Built from the path before the download; it points at that path whether or not the
            // write succeeds.
            var uri = Uri.FromFile(file);

            // Null on a non-OK status or an exception; nothing is written then, but the open
            // intent is still attempted.
            var bytes = await DownloadFileAsync(link)
                        .ConfigureAwait(false);

            // Runs after the download and before the write; its outcome is not inspected, and an
            // exception from the write is caught below.
            await CheckPermissions()
                  .ConfigureAwait(false);

            try
            {
                if (bytes != null)
                    System.IO.File.WriteAllBytes(file.AbsolutePath, bytes);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }

            var pdfOpenintent = new Intent(Intent.ActionView);

            pdfOpenintent.AddFlags(ActivityFlags.GrantReadUriPermission);
            pdfOpenintent.SetDataAndType(uri, "application/pdf");
            // SetFlags replaces all flags, so the current flags, including the read grant added
            // above, are ORed back in.
            pdfOpenintent.SetFlags(pdfOpenintent.Flags | ActivityFlags.ClearTop | ActivityFlags.NewDocument | ActivityFlags.NewTask);

            var appToOpenPdf = pdfOpenintent.ResolveActivity(Activity.PackageManager);

            if (appToOpenPdf == null)
            {
                pdfOpenintent.SetDataAndType(uri, "application/*");
                appToOpenPdf = pdfOpenintent.ResolveActivity(Activity.PackageManager);
            }

            if (appToOpenPdf != null)
                try
                {
                    StartActivityForResult(pdfOpenintent, 0);
                }
                catch (ActivityNotFoundException e)
                {
                    Activity.ShowToast(Strings.Error_PdfOpen + ": " + e.Message);
                }
                catch (Exception exc)
                {
                    Activity.ShowToast(Strings.Error_PdfOpen + ": " + exc.Message);
                }
            else
                Activity.ShowToast(Strings.Error_PdfOpen + " " + Strings.Error_PdfFindManually + ": " + file.AbsolutePath);
        }


        /// <summary>
        /// The rationale result is discarded; permission is requested whenever the status is
        /// anything other than Granted.
        /// </summary>
        async Task CheckPermissions()
        {
            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage)
                                                   .ConfigureAwait(false);
                if (status != PermissionStatus.Granted)
                {
                    await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage).ConfigureAwait(false);

                    await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage)
                                                        .ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                //Something went wrong
                Crashlytics.Crashlytics.SetString("UserPaymentsListFragment-CheckPermissions issue", ex.Message.ToString());
            }
        }

        async Task<byte[]> DownloadFileAsync(string url)
        {
            // A malformed link throws UriFormatException here, outside the try block below.
            var uri = new System.Uri(url);

            var handler = new HttpClientHandler();
            var cookieContainer = new CookieContainer();
            handler.CookieContainer = cookieContainer;
            handler.UseCookies = true;

            // Cookies stored for the link's authority (host and port) are added to this handler's
            // container, so the request sends them.
            cookieContainer.Add(uri, PazarSettings.GetCookiesCollection(uri.Authority));


            using (var client = new HttpClient(handler))
            {
                try
                {
                    var result = await client.GetAsync(uri).ConfigureAwait(false);

                    // Only exactly 200 counts; any other status, including other 2xx codes, falls
                    // through to return null.
                    if (result.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        return await result.Content.ReadAsByteArrayAsync()
                                           .ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    Crashlytics.Crashlytics.SetString("UserPaymentsListFragment-DownloadFileAsync issue", ex.Message.ToString());
                }
            }


            return null;
        }
    }
}
