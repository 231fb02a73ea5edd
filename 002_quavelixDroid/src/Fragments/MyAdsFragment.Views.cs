/*
 * Lazy accessors for the my-ads fragment's two swipe-refresh layouts, ad list, empty-result panel
 * and image. Each getter resolves its view through FindViewById with its resource id on first read
 * and keeps it in the backing field; later reads return the field.
 */
using Android.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using quavelix.Droid.Extensions;

namespace quavelix.Droid.Fragments
{
	public partial class MyAdsFragment
	{
		private SwipeRefreshLayout _adsSwipeRefreshLayout;
		private ListView _adsListView;
		private SwipeRefreshLayout _noResultsSwipeRefreshLayout;
		private LinearLayout _adsListNoResult;
		private ImageView _imageView1;

		public SwipeRefreshLayout AdsSwipeRefreshLayout
		{
			// A null lookup is not kept, so the next read of the property searches again.
			get { return _adsSwipeRefreshLayout ?? (_adsSwipeRefreshLayout = this.FindViewById<SwipeRefreshLayout>(Resource.Id.AdsSwipeRefreshLayout)); }
		}

		public ListView AdsListView
		{
			get { return _adsListView ?? (_adsListView = this.FindViewById<ListView>(Resource.Id.AdsListView)); }
		}

		public SwipeRefreshLayout NoResultsSwipeRefreshLayout
		{
			get { return _noResultsSwipeRefreshLayout ?? (_noResultsSwipeRefreshLayout = this.FindViewById<SwipeRefreshLayout>(Resource.Id.NoResultsSwipeRefreshLayout)); }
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
