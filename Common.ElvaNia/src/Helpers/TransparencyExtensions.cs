using System.Windows.Media;

namespace Common.ElvaNia.Module.Helpers
{
    /// <summary>
    /// Transparency as the graphs use it: 1 keeps a colour as it is, 0.5 lets half of it through.
    /// </summary>
    public static class TransparencyExtensions
    {
        public static Color SetTransparency(this Color color, double transparency)
        {
            color.A = (byte)System.Math.Round(color.A * transparency);
            return color;
        }

        public static SolidColorBrush SetTransparency(this SolidColorBrush brush, double transparency)
        {
            return new SolidColorBrush(brush.Color.SetTransparency(transparency));
        }
    }
}
