// Stand-in for an Android phone (the device): how views read as text.
using System.Linq;
using Android.Views;

namespace AndroidStandIn
{
    internal static class DeviceText
    {
        /// <summary>All the text a view tree shows, joined.</summary>
        public static string Of(View v)
        {
            if (v == null) return string.Empty;
            if (v is ViewGroup g) return string.Join(" ", g.Children.Where(c => c.Visibility == ViewStates.Visible).Select(Of).Where(s => s.Length > 0));
            return v.Describe() ?? string.Empty;
        }
    }
}
