// Stand-in for an Android phone (the device): its screen print and its command line: "screen" shows the current
// activity, its title, the visible views (id name, type, text), list items, the options menu, an open dialog with its
// buttons, and what happened since the last print (toasts, intents to other apps, notifications, errors).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.ViewPager.Widget;

namespace AndroidStandIn
{
    public partial class Device
    {
        /// <summary>The current screen as text (toasts and events since the last print are listed, then forgotten).</summary>
        public string Screen()
        {
            EnsureStarted();
            Do(null);
            var sb = new StringBuilder();
            var activity = Host.TopActivity;
            if (activity == null) sb.AppendLine("activity: (none — the app has ended)");
            else
            {
                sb.AppendLine("activity: " + activity.GetType().Name);
                var toolbar = activity.Window.DecorView.FindView(v => v is AndroidX.AppCompat.Widget.Toolbar) as AndroidX.AppCompat.Widget.Toolbar;
                var title = toolbar?.Title ?? activity.Title;
                if (!string.IsNullOrEmpty(title)) sb.AppendLine("title: " + title);
                LayoutAll(activity.Window.DecorView);
                AppendViews(sb, activity.Window.DecorView, "  ");
                var menu = activity.EnsureOptionsMenu().Items.Where(i => i.Visible).ToList();
                if (menu.Count > 0) sb.AppendLine("menu: " + string.Join(", ", menu.Select(MenuText)));
            }
            List<Dialog> dialogs;
            lock (Host.Dialogs) dialogs = Host.Dialogs.Where(d => d.IsShowing).ToList();
            foreach (var dialog in dialogs)
            {
                sb.AppendLine("dialog: " + (dialog.Title ?? string.Empty));
                LayoutAll(dialog.Window.DecorView);
                AppendViews(sb, dialog.Window.DecorView, "  ");
            }
            // The stub keeps each toast until the next screen print and lists it there, unlike
            // Android, where a toast disappears on its own after its short or long duration.
            AppendAndClear(sb, "toast", Host.Toasts);
            AppendAndClear(sb, "event", Host.Events);
            AppendAndClear(sb, "error", Host.Errors);
            return sb.ToString().TrimEnd();
        }

        private static void AppendAndClear(StringBuilder sb, string label, List<string> list)
        {
            lock (list)
            {
                foreach (var s in list) sb.AppendLine(label + ": " + s);
                list.Clear();
            }
        }

        private static void AppendViews(StringBuilder sb, View root, string indent)
        {
            if (root.Visibility != ViewStates.Visible) return;
            var line = Line(root);
            if (line != null) sb.AppendLine(indent + line);
            switch (root)
            {
                case Spinner spinner:
                    return;
                case AdapterView list:
                    for (int i = 0; i < list.ItemViews.Count; i++)
                        if (list.ItemViews[i].Visibility == ViewStates.Visible)
                            sb.AppendLine(indent + "  [" + i + "] " + OneLine(DeviceText.Of(list.ItemViews[i])));
                    return;
                case RecyclerView recycler:
                    for (int i = 0; i < recycler.ChildCount; i++)
                        sb.AppendLine(indent + "  [" + i + "] " + OneLine(DeviceText.Of(recycler.GetChildAt(i))));
                    return;
            }
            foreach (var child in VisibleChildren(root)) AppendViews(sb, child, line != null ? indent + "  " : indent);
        }

        private static IEnumerable<View> VisibleChildren(View root)
        {
            if (!(root is ViewGroup g)) return Enumerable.Empty<View>();
            if (root is ViewPager pager)
            {
                var page = pager.CurrentPageView;
                return page != null ? new[] { page } : Enumerable.Empty<View>();
            }
            // In Android, a closed drawer is still a laid-out child of the DrawerLayout, only slid
            // off screen; here it is left out of the print until it is open.
            if (root is AndroidX.DrawerLayout.Widget.DrawerLayout drawer) return g.Children.Where(c => !drawer.IsDrawer(c) || drawer.IsOpen(c));
            return g.Children;
        }

        /// <summary>"name  Type  text": views with an id, a text, an image or a click handler; plain containers are skipped.
        /// A view whose id set in code (below the framework's ids) has no resource name is named "#id".</summary>
        private static string Line(View v)
        {
            var name = v.Id != -1 ? Host.Resources.NameOf(v.Id) ?? (v.Id > 0 && v.Id < 0x01000000 ? "#" + v.Id : null) : null;
            string text = v.Describe();
            switch (v)
            {
                case Spinner s:
                    var selected = s.SelectedView;
                    text = "selected: " + OneLine(DeviceText.Of(selected)) + " (" + (s.Adapter?.Count ?? 0) + " items)";
                    break;
                case ViewPager p:
                    text = "page " + p.CurrentItem + " of " + (p.Adapter?.Count ?? 0);
                    break;
                case AndroidX.DrawerLayout.Widget.DrawerLayout d:
                    var open = d.Children.Where(d.IsOpen).Select(c => AndroidX.DrawerLayout.Widget.DrawerLayout.IsLeft(c) ? "left" : "right").ToList();
                    text = open.Count > 0 ? "open: " + string.Join(", ", open) : null;
                    break;
                case AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout r:
                    text = r.Refreshing ? "refreshing" : null;
                    break;
            }
            bool clickable = v.HasClickHandlers && !(v is Button);
            if (name == null && string.IsNullOrEmpty(text) && !clickable && !(v is AdapterView) && !(v is RecyclerView)) return null;
            var flags = (v.Enabled ? string.Empty : " (disabled)") + (clickable ? " (clickable)" : string.Empty);
            return (name ?? "-") + "  " + v.GetType().Name + (string.IsNullOrEmpty(text) ? string.Empty : "  \"" + OneLine(text) + "\"") + flags;
        }

