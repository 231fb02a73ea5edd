/*
 * Collects every descendant of a view group whose Tag equals the given string, searching
 * depth-first.
 */
using System.Collections.Generic;
using Android.Views;

namespace quavelix.Droid.Helpers
{
    class ViewHelper
    {
        public static List<View> ViewsByTag(ViewGroup root, string tag)
        {
            var views = new List<View>();
            var childCount = root.ChildCount;
            for (var i = 0; i < childCount; i++)
            {
                var child = root.GetChildAt(i);

                // A nested group's matches are added before the group itself is tested, so deeper
                // views come first; the root's own tag is never checked.
                if (child is ViewGroup)
                {
                    var viewsInGroup = ViewsByTag((ViewGroup)child, tag);
                    for (var j = 0; j < viewsInGroup.Count; j++)
                    {
                        views.Add(viewsInGroup[j]);
                    }
                }

                var childtag = child.Tag;
                if (childtag != null && childtag.Equals(tag))
                {
                    views.Add(child);
                }

            }

            return views;

        }
    }
}
