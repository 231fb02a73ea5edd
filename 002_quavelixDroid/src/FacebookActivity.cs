using Android.App;
using Android.Content.PM;

//this activity is automatically added to the Android manifest.

namespace quavelix.Droid {
    /// <summary>
    /// The empty class exists for this attribute; Name fixes the manifest entry's exact class name.
    /// </summary>
    [Activity(Name = "com.facebook.FacebookActivity", Label = "GallaDex Shqipëri",
        Theme = "@android:style/Theme.Translucent.NoTitleBar",
        ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation
            | ConfigChanges.ScreenLayout | ConfigChanges.ScreenSize)]
    public class FacebookActivity { }
}
