/*
 * WrapPanel that gives every child the same slot size, the largest finite desired width or height
 * among its children depending on orientation, and can stretch that width so a whole number of
 * items fills the row.
 */
using System.Windows;
using System.Windows.Controls;

namespace Seldavex.MvvmTools.Controls
{
    public class UniformWrapPanel : WrapPanel
    {
        public static readonly DependencyProperty FillPanelProperty = DependencyProperty.Register(
            "FillPanel", typeof(bool), typeof(UniformWrapPanel), new PropertyMetadata(false));

        public bool FillPanel
        {
            get => (bool)GetValue(FillPanelProperty);
            set => SetValue(FillPanelProperty, value);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            double size;
            if (this.Orientation == Orientation.Horizontal)
            {
                // Reset to 0 so the slot shrinks when the widest child gets smaller; children are
                // measured against the full constraint.
                this.ItemWidth = 0;
                foreach (UIElement child in this.Children)
                {
                    child.Measure(constraint);
                    size = child.DesiredSize.Width;
                    if (!double.IsInfinity(size) && !double.IsNaN(size)
                                                 && size > this.ItemWidth)
                    {
                        this.ItemWidth = size;
                    }
                }
            }
            else
            {
                this.ItemHeight = 0;
                foreach (UIElement child in this.Children)
                {
                    child.Measure(constraint);
                    size = child.DesiredSize.Height;
                    if (!double.IsInfinity(size) && !double.IsNaN(size)
                                                 && size > this.ItemHeight)
                    {
                        this.ItemHeight = size;
                    }
                }
            }

            // Fill uses ItemWidth in either orientation: a width of 500 with 120-wide items fits
            // 4, so each item becomes 125 wide.
            if ((this.FillPanel) && (this.ItemWidth > 0))
            {
                var actualCount = (int) (constraint.Width / this.ItemWidth);
                if (actualCount > 0)
                    this.ItemWidth = constraint.Width / actualCount;
            }
                

            // The base WrapPanel then lays out the children using the ItemWidth or ItemHeight set
            // above.
            return base.MeasureOverride(constraint);
        }
    }
}
