/*
 * Caches the audiogram dark and light line brushes from application resources and returns one of
 * them by flag.
 */
using System.Windows;
using System.Windows.Media;

namespace Common.ElvaNia.Helpers
{
    class BrushGetter
    {
        static internal Brush GetBrush(bool primary)
        {
            // Only the primary field is checked, so both brushes are looked up together on the
            // first call, falling back to black or gray when a resource is missing.
            if (m_primary == null)
            {
                m_primary = Application.Current.TryFindResource("AudiogramDarkLineBrush") as Brush ?? Brushes.Black;
                m_secondary = Application.Current.TryFindResource("AudiogramLightLineBrush") as Brush ?? Brushes.Gray;
            }

            return primary ? m_primary : m_secondary;
        }

        static private Brush m_primary;
        static private Brush m_secondary;
    }
}
