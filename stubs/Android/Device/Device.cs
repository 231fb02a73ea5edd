// Stand-in for an Android phone (the device): the program that runs the app on the Android stand-in. It creates the
// app's [Application] class, launches its [Activity(MainLauncher = true)], and takes typed commands (screen, tap,
// longtap, type, check, pick, menu, drawer, back, dialog, push, wait, quit, plus refresh, scroll, notification, boot, view). After
// each command it runs the main-thread queue until idle (also waiting for HTTP requests in flight, with a timeout).
// Tests use the same methods in-process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.DrawerLayout.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using AndroidX.ViewPager.Widget;

namespace AndroidStandIn
{
    /// <summary>A stand-in sign-in account (Facebook's "me").</summary>
    public class SocialAccount
    {
        public string UserId { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }

    public partial class Device : IDisposable
    {
        /// <summary>The photo file the next pick or camera shot returns (then cleared); null means the user cancels.</summary>
        public static string NextPhoto { get; set; }

        /// <summary>The account a Facebook login answers with; null makes the login cancel.</summary>
        public static SocialAccount FacebookAccount { get; set; } = new SocialAccount
        {
            UserId = "1000001", Email = "facebook.user@example.com", FirstName = "Test", LastName = "User",
        };

        private readonly string _previousHome;
        private bool _started;

        /// <param name="dataDir">
        /// The app's data folder; a new temporary one when null. HOME is set to it while the app runs, so
        /// SpecialFolder.Personal (where the app keeps its database and settings) is DATA/Documents; SharedPreferences are
        /// in DATA/shared_prefs.
        /// </param>
        public Device(string dataDir = null)
        {
            DataDir = Path.GetFullPath(dataDir ?? Path.Combine(Path.GetTempPath(), "quavelix-device-" + Guid.NewGuid().ToString("N")));
            Directory.CreateDirectory(DataDir);
            // .NET on Linux maps SpecialFolder.Personal to $HOME/Documents and answers "" while it does not exist.
            Directory.CreateDirectory(Path.Combine(DataDir, "Documents"));
            _previousHome = Environment.GetEnvironmentVariable("HOME");
        }

        public string DataDir { get; }

        /// <summary>How long the queue must stay empty to count as idle after a command.</summary>
        public TimeSpan Settle { get; set; } = TimeSpan.FromMilliseconds(200);

        /// <summary>The longest a command waits for the app to become idle.</summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>Whether the simulated network is up (ConnectivityManager).</summary>
        public bool Online { get => Android.Net.ConnectivityManager.Online; set => Android.Net.ConnectivityManager.Online = value; }

        /// <summary>The app's Resources folder, when the XML is not embedded in the app assembly.</summary>
        public string ResourcesDir { get; set; }

        /// <summary>Loads the app assembly from a file and starts it.</summary>
        public string Start(string appAssemblyPath)
        {
            var full = Path.GetFullPath(appAssemblyPath);
            var dir = Path.GetDirectoryName(full);
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                var candidate = Path.Combine(dir, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(candidate) ? Assembly.LoadFrom(candidate) : null;
            };
            // Native libraries of the app's packages (SQLite) sit in its runtimes folder.
            System.Runtime.Loader.AssemblyLoadContext.Default.ResolvingUnmanagedDll += (assembly, name) =>
            {
                var native = Path.Combine(dir, "runtimes", System.Runtime.InteropServices.RuntimeInformation.RuntimeIdentifier,
                    "native", "lib" + name + ".so");
                return File.Exists(native) ? System.Runtime.InteropServices.NativeLibrary.Load(native) : IntPtr.Zero;
            };
            return Start(Assembly.LoadFrom(full));
        }

        /// <summary>
        /// Starts the app: HOME (SpecialFolder.Personal) becomes the data folder, the [Application] class is created and its
        /// OnCreate runs, then the launcher activity is started. Returns the first screen.
        /// </summary>
        public string Start(Assembly app)
        {
            if (_started) throw new InvalidOperationException("The device is already running an app.");
            _started = true;
            Host.Reset();
            Environment.SetEnvironmentVariable("HOME", DataDir);
            Host.AppAssembly = app;
            Host.DataDir = DataDir;
            Host.ResourcesDir = ResourcesDir;
            Host.MainThreadId = Thread.CurrentThread.ManagedThreadId;
            SharedPreferences.ForgetOpenFiles();
            lock (AndroidX.Core.App.NotificationManagerCompat.Posted) AndroidX.Core.App.NotificationManagerCompat.Posted.Clear();
            Android.Gms.Auth.Api.Credentials.StandInCredentialsApi.Saved = null;
            Xamarin.Facebook.Login.LoginManager.Instance.LogOut();
            XmlLayoutInflater.ForgetTypes();
            HttpTracker.Start();
            ReadManifest();

            var types = Activity.SafeTypes(app).ToList();
            var appType = types.FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null)
                ?? types.FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && !t.IsAbstract);
            var launcher = types.FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && (t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher ?? false))
                ?? throw new InvalidOperationException("The app has no [Activity(MainLauncher = true)].");