        private static string OneLine(string s) => (s ?? string.Empty).Replace("\r", string.Empty).Replace('\n', ' ').Trim();

        // ---------------- the command line ----------------

        /// <summary>Runs one typed command and returns what the device prints.</summary>
        public string Execute(string commandLine)
        {
            var words = Split(commandLine);
            if (words.Count == 0) return string.Empty;
            string Arg(int i) => i < words.Count ? words[i] : throw new DeviceException("usage: " + Usage(words[0]));
            string Rest(int i) => i < words.Count ? string.Join(" ", words.Skip(i).Select(Unquote)) : throw new DeviceException("usage: " + Usage(words[0]));
            try
            {
                switch (words[0].ToLowerInvariant())
                {
                    case "screen": return Screen();
                    case "tap": return Tap(Arg(1));
                    case "longtap": return LongTap(Arg(1));
                    case "type": return Type(Arg(1), Rest(2));
                    case "check": return Check(Arg(1));
                    case "pick": return Pick(Arg(1), int.Parse(Arg(2)));
                    case "menu": return Menu(words.Count > 1 ? Unquote(Rest(1)) : null);
                    case "drawer": return Drawer(Arg(1));
                    case "back": return Back();
                    case "dialog": return Dialog(Unquote(Rest(1)));
                    case "push": return Push(commandLine.Substring(commandLine.IndexOf("push", StringComparison.OrdinalIgnoreCase) + 4).Trim());
                    case "wait": return Wait();
                    case "refresh": return Refresh(Arg(1));
                    case "scroll": return Scroll(Arg(1));
                    case "notification": return Notification();
                    case "boot": return Boot();
                    case "view": return ViewUrl(Arg(1));
                    case "photo": NextPhoto = Unquote(Rest(1)); return "the next photo is " + NextPhoto;
                    case "quit": return Quit();
                    case "help": return "commands: " + string.Join(" | ", Commands.Select(c => c.Key + " " + c.Value));
                    default: return "unknown command " + words[0] + " (help lists them)";
                }
            }
            catch (DeviceException e)
            {
                return "! " + e.Message;
            }
            catch (FormatException e)
            {
                return "! " + e.Message;
            }
        }

        private static readonly Dictionary<string, string> Commands = new Dictionary<string, string>
        {
            ["screen"] = string.Empty, ["tap"] = "NAME|\"text\"", ["longtap"] = "NAME|\"text\"", ["type"] = "NAME TEXT",
            ["check"] = "NAME", ["pick"] = "NAME N", ["menu"] = "[NAME|\"title\"]", ["drawer"] = "left|right", ["back"] = string.Empty,
            ["dialog"] = "BUTTON|ITEM", ["push"] = "JSON", ["wait"] = string.Empty, ["refresh"] = "NAME", ["scroll"] = "NAME",
            ["notification"] = string.Empty, ["boot"] = string.Empty, ["view"] = "URL", ["photo"] = "FILE", ["quit"] = string.Empty,
        };

        private static string Usage(string command) => command + " " + (Commands.TryGetValue(command.ToLowerInvariant(), out var u) ? u : string.Empty);

        private static string Unquote(string s) => s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s;

        /// <summary>Words separated by spaces; a "quoted text" stays one word (with its quotes).</summary>
        private static List<string> Split(string line)
        {
            var words = new List<string>();
            var current = new StringBuilder();
            bool quoted = false;
            foreach (var c in line ?? string.Empty)
            {
                if (c == '"') { quoted = !quoted; current.Append(c); continue; }
                if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (current.Length > 0) { words.Add(current.ToString()); current.Clear(); }
                    continue;
                }
                current.Append(c);
            }
            if (current.Length > 0) words.Add(current.ToString());
            return words;
        }

        /// <summary>Reads commands until "quit" or the end of input, printing each answer.</summary>
        public void Run(TextReader input, TextWriter output)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                var answer = Execute(line);
                if (answer.Length > 0) output.WriteLine(answer);
                output.Flush();
                if (line.Trim().Equals("quit", StringComparison.OrdinalIgnoreCase)) break;
            }
            Quit();
        }
    }
}
