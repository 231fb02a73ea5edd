using Android.Content;
using AndroidX.RecyclerView.Widget;

namespace Droid.Helper
{
    /// <summary>
    /// A vertical list that takes the height of all its rows, so it can sit inside a scroll view.
    /// </summary>
    public class WrapLayoutManager : LinearLayoutManager
    {
        private int _childSize;

        public WrapLayoutManager(Context context) : base(context)
        {
        }

        /// <summary>
        /// The height used while the rows cannot be measured yet.
        /// </summary>
        public void SetChildSize(int childSize)
        {
            _childSize = childSize;
        }

        public override void OnMeasure(RecyclerView.Recycler recycler, RecyclerView.State state, int widthSpec, int heightSpec)
        {
            var height = 0;
            for (var i = 0; i < ItemCount; i++)
            {
                var view = recycler.GetViewForPosition(i);
                MeasureChildWithMargins(view, 0, 0);
                height += GetDecoratedMeasuredHeight(view);
                recycler.RecycleView(view);
            }
            SetMeasuredDimension(Android.Views.View.MeasureSpec.GetSize(widthSpec), height > 0 ? height : _childSize);
        }
    }
}
