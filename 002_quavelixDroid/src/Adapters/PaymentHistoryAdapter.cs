/*
 * Lists store invoices in a ListView. Each row shows the invoice id, creation date, sum and status
 * under localized labels, plus a download label. Tapping that label builds a download URL and a
 * PDF file name from the invoice id and hands both to the callback given at construction, which
 * does the actual download. Rows are recycled: the row Tag carries the position now shown, so the
 * one click handler attached at inflation always targets the right invoice. Any exception while
 * binding is caught, and the row is returned as far as it was filled.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using quavelix.Data.Queries;
using quavelix.Data.Res;
using quavelix.Data.Shared;

namespace quavelix.Droid.Adapters
{
    public class PaymentHistoryAdapter : BaseAdapter<StoreInvoiceVm>
    {
        Context _context;
        List<StoreInvoiceVm> _storeInvoices;
        /// <summary>
        /// Receives (fileName, url) in that order; when null, tapping download does nothing.
        /// </summary>
        private Func<string, string, Task> _action;

        public PaymentHistoryAdapter(Context context, List<StoreInvoiceVm> storeInvoices, Func<string, string, Task> action)
        {
            this._context = context;
            this._storeInvoices = storeInvoices;
            this._action = action;
        }
        public override StoreInvoiceVm this[int position]
        {
            get { return _storeInvoices[position]; }
        }
        public override int Count
        {
            get { return _storeInvoices.Count; }
        }
        public override long GetItemId(int position)
        {
            return _storeInvoices[position].Id;
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var row = convertView;
            try
            {
                if (row == null)
                {
                    row = LayoutInflater.From(_context).Inflate(Resource.Layout.paymentTemplate, null, false);
                    // The handler is added once per inflated row and reads the row's current
                    // position from its Tag, so a recycled row downloads its own invoice only.
                    row.FindViewById<TextView>(Resource.Id.txt_downloadinvoice).Click += async (s, e) =>
                    {
                        // Nothing follows the await, so resuming off the UI thread through
                        // ConfigureAwait(false) touches no view.
                        await DownloadInvoice(_storeInvoices[(int)row.Tag].Id.ToString()).ConfigureAwait(false);
                    };
                }
                // Set on every call, not only after inflation, because a recycled row can come
                // back for another position.
                row.Tag = position;
                TextView txtInvoicNumber = row.FindViewById<TextView>(Resource.Id.txt_invoice_number);
                TextView _txtInvoiceNumber_val = row.FindViewById<TextView>(Resource.Id.txt_invoice_number_val);
                TextView txtIssueDate = row.FindViewById<TextView>(Resource.Id.txt_issue_date);
                TextView _txtIssueDate_val = row.FindViewById<TextView>(Resource.Id.txt_issue_date_val);
                TextView txtInvoiceAmount = row.FindViewById<TextView>(Resource.Id.txt_invoice_amount);
                TextView _txtInvoiceAmount_val = row.FindViewById<TextView>(Resource.Id.txt_invoice_amount_val);
                TextView txtStatus = row.FindViewById<TextView>(Resource.Id.txt_status);
                TextView _txtStatus_val = row.FindViewById<TextView>(Resource.Id.txt_status_val);
                TextView txtdownload = row.FindViewById<TextView>(Resource.Id.txt_downloadinvoice);

                // Labels are reset on every bind, since the layout's own texts are replaced by the
                // localized strings.
                txtInvoicNumber.Text = Strings.FundsPage_InvoiceNumber;
                txtIssueDate.Text = Strings.FundsPage_DateTimeLabel;
                txtInvoiceAmount.Text = Strings.FundsPage_InvoiceAmount;
                txtStatus.Text = Strings.FundsPage_Status;
                txtdownload.Text = Strings.FundsPage_downloadpdf;
                _txtInvoiceNumber_val.Text = _storeInvoices[position].Id.ToString();
                _txtIssueDate_val.Text = _storeInvoices[position].CreationDate.ToString();
                _txtInvoiceAmount_val.Text = _storeInvoices[position].Sum.ToString();
                _txtStatus_val.Text = _storeInvoices[position].Status.ToString();

            }
            catch (Exception e)
            {
            }
            return row;
        }

        private async Task DownloadInvoice(string id)
        {
            // The parts are joined with no separator added, so SiteUrl and the locale part must
            // bring their own slashes; for id 42 the path ends in
            // "Registration/Payment/DownloadInvoice/42".
            string url = quavelix.Data.Helpers.SettingsHelper.SiteUrl + PazarSettings.GetUrlLocale() + "Registration/Payment/DownloadInvoice/" + id;
            // For id 42 this gives "Invoice42.pdf".
            var fileName = "Invoice" + id + ".pdf";
            if(_action is not null)
            {
                await _action.Invoke(fileName,url).ConfigureAwait(false);
            }
        }
    }
}
