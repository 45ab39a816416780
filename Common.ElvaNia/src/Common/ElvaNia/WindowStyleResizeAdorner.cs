/*
 * Adorner that draws eight Thumb handles on the corners and edges of an element and resizes the
 * element as they are dragged. The thumbs are held in a VisualCollection exposed through
 * VisualChildrenCount and GetVisualChild, so WPF renders and hit-tests them as this adorner's
 * children. ArrangeOverride places them on the outline given by the adorned element's DesiredSize.
 * Each DragDelta handler first calls EnforceSize to replace auto sizes with numbers and cap the
 * element at its parent's actual size. It then changes Width, Height or, for the left edge,
 * Margin, and clamps each result at the thumb's own desired size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Common.ElvaNia
{
    public class WindowStyleResizeAdorner : Adorner
    {
        readonly Thumb m_topLeft, m_topCenter, m_topRight;
        readonly Thumb m_middelLeft, m_middelRight;
        readonly Thumb m_bottomLeft, m_bottomCenter, m_bottomRight;

        /// <summary>
        /// Created with this adorner as parent, so every added thumb joins the adorner's visual
        /// tree.
        /// </summary>
        readonly VisualCollection m_visualChildren;

        public WindowStyleResizeAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            m_visualChildren = new VisualCollection(this);

            // All handles are 10 by 10; each cursor shows the direction its handle resizes in,
            // diagonal at the corners.
            m_topLeft = new Thumb
            {
                Cursor = Cursors.SizeNWSE,
                Height = 10,
                Width = 10,
                Opacity = 1
            };
            m_topCenter = new Thumb
            {
                Cursor = Cursors.SizeNS,
                Height = 10,
                Width = 10,
                Opacity = 1
            };
            m_topRight = new Thumb
            {
                Cursor = Cursors.SizeNESW,
                Height = 10,
                Width = 10,
                Opacity = 1
            };

            m_middelLeft = new Thumb
            {
                Cursor = Cursors.SizeWE,
                Height = 10,
                Width = 10,
                Opacity = 1
            };
            m_middelRight = new Thumb
            {
                Cursor = Cursors.SizeWE,
                Height = 10,
                Width = 10,
                Opacity = 1
            };

            m_bottomLeft = new Thumb
            {
                Cursor = Cursors.SizeNESW,
                Height = 10,
                Width = 10,
                Opacity = 1
            };
            m_bottomCenter = new Thumb
            {
                Cursor = Cursors.SizeNS,
                Height = 10,
                Width = 10,
                Opacity = 1
            };
            m_bottomRight = new Thumb
            {
                Cursor = Cursors.SizeNWSE,
                Height = 10,
                Width = 10,
                Opacity = 1
            };


            // The order of adding fixes the index GetVisualChild returns and the drawing order,
            // with later handles drawn on top.
            m_visualChildren.Add(m_topLeft);
            m_visualChildren.Add(m_topCenter);
            m_visualChildren.Add(m_topRight);
            m_visualChildren.Add(m_middelLeft);
            m_visualChildren.Add(m_middelRight);
            m_visualChildren.Add(m_bottomLeft);
            m_visualChildren.Add(m_bottomCenter);
            m_visualChildren.Add(m_bottomRight);

            m_bottomLeft.DragDelta += HandleBottomLeft;
            m_bottomCenter.DragDelta += BottomCenterOnDragDelta;
            m_bottomRight.DragDelta += HandleBottomRight;
            m_middelLeft.DragDelta += MiddelLeftOnDragDelta;
            m_middelRight.DragDelta += MiddelRightOnDragDelta;
            m_topLeft.DragDelta += HandleTopLeft;
            m_topCenter.DragDelta += TopCenterOnDragDelta;
            m_topRight.DragDelta += HandleTopRight;
        }

        /// <summary>
        /// Right edge: the width grows with a rightward drag. With width 200, a change of +30 gives
        /// 230; a change of -300 gives max(-100, 10) = 10 once the thumb measures 10 wide.
        /// </summary>
        private void MiddelRightOnDragDelta(object sender, DragDeltaEventArgs dragDeltaEventArgs)
        {
            var element = AdornedElement as FrameworkElement;
            var thumb = sender as Thumb;
            if (element == null || thumb == null)
                return;

            // Must run before Width is read: an auto width is NaN, and NaN plus any change stays
            // NaN.
            EnforceSize(element);

            element.Width = Math.Max(element.Width + dragDeltaEventArgs.HorizontalChange, thumb.DesiredSize.Width);
        }

        /// <summary>
        /// Left edge: a leftward (negative) change widens the element, and the left margin shrinks
        /// by the same amount so the right edge stays in place.
        /// </summary>
        private void MiddelLeftOnDragDelta(object sender, DragDeltaEventArgs dragDeltaEventArgs)
        {
            var element = AdornedElement as FrameworkElement;
            var thumb = sender as Thumb;
            if (element == null || thumb == null)
                return;

            EnforceSize(element);
            var oldWidth = element.Width;
            element.Width = Math.Max(element.Width - dragDeltaEventArgs.HorizontalChange, thumb.DesiredSize.Width);
            // The margin shifts by the width actually gained, not by the raw drag. For example,
            // width 200, margin 50 and change -20 give width 220 and margin 30. When the width is
            // already clamped at its minimum, the margin does not move.
            element.Margin = new Thickness(element.Margin.Left - (element.Width - oldWidth), element.Margin.Top, element.Margin.Right, element.Margin.Bottom);
        }

        /// <summary>
        /// Bottom edge: the height follows the vertical change directly.
        /// </summary>
        private void BottomCenterOnDragDelta(object sender, DragDeltaEventArgs dragDeltaEventArgs)
        {
            var element = AdornedElement as FrameworkElement;
            var thumb = sender as Thumb;
            if (element == null || thumb == null)
                return;

            EnforceSize(element);

            element.Height = Math.Max(dragDeltaEventArgs.VerticalChange + element.Height, thumb.DesiredSize.Height);
        }

        /// <summary>
        /// Top edge: a downward (positive) change shrinks the height and an upward one grows it.
        /// Only Height changes here.
        /// </summary>
        private void TopCenterOnDragDelta(object sender, DragDeltaEventArgs dragDeltaEventArgs)
        {
            var element = AdornedElement as FrameworkElement;
            var thumb = sender as Thumb;
            if (element == null || thumb == null)
                return;

            EnforceSize(element);

            element.Height = Math.Max(element.Height - dragDeltaEventArgs.VerticalChange, thumb.DesiredSize.Height);
        }

        /// <summary>
        /// Bottom-right corner: both width and height grow with the drag, each clamped to the thumb
        /// size.
        /// </summary>
        void HandleBottomRight(object sender, DragDeltaEventArgs args)
        {
            var element = AdornedElement as FrameworkElement;
            var thumb = sender as Thumb;

            if (element == null || thumb == null)
                return;

            // Ensure that the Width and Height are properly initialized after the resize.
            EnforceSize(element);

            // Change the size by the amount the user dragged the mouse, as long as it's larger 
            // than the width or height of an adorner, respectively.
            element.Width = Math.Max(element.Width + args.HorizontalChange, thumb.DesiredSize.Width);
            element.Height = Math.Max(args.VerticalChange + element.Height, thumb.DesiredSize.Height);
        }
        /// <summary>
        /// Bottom-left corner: the width grows with a leftward drag and the height with a downward
        /// one. Only the size changes, not the margin.
        /// </summary>
        void HandleBottomLeft(object sender, DragDeltaEventArgs args)
        {
            var element = AdornedElement as FrameworkElement;
            var thumb = sender as Thumb;
            if (element == null || thumb == null)
                return;

            EnforceSize(element);

            element.Width = Math.Max(element.Width - args.HorizontalChange, thumb.DesiredSize.Width);
            element.Height = Math.Max(args.VerticalChange + element.Height, thumb.DesiredSize.Height);
        }
        /// <summary>
        /// Top-right corner: the width grows with a rightward drag and the height with an upward
        /// one.
        /// </summary>
        void HandleTopRight(object sender, DragDeltaEventArgs args)
        {
            var element = AdornedElement as FrameworkElement;
            var thumb = sender as Thumb;
            if (element == null || thumb == null)
                return;

            EnforceSize(element);

            element.Width = Math.Max(element.Width + args.HorizontalChange, thumb.DesiredSize.Width);
            element.Height = Math.Max(element.Height - args.VerticalChange, thumb.DesiredSize.Height);
        }

        /// <summary>
        /// Top-left corner: a drag up and left grows both dimensions.
        /// </summary>
        void HandleTopLeft(object sender, DragDeltaEventArgs args)
        {
            var element = AdornedElement as FrameworkElement;
            var thumb = sender as Thumb;
            if (element == null || thumb == null)
                return;

            EnforceSize(element);

            element.Width = Math.Max(element.Width - args.HorizontalChange, thumb.DesiredSize.Width);
            element.Height = Math.Max(element.Height - args.VerticalChange, thumb.DesiredSize.Height);
        }

        // Arrange the Adorners.
        protected override Size ArrangeOverride(Size finalSize)
        {
            // The outline comes from the adorned element's DesiredSize, and the handle size from
            // this adorner's own DesiredSize. Each handle is offset by half its size so it sits
            // centred on the outline. With a 200 by 100 element and 10 by 10 handles, the
            // top-right handle lands at (195, -5).
            var desiredWidth = AdornedElement.DesiredSize.Width;
            var desiredHeight = AdornedElement.DesiredSize.Height;
            var adornerWidth = DesiredSize.Width;
            var adornerHeight = DesiredSize.Height;
            // topleft
            m_topLeft.Arrange(new Rect(-adornerWidth / 2, -adornerHeight / 2, adornerWidth, adornerHeight));
            // top center
            m_topCenter.Width = desiredWidth;
            m_topCenter.Arrange(new Rect(0, -adornerHeight / 2, adornerWidth, adornerHeight));
            // topright
            m_topRight.Arrange(new Rect(desiredWidth - adornerWidth / 2, -adornerHeight / 2, adornerWidth, adornerHeight));

            // middle left
            m_middelLeft.Height = desiredHeight;
            m_middelLeft.Arrange(new Rect(-adornerWidth / 2, 0, adornerWidth, adornerHeight));
            // middle right
            m_middelRight.Height = desiredHeight;
            m_middelRight.Arrange(new Rect(desiredWidth - adornerWidth / 2, 0, adornerWidth, adornerHeight));

            // bottom left
            m_bottomLeft.Arrange(new Rect(-adornerWidth / 2, desiredHeight - adornerHeight / 2, adornerWidth, adornerHeight));
            // bottom center
            m_bottomCenter.Width = desiredWidth;
            m_bottomCenter.Arrange(new Rect(0, desiredHeight - adornerHeight / 2, adornerWidth, adornerHeight));
            // bottom right
            m_bottomRight.Arrange(new Rect(desiredWidth - adornerWidth / 2, desiredHeight - adornerHeight / 2, adornerWidth, adornerHeight));

            // Claims the full offered size unchanged.
            return finalSize;
        }

        /// <summary>
        /// Auto-sized elements report NaN for Width and Height, so their measured DesiredSize is
        /// copied in to give the handlers numbers to add to.
        /// </summary>
        void EnforceSize(FrameworkElement adornedElement)
        {
            if (double.IsNaN(adornedElement.Width))
                adornedElement.Width = adornedElement.DesiredSize.Width;
            if (double.IsNaN(adornedElement.Height))
                adornedElement.Height = adornedElement.DesiredSize.Height;

            // The cap applies only when the logical parent is a FrameworkElement. It sets MaxWidth
            // and MaxHeight to the parent's current actual size, so a drag past the parent's
            // bounds is limited at layout. For example, a Width of 500 inside a parent 400 wide
            // renders 400 wide.
            if (adornedElement.Parent is FrameworkElement)
            {
                adornedElement.MaxHeight = (adornedElement.Parent as FrameworkElement).ActualHeight;
                adornedElement.MaxWidth = (adornedElement.Parent as FrameworkElement).ActualWidth;
            }
        }

        // Override the VisualChildrenCount and GetVisualChild properties to interface with 
        // the adorner's visual collection.
        protected override int VisualChildrenCount => m_visualChildren.Count;

        /// <summary>
        /// The index follows the order in which the constructor added the thumbs.
        /// </summary>
        protected override Visual GetVisualChild(int index) => m_visualChildren[index];
    }
}