            bool newToken = !File.Exists(Path.Combine(DataDir, "firebase_token"));
            var tokenService = types.FirstOrDefault(t => typeof(Firebase.Iid.FirebaseInstanceIdService).IsAssignableFrom(t) && !t.IsAbstract);
            Do(() =>
            {
                var application = appType != null ? (Application)Activator.CreateInstance(appType, nonPublic: true) : new Application();
                Host.Application = application;
                application.OnCreate();
                Activity.Launch(null, new Intent(application, launcher), -1, null);
                // On a fresh install Firebase makes a token and tells the app's FirebaseInstanceIdService.
                if (newToken && tokenService != null)
                    Host.Post(() => ((Firebase.Iid.FirebaseInstanceIdService)Service.GetOrCreate(tokenService)).OnTokenRefresh());
            });
            return Screen();
        }

        private static void ReadManifest()
        {
            var manifest = Host.Resources.Manifest?.Root;
            if (manifest == null) return;
            Host.PackageName = (string)manifest.Attribute("package") ?? Host.PackageName;
            if (int.TryParse((string)manifest.Attribute(ResourceTable.AndroidNs + "versionCode"), out var code)) Host.VersionCode = code;
            Host.VersionName = (string)manifest.Attribute(ResourceTable.AndroidNs + "versionName") ?? Host.VersionName;
        }

        /// <summary>Runs an action on the main thread (this thread), then the queue until idle.</summary>
        private void Do(Action action, TimeSpan? settle = null)
        {
            // The thread that drives the device is the app's main thread (tests may resume on another thread).
            Host.MainThreadId = Thread.CurrentThread.ManagedThreadId;
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new MainSynchronizationContext());
            DeviceException failure = null;
            try
            {
                if (action != null)
                {
                    try { action(); }
                    catch (DeviceException e) { failure = e; }
                    catch (Exception e) { Host.ReportError(e); }
                }
                Host.RunUntilIdle(settle ?? Settle, Timeout);
                // As on Android, an invalidated options menu is built again once the screen settles.
                for (int i = 0; i < 3 && Host.TopActivity is Activity top && top.MenuInvalid && top.IsResumed; i++)
                {
                    try { top.EnsureOptionsMenu(); }
                    catch (Exception e) { Host.ReportError(e); }
                    Host.RunUntilIdle(settle ?? Settle, Timeout);
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            if (failure != null) throw failure;
        }

        private void EnsureStarted()
        {
            if (!_started) throw new InvalidOperationException("Start the app first.");
        }

        // ---------------- commands ----------------

        /// <summary>Lets background work finish (a longer idle wait).</summary>
        public string Wait()
        {
            EnsureStarted();
            Do(null, TimeSpan.FromSeconds(1));
            return "ok";
        }

        public string Tap(string target)
        {
            EnsureStarted();
            string result = null;
            Do(() => result = TapView(FindTarget(target), target));
            return result;
        }

        public string LongTap(string target)
        {
            EnsureStarted();
            string result = null;
            Do(() =>
            {
                var view = FindTarget(target);
                for (View v = view, child = null; v != null; child = v, v = v.ParentGroup)
                {
                    if (v is AdapterView list && child != null && list.ItemViews.Contains(child))
                    {
                        result = list.PerformItemLongClick(list.ItemViews.IndexOf(child)) ? "long-tapped item " + list.ItemViews.IndexOf(child) : "nothing happens";
                        return;
                    }
                }
                result = view.PerformLongClick() ? "long-tapped" : "nothing happens";
            });
            return result;
        }

        /// <summary>Focuses the field, clears it, then types the text one key at a time (text watchers run per key).</summary>
        public string Type(string target, string text)
        {
            EnsureStarted();
            string result = null;
            Do(() =>
            {
                if (!(FindTarget(target) is TextView field)) throw new DeviceException(target + " is not a text field");
                if (!field.Enabled) { result = target + " is disabled"; return; }
                field.SetFocus(true);
                field.ChangeText(string.Empty);
                foreach (var c in text ?? string.Empty) field.TypeKey(c);
                result = "typed";
            });
            return result;
        }

        public string Check(string target)
        {
            EnsureStarted();
            string result = null;
            Do(() =>
            {
                if (!(FindTarget(target) is CompoundButton box)) throw new DeviceException(target + " is not a check box, switch or radio button");
                if (!box.Enabled) { result = target + " is disabled"; return; }
                box.PerformClick();
                result = box.Checked ? "checked" : "unchecked";
            });
            return result;
        }

        /// <summary>Item N (from 0) of a list, spinner, pager, radio group or recycler view.</summary>
        public string Pick(string target, int n)
        {
            EnsureStarted();
            string result = null;
            Do(() =>
            {
                var view = FindTarget(target);
                switch (view)
                {
                    case Spinner spinner:
                        spinner.SetSelection(n);
                        result = "selected " + n;
                        break;
                    case AdapterView list:
                        list.EnsureLayout();
                        if (n < 0 || n >= list.ItemViews.Count) throw new DeviceException(target + " has no item " + n);
                        list.PerformItemClick(n);
                        result = "picked " + n;
                        break;
                    case ViewPager pager:
                        pager.CurrentItem = n;
                        result = "page " + pager.CurrentItem;
                        break;
                    case RadioGroup group:
                        var radio = group.Children.OfType<RadioButton>().ElementAtOrDefault(n) ?? throw new DeviceException(target + " has no button " + n);
                        result = TapView(radio, target);
                        break;
                    case RecyclerView recycler:
                        recycler.EnsureLayout();
                        var item = recycler.Children.ElementAtOrDefault(n) ?? throw new DeviceException(target + " has no item " + n);
                        result = TapView(item, target + "[" + n + "]");
                        break;
                    default:
                        throw new DeviceException(target + " has no items to pick");
                }
            });
            return result;
        }

        /// <summary>Chooses an options-menu item by id name or title; without a name, lists the items.</summary>
        public string Menu(string item = null)
        {
            EnsureStarted();
            string result = null;
            Do(() =>
            {
                var activity = Host.TopActivity ?? throw new DeviceException("no activity");
                var menu = activity.EnsureOptionsMenu();
                var visible = menu.Items.Where(i => i.Visible).ToList();
                if (string.IsNullOrEmpty(item))
                {
                    result = visible.Count == 0 ? "(no menu)" : string.Join(", ", visible.Select(MenuText));
                    return;
                }
                var chosen = visible.FirstOrDefault(i => i.Name == item || i.Title == item)
                    ?? visible.FirstOrDefault(i => string.Equals(i.Name, item, StringComparison.OrdinalIgnoreCase) || string.Equals(i.Title, item, StringComparison.OrdinalIgnoreCase))
                    ?? throw new DeviceException("no menu item " + item + " (menu: " + string.Join(", ", visible.Select(MenuText)) + ")");
                if (chosen.ActionProvider is AndroidX.AppCompat.Widget.ShareActionProvider share)
                {
                    Host.Note("intent to another app: share " + share.ShareIntent);
                    result = "shared";
                    return;
                }
                activity.SelectMenuItem(chosen);
                result = "chose " + MenuText(chosen);
            });
            return result;
        }

        private static string MenuText(Android.Views.MenuItem i) => (i.Name ?? "item") + (string.IsNullOrEmpty(i.Title) ? string.Empty : " \"" + i.Title + "\"")
            + (string.IsNullOrEmpty(i.Icon) ? string.Empty : " (image " + i.Icon + ")");

        /// <summary>Swipes a drawer open ("left" or "right").</summary>
        public string Drawer(string side)
        {
            EnsureStarted();
            string result = null;
            Do(() =>
            {
                var drawer = (Host.TopActivity?.Window.DecorView.FindView(v => v is DrawerLayout) as DrawerLayout) ?? throw new DeviceException("no drawer on this screen");
                bool left = !string.Equals(side, "right", StringComparison.OrdinalIgnoreCase);
                result = drawer.TryOpen(left) ? (left ? "left" : "right") + " drawer open" : "the " + (left ? "left" : "right") + " drawer is locked or missing";
            });
            return result;
        }

        /// <summary>Back: cancels a dialog, closes a drawer, else the activity's OnBackPressed.</summary>
        public string Back()
        {
            EnsureStarted();
            string result = null;
            Do(() =>
            {
                var dialog = TopDialog();
                if (dialog != null)
                {
                    dialog.Cancel();
                    result = dialog.IsShowing ? "the dialog stays (not cancelable)" : "dialog closed";
                    return;
                }
                var activity = Host.TopActivity;
                if (activity == null) { result = "the app has ended"; return; }
                var drawer = activity.Window.DecorView.FindView(v => v is DrawerLayout d && d.Children.Any(d.IsOpen)) as DrawerLayout;
                if (drawer != null) { drawer.CloseDrawers(); result = "drawer closed"; return; }
                activity.OnBackPressed();
                result = "back";
            });
            return result;
        }

        /// <summary>Presses a button of the open dialog (by text, or positive/negative/neutral), or picks one of its items.</summary>
        public string Dialog(string button)
        {
            EnsureStarted();
            string result = null;
            Do(() =>
            {
                var dialog = TopDialog() ?? throw new DeviceException("no dialog is open");
                var alert = (dialog as Android.App.AlertDialog)?.Alert ?? (dialog as AndroidX.AppCompat.App.AlertDialog)?.Alert;
                if (alert != null)
                {
                    int? which = button?.ToLowerInvariant() switch { "positive" => -1, "negative" => -2, "neutral" => -3, _ => (int?)null };
                    var match = alert.ButtonViews.FirstOrDefault(b => (which.HasValue && b.Key == which.Value) || string.Equals(b.Value.Text, button, StringComparison.OrdinalIgnoreCase));
                    if (match.Value != null) { result = TapView(match.Value, button); return; }
                    if (alert.ListView != null)
                    {
                        alert.ListView.EnsureLayout();
                        var items = alert.ListView.ItemViews;
                        int index = int.TryParse(button, out var n) && n >= 0 && n < items.Count ? n
                            : items.FindIndex(v => string.Equals(DeviceText.Of(v).Trim(), button, StringComparison.OrdinalIgnoreCase));
                        if (index < 0) index = items.FindIndex(v => DeviceText.Of(v).IndexOf(button ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0);
                        if (index >= 0) { alert.ListView.PerformItemClick(index); result = "picked " + index; return; }
                    }
                }
                result = TapView(FindIn(dialog.Window.DecorView, button) ?? throw new DeviceException("the dialog has no " + button), button);
            });
            return result;
        }

        /// <summary>
        /// Delivers a Firebase message to the app's FirebaseMessagingService: {"data":{...},"notification":{"title","body"}},
        /// or a flat object taken as the data.
        /// </summary>
        public string Push(string json)
        {
            EnsureStarted();
            string result = null;
            Do(() =>
            {
                using var doc = JsonDocument.Parse(json);
                var root = doc.RootElement;
                var data = new Dictionary<string, string>();
                Firebase.Messaging.RemoteMessage.Notification notification = null;
                var dataElement = root.TryGetProperty("data", out var d) && d.ValueKind == JsonValueKind.Object ? d : root;
                foreach (var p in dataElement.EnumerateObject())
                {
                    if (ReferenceEquals(dataElement, root) && p.NameEquals("notification")) continue;
                    data[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText();
                }
                if (root.TryGetProperty("notification", out var n) && n.ValueKind == JsonValueKind.Object)
                    notification = new Firebase.Messaging.RemoteMessage.Notification(
                        n.TryGetProperty("title", out var t) ? t.GetString() : null, n.TryGetProperty("body", out var b) ? b.GetString() : null);
                var type = Activity.SafeTypes(Host.AppAssembly).FirstOrDefault(x => typeof(Firebase.Messaging.FirebaseMessagingService).IsAssignableFrom(x) && !x.IsAbstract)
                    ?? throw new DeviceException("the app has no FirebaseMessagingService");
                var service = (Firebase.Messaging.FirebaseMessagingService)Service.GetOrCreate(type);
                service.OnMessageReceived(new Firebase.Messaging.RemoteMessage(data, notification));
                result = "delivered";
            });
            return result;
        }

        /// <summary>Pull-to-refresh on a SwipeRefreshLayout.</summary>
        public string Refresh(string target)
        {
            EnsureStarted();
            string result = null;
            Do(() =>
            {
                var view = FindTarget(target);
                var swipe = view as SwipeRefreshLayout ?? Ancestors(view).OfType<SwipeRefreshLayout>().FirstOrDefault() ?? throw new DeviceException(target + " cannot be pulled to refresh");
                swipe.PullToRefresh();
                result = "refreshing";
            });
            return result;
        }

        /// <summary>Scrolls a list to its end (lists load their next page this way).</summary>
        public string Scroll(string target)
        {
            EnsureStarted();
            string result = null;
            Do(() =>
            {
                if (!(FindTarget(target) is AbsListView list)) throw new DeviceException(target + " is not a list");
                list.ScrollToEnd();
                result = "scrolled";
            });
            return result;
        }

        /// <summary>Opens the last posted notification (its content intent), as tapping it in the shade would.</summary>
        public string Notification()
        {
            EnsureStarted();
            string result = null;
            Do(() =>
            {
                Android.App.Notification last;
                lock (AndroidX.Core.App.NotificationManagerCompat.Posted) last = AndroidX.Core.App.NotificationManagerCompat.Posted.LastOrDefault();
                if (last == null) throw new DeviceException("no notification");
                last.ContentIntent?.Send();
                result = "opened notification: " + last;
            });
            return result;
        }

        /// <summary>
        /// Delivers BOOT_COMPLETED, as the system does once the phone has booted, to each app BroadcastReceiver whose
        /// [IntentFilter] takes it; answers with the receivers and the services running afterwards.
        /// </summary>
        public string Boot()
        {
            EnsureStarted();
            var receivers = new List<string>();
            Do(() =>
            {
                var intent = new Intent("android.intent.action.BOOT_COMPLETED");
                foreach (var type in Activity.SafeTypes(Host.AppAssembly).Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract
                    && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions != null && f.Actions.Contains(intent.Action))))
                {
                    receivers.Add(type.Name);
                    ((BroadcastReceiver)Activator.CreateInstance(type, nonPublic: true)).OnReceive(Host.Application, intent);
                }
            });
            if (receivers.Count == 0) return "no receiver takes BOOT_COMPLETED";
            return "boot completed delivered to " + string.Join(", ", receivers) + "; services running: "
                + string.Join(", ", Host.Services.Select(s => s.GetType().Name));
        }

        /// <summary>
        /// Opens URL with an ACTION_VIEW intent from outside the app, as a browser hands a redirect back: the app activity
        /// whose [IntentFilter] takes the URL's scheme and path is started.
        /// </summary>
        public string ViewUrl(string url)
        {
            EnsureStarted();
            string result = null;
            Do(() =>
            {
                var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
                var type = Activity.FindByIntentFilter(intent) ?? throw new DeviceException("no app activity takes " + url);
                Activity.Launch(null, intent, -1, null);
                result = "opened by " + type.Name;
            });
            return result;
        }

        /// <summary>Ends the app: every activity is destroyed and the application terminated.</summary>
        public string Quit()
        {
            if (!_started) return "not running";
            Do(() =>
            {
                Activity.FinishAll();
                Host.Application?.OnTerminate();
            });
            _started = false;
            Host.MainThreadId = -1;
            Environment.SetEnvironmentVariable("HOME", _previousHome);
            return "bye";
        }

        public void Dispose()
        {
            if (_started) Quit();
        }

        // ---------------- finding and tapping views ----------------

        private static Dialog TopDialog()
        {
            lock (Host.Dialogs) return Host.Dialogs.LastOrDefault(d => d.IsShowing);
        }

        private static View ScreenRoot()
        {
            var dialog = TopDialog();
            if (dialog != null) return dialog.Window.DecorView;
            return Host.TopActivity?.Window.DecorView ?? throw new DeviceException("the app has no activity on screen");
        }

        /// <summary>A view on screen (the open dialog first) by id name (or "#id" for an id set in code), or by its text when quoted.</summary>
        internal static View FindTarget(string target)
        {
            if (string.IsNullOrEmpty(target)) throw new DeviceException("say which view");
            LayoutAll(ScreenRoot());
            return FindIn(ScreenRoot(), target)
                ?? (TopDialog() != null && Host.TopActivity != null ? FindIn(Host.TopActivity.Window.DecorView, target) : null)
                ?? throw new DeviceException("no view " + target + " on screen");
        }

        private static View FindIn(View root, string target)
        {
            var visible = VisibleViews(root).ToList();
            bool quoted = target.Length >= 2 && target[0] == '"' && target[target.Length - 1] == '"';
            if (!quoted)
            {
                var byName = visible.FirstOrDefault(v => v.Id != -1 && Host.Resources.NameOf(v.Id) == target)
                    ?? visible.FirstOrDefault(v => v.Id != -1 && string.Equals(Host.Resources.NameOf(v.Id), target, StringComparison.OrdinalIgnoreCase));
                if (byName != null) return byName;
                if (target[0] == '#' && int.TryParse(target.Substring(1), out var id))
                    return visible.FirstOrDefault(v => v.Id == id);
            }
            var text = quoted ? target.Substring(1, target.Length - 2) : target;
            return visible.FirstOrDefault(v => !(v is ViewGroup) && string.Equals(TextOf(v), text, StringComparison.Ordinal))
                ?? visible.FirstOrDefault(v => !(v is ViewGroup) && string.Equals(TextOf(v), text, StringComparison.OrdinalIgnoreCase))
                ?? visible.FirstOrDefault(v => !(v is ViewGroup) && (TextOf(v)?.IndexOf(text, StringComparison.OrdinalIgnoreCase) ?? -1) >= 0);
        }

        private static string TextOf(View v) => v switch
        {
            TextView t => string.IsNullOrEmpty(t.Text) ? t.Hint : t.Text,
            AndroidX.AppCompat.Widget.Toolbar tb => tb.Title,
            _ => null,
        };

        /// <summary>Down and up to the touch listener, then the click (or the list item's click).</summary>
        private static string TapView(View view, string name)
        {
            if (!view.Enabled) return name + " is disabled";
            if (view is AndroidX.AppCompat.Widget.Toolbar toolbar) { toolbar.PerformNavigationClick(); return "tapped navigation"; }
            if (view is EditText) view.SetFocus(true);
            long now = Environment.TickCount64;
            // A view that takes the touch down (its touch listener or its click) keeps the gesture from its parents and rows.
            bool taken = view.DispatchTouchEvent(MotionEvent.Obtain(now, now, MotionEventActions.Down, 10, 10, MetaKeyStates.None));
            view.DispatchTouchEvent(MotionEvent.Obtain(now, now + 80, MotionEventActions.Up, 10, 10, MetaKeyStates.None));
            if (view is CompoundButton || view.HasClickHandlers) { view.PerformClick(); return "tapped " + name; }
            if (taken) return "tapped " + name;
            for (View v = view.ParentGroup, child = view; v != null; child = v, v = v.ParentGroup)
            {
                if (v is AdapterView list && list.ItemViews.Contains(child))
                {
                    int position = list.ItemViews.IndexOf(child);
                    list.PerformItemClick(position);
                    return "tapped item " + position;
                }
                if (v.HasClickHandlers) { v.PerformClick(); return "tapped " + name; }
            }
            return view.Clickable || view.HasTouchListener ? "tapped " + name : "tapped " + name + " (nothing listens)";
        }

        private static IEnumerable<View> Ancestors(View v)
        {
            for (var p = v.ParentGroup; p != null; p = p.ParentGroup) yield return p;
        }

        /// <summary>Lets every adapter view on screen ask its adapter again (as a frame would).</summary>
        private static void LayoutAll(View root)
        {
            foreach (var v in AllViews(root).ToList())
            {
                if (v is AdapterView a) a.EnsureLayout();
                else if (v is RecyclerView r) r.EnsureLayout();
            }
        }

        private static IEnumerable<View> AllViews(View root)
        {
            yield return root;
            if (root is ViewGroup g)
                foreach (var c in g.Children.ToList())
                    foreach (var d in AllViews(c)) yield return d;
        }

        /// <summary>The views a person sees: visible, drawers only when open, a pager's current page only.</summary>
        internal static IEnumerable<View> VisibleViews(View root)
        {
            if (root.Visibility != ViewStates.Visible) yield break;
            yield return root;
            if (!(root is ViewGroup g)) yield break;
            IEnumerable<View> children = g.Children.ToList();
            if (root is ViewPager pager)
            {
                var page = pager.CurrentPageView;
                children = page != null ? new[] { page } : Enumerable.Empty<View>();
            }
            if (root is DrawerLayout drawer) children = children.Where(c => !drawer.IsDrawer(c) || drawer.IsOpen(c));
            foreach (var c in children)
                foreach (var d in VisibleViews(c)) yield return d;
        }
    }

    public class DeviceException : Exception
    {
        public DeviceException(string message) : base(message) { }
    }
}
