using System.Windows;

namespace Seldavex.WpfGraph
{
    public static class FreezableExtensions
    {
        /// <summary>
        /// Freezes the freezable where it can be frozen and returns it, e.g.
        /// <c>new SolidColorBrush(color).Freeze&lt;SolidColorBrush&gt;()</c>.
        /// </summary>
        public static T Freeze<T>(this T freezable) where T : Freezable
        {
            return Graph.Freeze(freezable);
        }
    }
}
