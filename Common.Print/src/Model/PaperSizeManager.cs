/*
 * Builds one shared list of paper sizes when the type is first used and answers lookups against it
 * by display name, media name or region. The static constructor reads rows from a data file, or
 * falls back to a built-in set, and converts each size to device independent units (1/96 inch).
 * Name lookups match either the display name or the media enum name, ignoring case. Ratio relates
 * a paper to the Letter entry for scaling print jobs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using Common.SuiteTools;
using Newtonsoft.Json;

namespace Common.Print.Model
{
    /// <summary>
    /// Calculation if the margins of each paper print template
    /// </summary>
    public static class PaperSizeManager
    {
        /// <summary>
        /// Filled once by the static constructor and read by every member. PaperSizes hands out
        /// this same instance, so entries added or removed through it affect all lookups.
        /// </summary>
        private static readonly List<PaperSize> m_paperSizes;
        
        static PaperSizeManager()
        {
            m_paperSizes = new List<PaperSize>();

            // Each row holds a display name, a media size enum name, a "width, height" pair and an
            // optional region code text.
            var papers = new List<string[]>();
            try
            {
                // The template folder under DataPath is tried first, then ProtectedDataPath. The
                // built-in rows are used only when both loads return false.
                if (!JsonTools.Load(papers, Path.Combine(SuiteProps.Configuration.DataPath, "PrintTemplates", "PaperSizes.dat")) && !JsonTools.Load(papers, Path.Combine(SuiteProps.Configuration.ProtectedDataPath, "PaperSizes.dat")))
                {
                    papers.Add(new[] {"Letter", PageMediaSizeName.NorthAmericaLetter.ToString(), "8.5, 11"});
                    papers.Add(new[] {"Legal", PageMediaSizeName.NorthAmericaLegal.ToString(), "8.5, 14"});
                    papers.Add(new[] {"Executive", PageMediaSizeName.NorthAmericaExecutive.ToString(), "7.25, 10.5"});
                    papers.Add(new[] {"A3", PageMediaSizeName.ISOA3.ToString(), "297, 420"});
                    papers.Add(new[] {"A4", PageMediaSizeName.ISOA4.ToString(), "210, 297"});
                    papers.Add(new[] {"A5", PageMediaSizeName.ISOA5.ToString(), "148, 210"});
                    papers.Add(new[] {"B4 (Japan)", PageMediaSizeName.JISB4.ToString(), "257, 364", "JP"});
                    papers.Add(new[] {"B5 (Japan)", PageMediaSizeName.JISB5.ToString(), "182, 257", "JP"});
                }

                foreach (var row in papers)
                {
                    // Media names parse case-insensitively. An unknown media name or a malformed
                    // size throws and ends in the catch below.
                    PaperSize ps = new PaperSize
                    {
                        Name = row[0],
                        MediaName = (PageMediaSizeName)Enum.Parse(typeof(PageMediaSizeName), row[1], true),
                        Size = System.Windows.Size.Parse(row[2]),
                        Region = row.Length > 3 ? row[3] : null
                    };
                    // size is inches in PaperSizes.dat, 
                    // Any size that is less than 100 then assume
                    // it be to be inches else it is mm
                    if (ps.Size.Width > 100)
                    {
                        // Convert from mm to device independent units.
                        ps.Size = new Size(ps.Size.Width / 25.4 * 96, ps.Size.Height / 25.4 * 96);
                    }
                    else
                    {
                        // Letter 8.5 x 11 inches becomes 816 x 1056 units here, while A4 210 x 297
                        // mm took the branch above and became about 793.7 x 1122.5.
                        ps.Size = new Size(ps.Size.Width * 96, ps.Size.Height * 96);
                    }

                    m_paperSizes.Add(ps);
                }
            }
            catch (Exception e)
            {
                // The error is shown and then rethrown. Because this is a static constructor, the
                // type is unusable afterwards and later accesses throw
                // TypeInitializationException.
                SuiteProps.ErrorMessageBox($"Error processing PaperSizes.dat: {e.Message}");
                throw;
            }
        }

        public static IList<PaperSize> PaperSizes => m_paperSizes;

        public static IEnumerable<PaperSize> FilteredPaperSizes
        {
            get
            {
                var region = new RegionInfo(CultureInfo.CurrentCulture.Name);
                // Entries with no region are always kept. Other entries are kept when their region
                // text contains the current two-letter code, so text listing several codes matches
                // any of them.
                return m_paperSizes.Where(s => string.IsNullOrEmpty(s.Region) || s.Region.Contains(region.TwoLetterISORegionName));
            }
        }

        public static bool Contains(string name)
        {
            return m_paperSizes.Any(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)) ||
                   m_paperSizes.Any(s => string.Equals(s.MediaName.ToString(), name, StringComparison.OrdinalIgnoreCase)); 
        }

        public static PaperSize Find(string name)
        {
            return m_paperSizes.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(s.MediaName.ToString(), name, StringComparison.OrdinalIgnoreCase));
        }

        public static PaperSize Find(PageMediaSizeName mediaName)
        {
            return m_paperSizes.FirstOrDefault(s => mediaName == s.MediaName);

        }

        public static PageMediaSizeName MediaType(string name)
        {
            // An unmatched name yields PageMediaSizeName.Unknown here, instead of throwing as the
            // size helpers below do.
            return Find(name)?.MediaName ?? PageMediaSizeName.Unknown;
        }

        public static Size GetSize(string name)
        {
            // name must resolve to an entry: Find returns null for an unknown name, and the
            // dereference then throws NullReferenceException.
            return Find(name).Size;
        }

        public static Size GetSize(string name, Orientation? orientation)
        {
            return Find(name).GetSize(orientation);
        }

        public static PageMediaSize GetPageMediaSize(string name, Orientation? orientation = null)
        {
            PaperSize paperSize = Find(name);

            var size = paperSize.GetSize(orientation);
            return new PageMediaSize(paperSize.MediaName, size.Width, size.Height);
        }

        /// <summary>
        /// The ratio is the scale factor used when printing to standard letter paper.
        /// It is the amount larger (or smaller) compared to the same print job
        /// </summary>
        /// <param name="name"></param>
        /// <param name="margins"></param>
        /// <param name="portrait"></param>
        /// <returns></returns>
        public static double Ratio(string name, Size? margins = null, bool portrait = true)
        {
            // Both this name and a Letter entry must be in the list, because neither lookup result
            // is checked for null.
            var paperSize = Find(name);
            if (paperSize.MediaName == PageMediaSizeName.NorthAmericaLetter && margins == null)
            {
                return 1.0;
            }
            var letterSize = Find(PageMediaSizeName.NorthAmericaLetter);

            var size = paperSize.Size;


            // Portrait compares widths, and landscape compares heights, against Letter plus the
            // margins. For example, A4 in portrait with no margins gives 793.7 / 816, about 0.973.
            // The paper's stored portrait size is used for both orientations.
            return portrait ? (size.Width / (letterSize.Size.Width + (margins?.Width ?? 0))) :
                (size.Height / (letterSize.Size.Height + (margins?.Height ?? 0)));
        }

        public static Size Size(this Size size, Orientation orientation)
        {
            // Unlike PaperSize.GetSize, this takes a non-nullable orientation; any value other
            // than Vertical swaps width and height.
            return orientation == Orientation.Vertical ? size : new Size(size.Height, size.Width);
        }

        public static string DefaultPaperSize
        {
            get 
            {
                var regionInfo = new RegionInfo(CultureInfo.CurrentCulture.Name);
                string region = regionInfo.TwoLetterISORegionName;
                // The regions listed below get "Letter" and all others get "A4". The result is a
                // display name, and Find resolves it only if the loaded list has such an entry.
                switch (region)
                {
                    case "US":   // United States
                    case "CA":   // Canada
                    case "PA":   // Panama
                    case "MX":   // Mexico
                    case "CL":   // Chile 
                    case "CO":   // Columbia
                    case "DO":   // Dominican Republic
                    case "GT":   // Guatemala
                    case "PH":   // Philippines
                        return "Letter"; // 8.5 x 11 inches
                    default:
                        return "A4";     // 210 x 297 mm
                }
            }
        }
    }
}
