using System.Printing;
using System.Windows;
using System.Windows.Controls;

namespace Common.Print.Model
{
    public class PaperSize
    {
        /// <summary>
        /// Name to be displayed in the UI
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Printer media name matched to this paper in print tickets.
        /// </summary>
        public PageMediaSizeName MediaName { get; set; }

        /// <summary>
        /// Width by height of the on-screen representation of the paper in device independent units (1/96 inch)
        /// </summary>
        public Size Size { get; set; }

        public string Region { get; set; }

        /// <summary>
        /// A null orientation counts as portrait; landscape swaps width and height.
        /// </summary>
        public Size GetSize(Orientation? orientation)
        {
            if ((orientation == null) || (orientation == Orientation.Vertical))
            {
                return Size;
            }

            return new Size(Size.Height, Size.Width);
        }
    }
}
