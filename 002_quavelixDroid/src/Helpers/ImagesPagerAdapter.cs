/*
 * Pages through a list of media images, loading each page's picture from a URL built by
 * GetImageUrlQuery. Passing a TableRow to the constructor selects the inline gallery mode: pages
 * are cropped images that open GalleryActivity when tapped, and the row shows one marker per image
 * that OnItemSelected moves as the page changes. Without a TableRow, each page is a zoomable
 * PhotoView sized to the screen. SetImages must run before pages are created, since it supplies
 * the list that Count and InstantiateItem read and rebuilds the markers.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.ViewPager.Widget;
using ImageViews.Photo;
using quavelix.Data.Queries;
using quavelix.Data.SharedModels;
using quavelix.Droid.Components;
using quavelix.Droid.Extensions;
using Square.Picasso;

namespace quavelix.Droid.Helpers
{
    /// <summary>
    /// Pager adapter showing ad images
    /// </summary>
    public class ImagesPagerAdapter : PagerAdapter
    {
        private readonly Activity _activity;
        private List<SimpleMediaModel> Images { get; set; }
        private TableRow GalleryIndicator { get; set; }
        /// <summary>
        /// One marker view per image, in page order; null until SetImages runs with an indicator
        /// row, and empty when there are fewer than two images.
        /// </summary>
        private List<View> GalleryIndicatorMarkers { get; set; }
        /// <summary>
        /// Index of the marker currently shown; reset to 0 whenever the markers are rebuilt.
        /// </summary>
        private int CurrentPosition { get; set; }

        public ImagesPagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {

        }

        public ImagesPagerAdapter()
        {

        }

        /// <summary>
        /// Scale type for inline gallery images; while null, the layout's own scale type is kept.
        /// </summary>
        public ImageView.ScaleType ScaleTypeVal { get; set; }

        /// <summary>
        /// Creates a new instance of <see cref="ImagesPagerAdapter" />
        /// </summary>
        public ImagesPagerAdapter(Activity activity, TableRow galleryIndicator = null)
        {
            _activity = activity;
            GalleryIndicator = galleryIndicator;
        }

        /// <summary>
        /// Determines whether the specified view is from object.
        /// </summary>
        public override bool IsViewFromObject(View view, Java.Lang.Object objectValue)
        {
            // InstantiateItem returns the page view itself as the key object, so a page matches
            // only its own view.
            return view.Equals(objectValue);
        }

        /// <summary>
        /// Stores the given list as is; notifying afterwards makes the pager recount and rebuild
        /// its pages.
        /// </summary>
        public void SetImages(List<SimpleMediaModel> images)
        {
            Images = images;

            if (GalleryIndicator != null)
                UpdateGalleryIndicator();

            NotifyDataSetChanged();
        }

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            var layoutInflater = (LayoutInflater)_activity.GetSystemService(Context.LayoutInflaterService);
            
            if (GalleryIndicator != null) // resizable gallery images
            {
                // The image URL asks for the container's size, while the displayed bitmap is
                // resized to 800×600 and center-cropped.
                int width = container.Width;
                int height = container.Height;

                var galleryImageUrl = new GetImageUrlQuery(Images[position])
                {
                    Width = width,
                    Height = height
                }.Execute();

                View galleryView = layoutInflater.Inflate(Resource.Layout.GalleryFragment, container, false);
                var galleryImage = galleryView.FindViewById<ImageView>(Resource.Id.AdImage);
                galleryImage.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                
                // scale to screen
                if (ScaleTypeVal != null) galleryImage.SetScaleType(ScaleTypeVal);
                galleryImage.SetBackgroundColor(Android.Graphics.Color.Black);

                try
                {
                    // fix for first images for newly loaded
                    Picasso3Http.With(_activity).CancelRequest(galleryImage);

                    Picasso3Http.With(_activity)
                        .Load(galleryImageUrl)
                        .Error(Resource.Drawable.ic_no_image)
                        .Resize(800, 600)
                        .CenterCrop()
                        .Into(galleryImage);
                }
                catch (Exception)
                {
                    // If setting up the load throws, the image is made invisible instead of
                    // showing the error drawable.
                    galleryImage.Visibility = ViewStates.Invisible;
                }

                // Tapping hands the whole list to GalleryActivity through its static Images before
                // starting it, since the intent carries no data.
                galleryImage.Click += (sender, args) =>
                {
                    var intent = new Intent(_activity, typeof(GalleryActivity));
                    GalleryActivity.Images = Images;
                    _activity.StartActivity(intent);
                };

                container.AddView(galleryView);

                return galleryView;
            }
            else // original size
            {
                // Requests the image at the real screen size and bounds the displayed bitmap to
                // the screen width and three quarters of its height, shrinking only. Example: a
                // 1080×1920 screen gives a bound of 1080×1440.
                var realSize = _activity.GetRealScreenSize();

                var originalImageUrl = new GetImageUrlQuery(Images[position])
                {
                    Width = realSize.X,
                    Height = realSize.Y
                }.Execute();

                View originalView = layoutInflater.Inflate(Resource.Layout.GalleryOriginalSizeFragment, container, false);
                var originalImagePhotoView = originalView.FindViewById<PhotoView>(Resource.Id.AdImage);

                originalImagePhotoView.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                originalImagePhotoView.SetBackgroundColor(Android.Graphics.Color.Black);

                try
                {
                    int height = (int) (realSize.Y * .75);
                    
                    Picasso3Http.With(_activity).CancelRequest(originalImagePhotoView);
                    
                    Picasso3Http.With(_activity)
                        .Load(originalImageUrl)
                        .Error(Resource.Drawable.ic_no_image)
                        .Resize(realSize.X, height)
                        .OnlyScaleDown()
                        .Into(originalImagePhotoView);
                }
                catch (Exception)
                {
                    originalImagePhotoView.Visibility = ViewStates.Invisible;
                }

                container.AddView(originalView);

                return originalView;
            }
        }

        public override int Count
        {
            get { return Images?.Count ?? 0; }
        }

        public bool GalleryOnClick { get; set; }

        /// <summary>
        /// Destroy the item.
        /// </summary>
        /// <param name="container">Container.</param>
        /// <param name="position">Position.</param>
        /// <param name="objectValue">Object value.</param>
        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object objectValue)
        {
            // Pages are added directly to the container in InstantiateItem, so removing the view
            // is the whole cleanup.
            container.RemoveView((View)objectValue);
        }

        /// <summary>
        /// Hides the previous marker with a fade-out and shows the new one with a fade-in; the
        /// count checks skip markers that do not exist, so with fewer than two images the call only
        /// records the position.
        /// </summary>
        public void OnItemSelected(int position)
        {
            if (GalleryIndicatorMarkers == null)
                return;

            if (GalleryIndicatorMarkers.Count > CurrentPosition)
            {
                GalleryIndicatorMarkers[CurrentPosition].Visibility = ViewStates.Invisible;

                var animation = AnimationUtils.LoadAnimation(_activity, Android.Resource.Animation.FadeOut);
                GalleryIndicatorMarkers[CurrentPosition].Animation = animation;
            }

            CurrentPosition = position;

            if (GalleryIndicatorMarkers.Count > CurrentPosition)
            {
                GalleryIndicatorMarkers[CurrentPosition].Visibility = ViewStates.Visible;

                var animation = AnimationUtils.LoadAnimation(_activity, Android.Resource.Animation.FadeIn);
                GalleryIndicatorMarkers[CurrentPosition].Animation = animation;
            }
        }

        /// <summary>
        /// Clears old markers and returns to the first page. With two or more images the row gets
        /// one marker per image with only the first visible; with zero or one image the row is
        /// collapsed.
        /// </summary>
        private void UpdateGalleryIndicator()
        {
            GalleryIndicator.RemoveAllViews();
            GalleryIndicatorMarkers = new List<View>();
            CurrentPosition = 0;

            if ((Images?.Count ?? 0) > 1)
            {
                View view = CreateGalleryIndicatorMarker(1, ViewStates.Visible);
                GalleryIndicator.AddView(view);
                GalleryIndicatorMarkers.Add(view);

                for (int i = 1; i < Images.Count; i++)
                {
                    view = CreateGalleryIndicatorMarker(i + 1, ViewStates.Invisible);
                    GalleryIndicator.AddView(view);
                    GalleryIndicatorMarkers.Add(view);
                }

                GalleryIndicator.Visibility = ViewStates.Visible;
            }
            else
            {
                GalleryIndicator.Visibility = ViewStates.Gone;
            }
        }

        private View CreateGalleryIndicatorMarker(int number, ViewStates visibility)
        {
            var viewMarker = new View(_activity);
            // The number passed is the TableRow column index, so markers fill columns 1 through
            // the image count.
            var viewMarkerParams = new TableRow.LayoutParams(number);

            // Zero width with weight 1 shares the row width equally among the markers; each is 8
            // px tall and white.
            viewMarkerParams.Weight = 1;
            viewMarkerParams.Height = 8;
            viewMarkerParams.Width = 0; // default LayoutParams.width is 0

            viewMarker.LayoutParameters = viewMarkerParams;
            viewMarker.Visibility = visibility;

            var colorMarker = ContextCompat.GetColor(_activity, Resource.Color.white);
            viewMarker.SetBackgroundColor(new Android.Graphics.Color(colorMarker));

            return viewMarker;
        }
    }
}
