/*
 * Maps the page-size enum to fixed page dimensions and to System.Printing media sizes. Each
 * dimension struct holds one portrait width and height. Size(type) picks a struct by enum value,
 * and the orientation overloads swap width and height for any orientation other than Vertical.
 * PageMediaSize builds on that result, while Ratio scales a page's width or height against
 * Letter's, so Letter is the reference size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Common.Print.Data.Enums
{
    /// <summary>
    /// Portrait width and height as constants; the structs below follow the same pattern, and
    /// Tabloid reads Ledger's values.
    /// </summary>
    public struct Letter_Page_Dimensions
    {
        public const double Width = 816d;
        public const double Height = 1056d;
    }

    public struct Legal_Page_Dimensions
    {
        public const double Width = 816d;
        public const double Height = 1344d;
    }

    public struct Executive_Page_Dimensions
    {
        public const double Width = 696d;
        public const double Height = 1012.8000000000001;
    }

    public struct Ledger_Page_Dimensions
    {
        public const double Width = 1056d;
        public const double Height = 1632d;
    }

    public struct A3_Page_Dimensions
    {
        public const double Width = 1122.5196850393702;
        public const double Height = 1587.4015748031497;
    }

    /// <summary>
    /// A4 height equals A3 width and A5 height equals A4 width; B5 height likewise equals B4 width.
    /// </summary>
    public struct A4_Page_Dimensions
    {
        public const double Width = 793.7007874015749;
        public const double Height = 1122.5196850393702;
    }

    public struct A5_Page_Dimensions
    {
        public const double Width = 559.3700787401575;
        public const double Height = 793.7007874015749;
    }

    public struct B4_Page_Dimensions
    {
        public const double Width = 944.8818897637796;
        public const double Height = 1334.1732283464567;
    }

    public struct B5_Page_Dimensions
    {
        public const double Width = 665.1968503937007;
        public const double Height = 944.8818897637796;
    }

    /// <summary>
    /// These numbers are cast straight to PageMediaSizeName, so each must equal the intended
    /// member's value; Undefined has no dimensions and makes Size throw.
    /// </summary>
    public enum PageSizeTypes
    {
        Undefined = 0,
        Letter = 93,
        Legal = 91,
        Executive = 88,
        Tabloid = 110,
        A3 = 5,
        A4 = 8,
        A5 = 11,
        B4 = 56,
        B5 = 58
    }

    public static class PageSizeTypesExtensions
    {
        public static System.Printing.PageMediaSizeName PageMediaSizeName(this PageSizeTypes type)
        {
            return (System.Printing.PageMediaSizeName)type;
        }

        public static System.Printing.PageMediaSize PageMediaSize
            (this PageSizeTypes type, Orientation? orientation = null)
        {
            // A null orientation is treated as Vertical, giving the portrait dimensions.
            Size size = type.Size(orientation.GetValueOrDefault(Orientation.Vertical));
            return new System.Printing.PageMediaSize(type.PageMediaSizeName(), size.Width, size.Height);
        }

        /// <summary>
        /// Retrieves the corresponding <see cref="Size"/> for the supported ANSI/ISO media sizes.
        /// </summary>
        /// <param name="type">The enumeration to convert to a <see cref="Size"/>.</param>
        /// <returns>The <see cref="Size"/> for the supported media sizes.</returns>
        /// <exception cref="Exception">Thrown when the enum value is undefined or invalid.</exception>
        public static Size Size(this PageSizeTypes type)
        {
            // Tabloid returns Ledger dimensions; Undefined and any value not listed reach the
            // default and throw a plain Exception.
            switch (type)
            {
                case PageSizeTypes.Letter:
                    return new Size(Letter_Page_Dimensions.Width, Letter_Page_Dimensions.Height);
                case PageSizeTypes.Legal:
                    return new Size(Legal_Page_Dimensions.Width, Legal_Page_Dimensions.Height);
                case PageSizeTypes.Executive:
                    return new Size(Executive_Page_Dimensions.Width, Executive_Page_Dimensions.Height);
                case PageSizeTypes.Tabloid:
                    return new Size(Ledger_Page_Dimensions.Width, Ledger_Page_Dimensions.Height);
                case PageSizeTypes.A3:
                    return new Size(A3_Page_Dimensions.Width, A3_Page_Dimensions.Height);
                case PageSizeTypes.A4:
                    return new Size(A4_Page_Dimensions.Width, A4_Page_Dimensions.Height);
                case PageSizeTypes.A5:
                    return new Size(A5_Page_Dimensions.Width, A5_Page_Dimensions.Height);
                case PageSizeTypes.B5:
                    return new Size(B5_Page_Dimensions.Width, B5_Page_Dimensions.Height);
                case PageSizeTypes.B4:
                    return new Size(B4_Page_Dimensions.Width, B4_Page_Dimensions.Height);
                default:
                    throw new Exception("Invalid page dimensions");
            }
        }

        public static Size Size(this PageSizeTypes type, Orientation orientation)
        {
            if (orientation == Orientation.Vertical)
            {
                return type.Size();
            }
            else
            {
                // Size is a value type, so swapping this local copy leaves the constants
                // untouched; for example, Letter with Horizontal yields 1056 by 816.
                Size size = type.Size();
                double temp = size.Width;
                size.Width = size.Height;
                size.Height = temp;
                return size;
            }
        }

        /// <summary>
        /// Same swap as above but for any size: Vertical returns the input unchanged, and every
        /// other orientation returns a new Size with width and height exchanged.
        /// </summary>
        public static Size Size(this Size size, Orientation orientation)
        {
            if (orientation == Orientation.Vertical)
            {
                return size;
            }
            else
            {
                return new Size(size.Height, size.Width);
            }
        }

        public static double Ratio(this PageSizeTypes type, Size? margins = null, bool portrait = true)
        {
            // Letter with no margins is the reference page, so the ratio is 1 without computing.
            if (type == PageSizeTypes.Letter && margins == null)
            {
                return 1;
            }
            // The unrotated size is always used; portrait only picks which axis is compared, width
            // against Letter's width or height against Letter's height, each widened by the margin
            // on that axis.
            Size size = type.Size();
            if (!portrait)
            {
                return size.Height / (Letter_Page_Dimensions.Height + (margins.HasValue ? margins.Value.Height : 0));
            }
            else
            {
                // For example, A4 with no margins gives 793.70 / 816, about 0.973; with portrait
                // false it gives 1122.52 / 1056, about 1.063.
                return size.Width / (Letter_Page_Dimensions.Width + (margins.HasValue ? margins.Value.Width : 0));
            }
        }
    }
}
