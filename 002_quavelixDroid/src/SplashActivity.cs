/*
 * Runs the app's launch screen. It checks the installed app version against a server minimum,
 * compares a server data version with the stored one, and then either opens MainActivity directly
 * or shows a list of language buttons. OnCreate sets window flags and screen density, and each
 * OnResume runs ViewOnResume. Failed requests report through DisplayError, whose Retry button
 * calls OnResume again. SetLanguage stores the chosen language and refreshes currencies,
 * categories, makes and locations before RunMainActivity starts MainActivity in a new task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.Content;
using AndroidX.AppCompat.App;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Crashlytics;
using quavelix.Data;
using quavelix.Data.Base;
using quavelix.Data.Bindings;
using quavelix.Data.Commands;
using quavelix.Data.Extensions;
using quavelix.Data.Queries;
using quavelix.Data.Res;
using quavelix.Data.Shared;
using quavelix.Droid.Extensions;
using quavelix.Droid.Helpers;
using quavelix.Droid.Platform;
using AlertDialog = Android.App.AlertDialog;

namespace quavelix.Droid
{
    /// <summary>
    /// MainLauncher makes this the entry screen. NoHistory keeps it out of the back stack, so
    /// leaving MainActivity never returns here.
    /// </summary>
    [Activity(
        Theme = "@style/Theme.Quavelix.Splash_Galladex_al",
        MainLauncher = true,
        ScreenOrientation = ScreenOrientation.Locked,
        Icon = "@drawable/pazar_logo",
        NoHistory = true
    )]
    public class SplashActivity : AppCompatActivity
    {
        /// <summary>
        /// Set by the data-version query in ViewOnResume and read again later in the same pass,
        /// when the new version is written to PazarSettings.AppVersion after the language list
        /// loads.
        /// </summary>
        private ResultData<string> serverVersion;
        /// <summary>
        /// True when the server data version differs from the stored one. It forces the language
        /// list to be fetched again and is copied into CleanDbNow.
        /// </summary>
        private bool versionDifferent;
        private ResultData<List<GetCultureChangeLinksQuery.Response>> list;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Crashlytics is started before anything else, so the LogException calls in the update
            // dialog report through it.
            Fabric.Fabric.With(this, new Crashlytics.Crashlytics());
            Window.ClearFlags(WindowManagerFlags.TranslucentStatus);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop) // greater than or = 5.0 set the windows color
                Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            StaticPersistance.Density = Resources.DisplayMetrics.Density;
        }

        /// <summary>
        /// OnResume runs on every return to the foreground and on each Retry tap, so the whole
        /// startup check is repeated every time.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();
            await TaskExt.RunSafe(ViewOnResume).ConfigureAwait(false);
        }
        
        private async Task ViewOnResume()
        {
            try
            {
                // Passed to every query and command below, so a failed request shows the Retry
                // dialog built by DisplayError.
                void onError(HttpMessageBase.ResponseError error) => DisplayError(this, error);

                // The locale is set on every pass, before any query; the user's own choice is
                // applied later through UpdateCulture.
                PazarSettings.SetLocale("sq");

                var appMinVersion = await new GetAppMinVersionQuery().Execute(onError).ConfigureAwait(false);
                var appCurrentVersion = this.GetAppVersion();

                // Without a minimum version, nothing further runs on this pass.
                if (!appMinVersion.Success) return;

                // An installed version lower than the server minimum blocks startup with a dialog
                // that offers only update or quit.
                if (appCurrentVersion < appMinVersion.Data)
                {
                    this.RunOnUi(() =>
                    {
                        // On Android, a dialog shown for an activity that is finishing fails, so
                        // the check is made both before building the dialog and again right before
                        // Show.
                        if (IsFinishing)
                            return;

                        AlertDialog.Builder outdatedDialog = new AlertDialog.Builder(this);
                        outdatedDialog.SetTitle(Strings.AppVersionOutdated_Title);
                        // Not cancelable, so the user cannot dismiss the dialog and carry on with
                        // an outdated app.
                        outdatedDialog.SetCancelable(false);
                        outdatedDialog.SetPositiveButton(Strings.AppVersionOutdated_UpdateButton, (sender, args) =>
                            {
                                try
                                {
                                    // In this case the link can be accessed from both Tablets and Phones 
                                    Intent intent = new Intent(Intent.ActionView,
                                        Android.Net.Uri.Parse(string.Format("market://details?id={0}",
                                            "al.galladex")));
                                    // If no installed app handles the market: URI, StartActivity
                                    // throws ActivityNotFoundException, which is handled below.
                                    StartActivity(intent);
                                }
                                catch (ActivityNotFoundException ex)
                                {
                                    // The fallback dialog offers only a quit button, so startup
                                    // cannot continue without an update.
                                    AlertDialog.Builder dialogException = new AlertDialog.Builder(this);
                                    dialogException.SetTitle(Strings.AppVersionOutdated_NoGooglePlay);
                                    dialogException.SetCancelable(false);
                                    dialogException.SetNegativeButton(Strings.AppVersionOutdated_QuitButton, (o, eventArgs) =>
                                    {
                                        Finish();
                                    });
                                    dialogException.Show();
                                    Crashlytics.Crashlytics.LogException(new Java.Lang.Throwable("Splash activity: " + ex.Message));
                                }
                                catch (Java.Lang.Exception ex)
                                {
                                    Crashlytics.Crashlytics.LogException(new Java.Lang.Throwable("Splash activity: " + ex.Message));
                                }
                            })
                            .SetNegativeButton(Strings.AppVersionOutdated_QuitButton, (sender, args) =>
                            {
                                Finish();
                            });

                        if (IsFinishing)
                            return;
                        outdatedDialog.Show();
                    });
                    // Returning here keeps an outdated app from ever reaching the data-version
                    // check.
                    return;
                }

                try
                {
                    serverVersion = await new GetAppDataVersionQuery().Execute(onError).ConfigureAwait(false);
                    if (!serverVersion.Success) return;

                    var localVersion = PazarSettings.AppVersion;
                    // For example, a server version of "5" and a stored version of "4" set this to
                    // true; equal values take the fast path further down when a language is
                    // stored.
                    versionDifferent = serverVersion.Data != localVersion;

                    // The cookies are looked up by the site URL's authority, that is, its host
                    // plus any port.
                    var cookies = PazarSettings.GetCookiesCollection(new Uri(Data.Helpers.SettingsHelper.SiteUrl).Authority);
                    var cookiesCollection = cookies.OfType<Cookie>().ToList();

                    // With no PazarAdvAuth cookie for the site, the stored user name, login flag
                    // and advertiser id are cleared, so the app starts logged out.
                    if (cookiesCollection.Exists(r => r.Name == "PazarAdvAuth") == false)
                    {
                        PazarSettings.UserName = null;
                        PazarSettings.IsLoggedIn = false;
                        PazarSettings.AdvertiserId = 0;
                    }

                    PazarSettings.CleanDbNow = versionDifferent;
                }
                catch (Exception exception)
                {
                    // The awaits above may leave this on a pool thread, so the dialog is built on
                    // the UI thread; its only button quits, so startup stops here.
                    this.RunOnUi(() =>
                    {
                        AlertDialog.Builder errorDialog = new AlertDialog.Builder(this);
                        errorDialog.SetTitle(exception.Message);
                        errorDialog.SetCancelable(false);
                        errorDialog.SetNegativeButton(Strings.AppVersionOutdated_QuitButton, (o, eventArgs) => { Finish(); });
                        errorDialog.Show();
                    });
                    return;
                }

                // The stored language from a previous run; it is null if none was saved.
                var selectedLanguage = LocalDb.Language;

                // Fast path: a stored language with an unchanged data version skips the language
                // list and the system settings update.
                if (selectedLanguage != null && !versionDifferent)
                {
                    await SetLanguage(selectedLanguage, onError).ConfigureAwait(false);
                    RunMainActivity();
                    return;
                }

                bool runMain = false;
                var languages = await new GetCultureChangeLinksQuery().Execute(onError).ConfigureAwait(false);
                if (languages.Success == false)
                    return;

                // The count is saved even when several languages follow and the user still has to
                // choose.
                PazarSettings.LanguagesCount = languages.Data.Count;
                // With exactly one culture returned, it is chosen automatically and MainActivity
                // starts without any buttons being shown.
                if (languages.Data.Count == 1)
                {
                    selectedLanguage = languages.Data.First().CultureValue;
                    runMain = true;
                }
                
                // When several languages exist, selectedLanguage is still the stored value, or
                // null, at this point; the real choice comes from a button.
                LocaleUtils.UpdateCulture(this, selectedLanguage);
                // The new version is saved only after the language list loads. If a step before
                // this fails, the old value stays and the next pass still sees a difference.
                PazarSettings.AppVersion = serverVersion.Data;

                await new UpdateBasicSystemSettingCommand().Execute(onError).ConfigureAwait(false);
                StaticPersistance.Reset();

                if (runMain)
                {
                    await SetLanguage(selectedLanguage, onError).ConfigureAwait(false);
                    RunMainActivity();
                    return;
                }

                // Builds the language screen. It is called through RunOnUi at the end of the
                // method, because it touches views.
                void ShowLanguages()
                {
                    if (IsFinishing)
                        return;

                    SetContentView(Resource.Layout.activity_splash);
                    var view = Window.DecorView.RootView;
                    var layout = view.FindViewById<LinearLayout>(Resource.Id.children);
                    
                    var imgIcon = view.FindViewById<ImageView>(Resource.Id.icon);
                    // In landscape, AddRule with 0 drops the centering rule and the two rules with
                    // 1 pin the icon to the top center.
                    if (Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape)
                    {
                        var iconParams = imgIcon.LayoutParameters as RelativeLayout.LayoutParams;
                        if (iconParams != null)
                        {
                            iconParams.AddRule(LayoutRules.CenterInParent, 0);
                            iconParams.AddRule(LayoutRules.AlignParentTop, 1);
                            iconParams.AddRule(LayoutRules.CenterHorizontal, 1);
                            imgIcon.LayoutParameters = iconParams;
                        }
                    }

                    // Each language gets one full-width button followed by a 4-pixel divider.
                    for (int index = 0; index < languages.Data.Count; index++)
                    {
                        Button languageButton = new Button(this, null, Resource.Style.RoundCornerMaterialButtonStyle)
                        {
                            LayoutParameters = new LinearLayout.LayoutParams(
                                LinearLayout.LayoutParams.MatchParent,
                                LinearLayout.LayoutParams.WrapContent){ TopMargin = 25},
                        };
                        languageButton.SetPadding(10, 20, 10, 10);
                        languageButton.SetTextSize(ComplexUnitType.Sp, 20);
                        languageButton.SetTypeface(Android.Graphics.Typeface.Create("sans-serif-light", Android.Graphics.TypefaceStyle.Normal), Android.Graphics.TypefaceStyle.Normal);
                        languageButton.Gravity = GravityFlags.CenterHorizontal;

                        languageButton.SetText(languages.Data[index].CultureDisplay, TextView.BufferType.Normal);
                        languageButton.SetTextColor(new Android.Graphics.Color(ContextCompat.GetColor(this, Resource.Color.secondaryLightTextColor)));
                        languageButton.SetBackgroundColor(Android.Graphics.Color.White);
                        // The button id is the language's index in languages.Data.
                        languageButton.Id = index;
                        // Copied into a per-iteration local so each button's handler uses its own
                        // culture value.
                        var lang = languages.Data[index].CultureValue;

                        void OnClick(object sender, EventArgs args)
                        {
                            // An invisible view gets no touch events, so hiding the list stops a
                            // second tap from starting another SetLanguage run.
                            layout.Visibility = ViewStates.Invisible;
                            languageButton.SetBackgroundColor(Android.Graphics.Color.LightGray);
                            TaskExt.RunSafe(async () =>
                            {
                                await SetLanguage(lang, onError).ConfigureAwait(false);
                                RunMainActivity();
                            });
                        }

                        languageButton.Click += OnClick;
                        
                        layout.AddView(languageButton);
                        var divider = new View(this)
                        {
                            LayoutParameters = new LinearLayout.LayoutParams(
                                LinearLayout.LayoutParams.MatchParent,
                                4)
                        };
                        divider.SetBackgroundColor(new Android.Graphics.Color(ContextCompat.GetColor(this, Resource.Color.dividerLightColor)));
                        layout.AddView(divider);
                    }


                    // The whole list fades in over 1000 ms.
                    var fadeIn = AnimationUtils.LoadAnimation(ApplicationContext, Android.Resource.Animation.FadeIn);
                    fadeIn.Duration = 1000;
                    layout.Animation = fadeIn;
                    layout.Visibility = ViewStates.Visible;
                }

                // Reached only on the path that shows the language list. The showcases and the
                // static ad item list are reset before it appears.
                AppExtras.Showcases.Showcase.ResetAll(this);
                AdListViewAdapter.TheItems = new List<Data.SharedModels.ListingSearchAdVm>();
                this.RunOnUi(ShowLanguages);
            }
            catch (Java.Lang.Exception exception)
            {
                this.RunOnUi(() =>
                {
                    AlertDialog.Builder errorDialog = new AlertDialog.Builder(this);
                    errorDialog.SetTitle(exception.Message);
                    errorDialog.SetCancelable(false);
                    errorDialog.SetNegativeButton(Strings.AppVersionOutdated_QuitButton, (o, eventArgs) => { Finish(); });
                    errorDialog.Show();
                });
            }

        }

        /// <summary>
        /// Static, with the activity passed in, so the same handler serves every request made by
        /// ViewOnResume.
        /// </summary>
        private static void DisplayError(SplashActivity context, HttpMessageBase.ResponseError error)
        {
            context.RunOnUi(() =>
            {
                if (context.IsFinishing)
                    return;

                AlertDialog.Builder dialogConnectionFailure = new AlertDialog.Builder(context);
                dialogConnectionFailure.SetTitle(error.Message);
                dialogConnectionFailure.SetCancelable(false);
                dialogConnectionFailure.SetNegativeButton("Retry", (sender, args) =>
                {
                    // Retry calls OnResume directly, which runs the whole ViewOnResume sequence
                    // again from the locale step.
                    context.OnResume();
                });

                if (context.IsFinishing)
                    return;

                dialogConnectionFailure.Show();
            });
        }

        private void RunMainActivity()
        {
            RunOnUiThread(() =>
            {
                Intent intent = new Intent(this, typeof(MainActivity));
                // ClearTask with NewTask makes MainActivity the root of a fresh task, so nothing
                // from the splash task remains.
                intent.SetFlags(intent.Flags | ActivityFlags.ClearTask | ActivityFlags.NewTask);
                StartActivity(intent);
            });
        }
        
        private async Task SetLanguage(string value, Action<HttpMessageBase.ResponseError> onError)
        {
            // The culture change is posted to the UI thread, while the language is stored at once;
            // the four update commands then run one after another, each awaited before the next.
            RunOnUiThread(() => LocaleUtils.UpdateCulture(this, value));
            LocalDb.Language = value;
            await new UpdateCurrenciesCommand().Execute(onError).ConfigureAwait(false);
            await new UpdateCategoriesCommand().Execute(onError);
            await new UpdateMakesCommand().Execute(onError);
            await new UpdateLocationsCommand().Execute(onError).ConfigureAwait(false);
        }
    }
}
