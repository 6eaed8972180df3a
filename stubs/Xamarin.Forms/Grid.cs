// Stand-in for Xamarin.Forms' Grid: its cells are kept, not laid out.
using System.Collections.Generic;

namespace Xamarin.Forms
{
    public class Grid : Layout<View>
    {
        public Grid()
        {
            base.Children = new GridChildren(this);
        }

        public new GridChildren Children
        {
            get { return (GridChildren)base.Children; }
        }

        public IList<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public IList<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();

        public static void SetRow(View view, int value)
        {
            view.Row = value;
        }

        public static void SetColumn(View view, int value)
        {
            view.Column = value;
        }

        public class GridChildren : ElementCollection<View>
        {
            public GridChildren(Grid owner) : base(owner)
            {
            }

            public void Add(View view, int left, int top)
            {
                SetColumn(view, left);
                SetRow(view, top);
                Add(view);
            }
        }
    }

    public class RowDefinition
    {
    }

    public class ColumnDefinition
    {
        /// <summary>
        /// Width is only stored here; nothing sizes a column from it, unlike Xamarin.Forms, where
        /// star widths share out the grid's space.
        /// </summary>
        public GridLength Width { get; set; }
    }

    public enum GridUnitType
    {
        Star
    }

    public struct GridLength
    {
        public GridLength(double value, GridUnitType type)
        {
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; }
        public GridUnitType GridUnitType { get; }
    }
}
