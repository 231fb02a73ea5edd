// Stand-in for Android.Views.LayoutInflater, MenuInflater, IMenu and IMenuItem (Mono.Android). Layouts and menus are read
// from the app's Resources XML; each element becomes a view built through its (Context, IAttributeSet) constructor.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using AndroidStandIn;

namespace Android.Views
{
    public abstract class LayoutInflater : Java.Lang.Object
    {
        protected LayoutInflater(Context context) { Context = context; }

        internal Context Context { get; }

        public static LayoutInflater From(Context context) => new XmlLayoutInflater(context);

        public virtual View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var r = Host.Resources.Lookup(resource);
            // Framework and AppCompat one-line item layouts (simple_dropdown_item_1line...) are a single TextView.
            if (r != null && (r.Value.Kind.StartsWith("android:", StringComparison.Ordinal)
                || (r.Value.Name == "support_simple_spinner_dropdown_item" && Host.Resources.Document("layout", r.Value.Name) == null)))
            {
                // Every android: layout becomes a single TextView here, even ones that are not
                // one-line items in Android.
                var item = new Android.Widget.TextView(Context) { LayoutParameters = root?.GenerateLayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) };
                if (root != null && attachToRoot) { root.AddView(item); return root; }
                return item;
            }
            var doc = Host.Resources.DocumentOf(resource, "layout");
            return Inflate(doc.Root, root, attachToRoot);
        }

        internal abstract View Inflate(XElement element, ViewGroup root, bool attachToRoot);
    }

    internal sealed class XmlLayoutInflater : LayoutInflater
    {
        private static readonly Dictionary<string, Type> TypeCache = new Dictionary<string, Type>(StringComparer.Ordinal);
        private static readonly XNamespace A = ResourceTable.AndroidNs;

        public XmlLayoutInflater(Context context) : base(context) { }

        internal override View Inflate(XElement element, ViewGroup root, bool attachToRoot)
        {
            if (element.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot) throw new Android.Views.InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                AddChildren(element, root);
                return root;
            }
            var view = Create(element, root);
            if (view is ViewGroup group) AddChildren(element, group);
            if (root != null && attachToRoot)
            {
                root.AddView(view, view.LayoutParameters);
                return root;
            }
            return view;
        }

        private void AddChildren(XElement element, ViewGroup parent)
        {
            foreach (var child in element.Elements())
            {
                switch (child.Name.LocalName)
                {
                    // These elements are skipped, so requestFocus never takes focus and tag never
                    // sets a tag, unlike Android's LayoutInflater, which applies both.
                    case "requestFocus":
                    case "tag":
                        continue;
                    case "include":
                        {
                            var layout = (string)child.Attribute("layout");
                            var (_, name, _) = ResourceTable.Parse(layout);
                            var doc = Host.Resources.Document("layout", name) ?? throw new InflateException("include: no layout " + layout);
                            if (doc.Root.Name.LocalName == "merge") { AddChildren(doc.Root, parent); continue; }
                            var included = Create(doc.Root, parent);
                            var id = (string)child.Attribute(A + "id");
                            if (id != null) included.Id = Host.Resources.IdFor(id);
                            var vis = (string)child.Attribute(A + "visibility");
                            if (vis == "gone") included.Visibility = ViewStates.Gone;
                            else if (vis == "invisible") included.Visibility = ViewStates.Invisible;
                            if (child.Attribute(A + "layout_width") != null || child.Attribute(A + "layout_height") != null)
                                included.LayoutParameters = LayoutParamsFor(child, parent);
                            if (included is ViewGroup g) AddChildren(doc.Root, g);
                            parent.AddView(included, included.LayoutParameters);
                            continue;
                        }
                }
                var view = Create(child, parent);
                if (view is ViewGroup group) AddChildren(child, group);
                parent.AddView(view, view.LayoutParameters);
            }
        }

        private View Create(XElement element, ViewGroup parent)
        {
            var name = element.Name.LocalName;
            if (name == "view") name = (string)element.Attribute("class") ?? "View";
            var type = Resolve(name, element.HasElements);
            var attrs = new XmlAttributeSet(element);
            View view;
            try
            {
                var ctor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
                if (ctor != null) view = (View)ctor.Invoke(new object[] { Context, attrs });
                else
                {
                    // Falls back to a (Context) constructor, whereas Android's LayoutInflater
                    // needs a (Context, AttributeSet) constructor and throws InflateException
                    // without one.
                    ctor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context) }, null)
                        ?? throw new InflateException("Binary XML: " + type.FullName + " has no (Context, IAttributeSet) constructor");
                    view = (View)ctor.Invoke(new object[] { Context });
                }
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                throw new InflateException("Binary XML: error inflating class " + name + ": " + e.InnerException.Message, e.InnerException);
            }
            view.LayoutParameters = LayoutParamsFor(element, parent);
            view.LayoutGravity = (string)element.Attribute(A + "layout_gravity");
            return view;
        }

        private static ViewGroup.LayoutParams LayoutParamsFor(XElement element, ViewGroup parent)
        {
            int w = Size((string)element.Attribute(A + "layout_width"));
            int h = Size((string)element.Attribute(A + "layout_height"));
            // With no parent, MarginLayoutParams are still built from the XML, whereas Android
            // leaves the root view's layout params unset when root is null.
            var lp = parent != null ? parent.GenerateLayoutParams(w, h) : new ViewGroup.MarginLayoutParams(w, h);
            if (lp is ViewGroup.MarginLayoutParams m)
            {
                // Only layout_margin and the Left, Top, Right and Bottom sides are read; Start,
                // End, Horizontal and Vertical margins are ignored, unlike Android.
                var all = (string)element.Attribute(A + "layout_margin");
                int Margin(string side) => (int)ResourceTable.ParseDimension(Host.Resources.Text((string)element.Attribute(A + side) ?? all));
                m.LeftMargin = Margin("layout_marginLeft");
                m.TopMargin = Margin("layout_marginTop");
                m.RightMargin = Margin("layout_marginRight");
                m.BottomMargin = Margin("layout_marginBottom");
            }
            if (lp is Android.Widget.LinearLayout.LayoutParams ll && float.TryParse((string)element.Attribute(A + "layout_weight"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var weight))
                ll.Weight = weight;
            return lp;
        }

        private static int Size(string text)
        {
            switch (text)
            {
                case null:
                case "wrap_content": return ViewGroup.LayoutParams.WrapContent;
                case "match_parent":
                case "fill_parent": return ViewGroup.LayoutParams.MatchParent;
                default:
                    if (text.StartsWith("@", StringComparison.Ordinal))
                    {
                        var (kind, name, _) = ResourceTable.Parse(text);
                        text = Host.Resources.Value(kind ?? "dimen", name) ?? "0";
                    }
                    return (int)ResourceTable.ParseDimension(text);
            }
        }

        /// <summary>
        /// The view class of an XML tag: a framework name (TextView), the app's own class by its .NET or Java-style name
        /// (quavelix.droid.components.X), or a library class by its Java name (androidx.cardview.widget.CardView).
        /// </summary>
        internal static Type Resolve(string tag, bool hasChildren)
        {
            lock (TypeCache)
            {
                if (TypeCache.TryGetValue(tag, out var cached)) return cached;
                var type = ResolveUncached(tag);
                if (type == null)
                {
                    // An unknown class becomes a plain view or container and is only noted,
                    // whereas Android's LayoutInflater throws InflateException for a class it
                    // cannot find.
                    type = hasChildren ? typeof(FrameContainer) : typeof(View);
                    Host.Note("layout: unknown view class " + tag + ", using " + (hasChildren ? "a plain container" : "a plain view"));
                }
                TypeCache[tag] = type;
                return type;
            }
        }

        internal static void ForgetTypes() { lock (TypeCache) TypeCache.Clear(); }

        private static IEnumerable<Type> StandInViews()
            => typeof(View).Assembly.GetExportedTypes().Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract);

        private static Type ResolveUncached(string tag)
        {
            if (!tag.Contains('.'))
            {
                foreach (var ns in new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." })
                {
                    var t = typeof(View).Assembly.GetType(ns + tag);
                    if (t != null && typeof(View).IsAssignableFrom(t)) return t;
                }
                return null;
            }
            var app = Host.FindAppType(tag);
            if (app != null && typeof(View).IsAssignableFrom(app)) return app;
            var simple = tag.Substring(tag.LastIndexOf('.') + 1);
            var views = StandInViews().ToList();
            return views.FirstOrDefault(t => string.Equals(t.FullName, tag, StringComparison.OrdinalIgnoreCase))
                ?? views.FirstOrDefault(t => t.Name == simple)
                ?? (Host.AppAssembly == null ? null : Activity_SafeTypes().FirstOrDefault(t => t.Name == simple && typeof(View).IsAssignableFrom(t)));
        }

        private static IEnumerable<Type> Activity_SafeTypes() => Android.App.Activity.SafeTypes(Host.AppAssembly);
    }

    internal class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message) : base(message) { }
        public InflateException(string message, System.Exception inner) : base(message) { Inner = inner; }
        public System.Exception Inner { get; }
    }

    public interface IMenu : IJavaObject
    {
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
    }

    public interface IMenuItem : IJavaObject
    {
        int GroupId { get; }
        int ItemId { get; }
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetVisible(bool visible);
    }

    internal sealed class Menu : Java.Lang.Object, IMenu
    {
        public Menu(Context context) { Context = context; }
        public Context Context { get; }
        public readonly List<MenuItem> Items = new List<MenuItem>();

        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
        public IMenuItem GetItem(int index) => Items[index];
    }

    internal sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        public int GroupId { get; set; }
        public int ItemId { get; set; }
        public string Title { get; set; }
        public string Icon { get; set; }
        public bool Visible { get; set; } = true;
        public AndroidX.Core.View.ActionProvider ActionProvider { get; set; }

        public IMenuItem SetIcon(int iconRes) { Icon = Host.Resources.NameOf(iconRes); return this; }
        public IMenuItem SetVisible(bool visible) { Visible = visible; return this; }

        public string Name => Host.Resources.NameOf(ItemId);
    }

    public class MenuInflater : Java.Lang.Object
    {
        private readonly Context _context;
        internal MenuInflater(Context context) { _context = context; }

        /// <summary>Adds the menu file's items (and items inside groups) to the menu, in file order.</summary>
        public virtual void Inflate(int menuRes, IMenu menu)
        {
            var doc = Host.Resources.DocumentOf(menuRes, "menu");
            var target = (Menu)menu;
            var A = ResourceTable.AndroidNs;
            void AddItems(XElement parent, int group)
            {
                foreach (var e in parent.Elements())
                {
                    if (e.Name.LocalName == "group")
                    {
                        var gid = (string)e.Attribute(A + "id");
                        AddItems(e, gid == null ? 0 : Host.Resources.IdFor(gid));
                        continue;
                    }
                    // A menu nested in an item is not read, so no submenu is built, unlike
                    // Android's MenuInflater; items keep file order and orderInCategory,
                    // showAsAction and checkable are ignored.
                    if (e.Name.LocalName != "item") continue;
                    var id = (string)e.Attribute(A + "id");
                    var item = new MenuItem
                    {
                        GroupId = group,
                        ItemId = id == null ? 0 : Host.Resources.IdFor(id),
                        Title = Host.Resources.Text((string)e.Attribute(A + "title")),
                        Icon = ResourceTable.Parse((string)e.Attribute(A + "icon")).Name,
                        Visible = (string)e.Attribute(A + "visible") != "false",
                    };
                    var provider = e.Attributes().FirstOrDefault(a => a.Name.LocalName == "actionProviderClass")?.Value;
                    // Only a ShareActionProvider is created; any other actionProviderClass is
                    // ignored, whereas Android instantiates the named class.
                    if (provider != null && provider.EndsWith("ShareActionProvider", StringComparison.Ordinal))
                        item.ActionProvider = new AndroidX.AppCompat.Widget.ShareActionProvider(_context);
                    target.Items.Add(item);
                }
            }
            AddItems(doc.Root, 0);
        }
    }
}

namespace AndroidStandIn
{
    /// <summary>The attributes of one layout XML element (what a view's (Context, IAttributeSet) constructor receives).</summary>
    internal sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
    {
        public XmlAttributeSet(XElement element) { Element = element; }
        public XElement Element { get; }

        /// <summary>An attribute by local name, android: namespace first, then app: or none.</summary>
        public string Get(string name)
            => (string)Element.Attribute(ResourceTable.AndroidNs + name)
               ?? Element.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;
    }
}
