using System;
using Xamarin.Forms;

namespace Garvirix.Controls
{
    /// <summary>
    /// Places its children one after another (left to right when Horizontal, top to bottom when
    /// Vertical) and wraps to a new line when the next one does not fit. No spacing, so four
    /// quarter-width tiles fill a row.
    /// </summary>
    public class WrapLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create("Orientation", typeof(StackOrientation), typeof(WrapLayout), StackOrientation.Horizontal,
                                    propertyChanged: (bindable, oldValue, newValue) => ((WrapLayout)bindable).InvalidateLayout());

        public StackOrientation Orientation
        {
            get { return (StackOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var size = Arrange(widthConstraint - Padding.HorizontalThickness, heightConstraint - Padding.VerticalThickness, null);
            return new SizeRequest(new Size(size.Width + Padding.HorizontalThickness, size.Height + Padding.VerticalThickness));
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            Arrange(width, height, (child, bounds) =>
                LayoutChildIntoBoundingRegion(child, new Rectangle(x + bounds.X, y + bounds.Y, bounds.Width, bounds.Height)));
        }

        /// <summary>
        /// Walks the visible children line by line, hands each its bounds when place is given, and
        /// returns the size they take.
        /// </summary>
        private Size Arrange(double width, double height, Action<View, Rectangle> place)
        {
            bool horizontal = Orientation == StackOrientation.Horizontal;
            double limit = horizontal ? width : height;
            double along = 0, across = 0, lineThickness = 0, longest = 0;

            foreach (var child in Children)
            {
                if (!child.IsVisible)
                    continue;

                var request = child.Measure(width, height, MeasureFlags.IncludeMargins).Request;
                double main = horizontal ? request.Width : request.Height;
                double cross = horizontal ? request.Height : request.Width;

                // A child that does not fit starts the next line, unless it is the first on its line.
                if (along > 0 && along + main > limit)
                {
                    across += lineThickness;
                    along = 0;
                    lineThickness = 0;
                }

                place?.Invoke(child, horizontal ? new Rectangle(along, across, main, cross) : new Rectangle(across, along, cross, main));
                along += main;
                lineThickness = Math.Max(lineThickness, cross);
                longest = Math.Max(longest, along);
            }

            return horizontal ? new Size(longest, across + lineThickness) : new Size(across + lineThickness, longest);
        }
    }
}
