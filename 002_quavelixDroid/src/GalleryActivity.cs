/*
 * Shows a full-screen, swipeable pager over the static Images list and opens at the static
 * CurrentItem. OnCreate reads both statics, so they must be set before the activity starts. Page
 * changes write back to CurrentItem, so the position is still readable after the activity closes.
 * Lifecycle points record breadcrumbs to Crashlytics, and the saved-state size is recorded as
 * well.
 */
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using quavelix.Data.SharedModels;
using quavelix.Droid.Components;
using quavelix.Droid.Components.Bridge;
using quavelix.Droid.Helpers;

namespace quavelix.Droid
{
    [Activity(Label = "Quavelix", NoHistory = false)]
    public class GalleryActivity : Activity
    {
        RelativeLayout _relativeLayout;
        CymerioViewPager _gallery;
        RelativeLayout _closeButton;
        ImageView _closeIcon;

        ImagesPagerAdapter ImageAdapter;

        /// <summary>
        /// Each property looks up its view with FindViewById and caches the result in its backing
        /// field. While the lookup returns null, for example before SetContentView, nothing is
        /// cached and the next access tries again.
        /// </summary>
        public RelativeLayout relativeLayout { get { return _relativeLayout ?? (_relativeLayout = FindViewById<RelativeLayout>(Resource.Id.RegularGalleryRelativeLayout)); } }
        public CymerioViewPager Gallery { get { return _gallery ?? (_gallery = FindViewById<CymerioViewPager>(Resource.Id.Gallery)); } }
        public RelativeLayout CloseButton { get { return _closeButton ?? (_closeButton = FindViewById<RelativeLayout>(Resource.Id.CloseButton)); } }
        public ImageView CloseIcon { get { return _closeIcon ?? (_closeIcon = FindViewById<ImageView>(Resource.Id.CloseIcon)); } }

        /// <summary>
        /// The ids of the pager and its indicator row, shared with the ad page's inline gallery.
        /// </summary>
        public static int GalleryViewPagerId => Resource.Id.Gallery;

        public static int GalleryIndicatorTableId => Resource.Id.GalleryIndicatorTable;

        /// <summary>
        /// Both statics are shared by all instances and outlive the activity. They are the only way
        /// the gallery receives its images and start position.
        /// </summary>
        public static int CurrentItem { get; set; }
        public static List<SimpleMediaModel> Images { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            Crashlytics.Crashlytics.SetString("CurrentActivity", "Gallery");
            Crashlytics.Crashlytics.SetString("WhereLast", "Create GalleryActivity");
            base.OnCreate(savedInstanceState);
            Bridge.restoreInstanceState(this, savedInstanceState);

            // RequestWindowFeature has to run before SetContentView, otherwise Android throws.
            RequestWindowFeature(Android.Views.WindowFeatures.NoTitle);
            Window.SetFlags(Android.Views.WindowManagerFlags.Fullscreen, Android.Views.WindowManagerFlags.Fullscreen);
            SetContentView(Resource.Layout.activity_gallery);

            var gallery = FindViewById<CymerioViewPager>(Resource.Id.Gallery);

            ImageAdapter = new ImagesPagerAdapter(this, null);
            ImageAdapter.SetImages(Images);
            gallery.Adapter = ImageAdapter;
            // The position is set after the adapter is attached, because before that the pager has
            // no pages to select.
            gallery.CurrentItem = CurrentItem;
            // Keeps the static index in step with swipes. If the gallery is reopened without
            // resetting it, it resumes on the last viewed image.
            gallery.PageSelected += (sender, args) => { CurrentItem = args.Position; };

            CloseButton.Click += (sender, args) =>
            {
                Finish();
            };
        }


        protected override void OnPause()
        {
            Crashlytics.Crashlytics.SetString("WhereLast", "Pause GalleryActivity");
            base.OnPause();
        }

        protected override void OnResume()
        {
            Crashlytics.Crashlytics.SetString("WhereLast", "Resume GalleryActivity");
            base.OnResume();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // The bundle is copied into a temporary Parcel only to measure its byte size. This
            // happens before base and Bridge add their entries, so the logged size covers only
            // what outState held on entry.
            Android.OS.Parcel parcel = Android.OS.Parcel.Obtain();
            parcel.WriteBundle(outState);
            int size = parcel.DataSize();
            Crashlytics.Crashlytics.SetString("GalleryParcel", size.ToString());

            base.OnSaveInstanceState(outState);
            Bridge.saveInstanceState(this, outState);
        }
    }
}
