/*
 * Lazy accessors for the saved-ads fragment's list, empty-result panel and image; each finds its
 * view by resource id on first read and caches it in the field.
 */
using Android.Widget;
using quavelix.Droid.Extensions;

namespace quavelix.Droid.Fragments
{
	public partial class SavedAdsFragment
	{
		private ListView _adsListView;
		private LinearLayout _adsListNoResult;
		private ImageView _imageView1;

		public ListView AdsListView
		{
			get { return _adsListView ?? (_adsListView = this.FindViewById<ListView>(Resource.Id.AdsListView)); }
		}

		public LinearLayout AdsListNoResult
		{
			get { return _adsListNoResult ?? (_adsListNoResult = this.FindViewById<LinearLayout>(Resource.Id.AdsListNoResult)); }
		}

		public ImageView imageView1
		{
			get { return _imageView1 ?? (_imageView1 = this.FindViewById<ImageView>(Resource.Id.imageView1)); }
		}
	}
}
