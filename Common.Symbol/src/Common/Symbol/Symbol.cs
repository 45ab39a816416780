/*
 * Holds a symbol's parts and drawing settings, saved and cloned through JSON, and draws it:
 * CreateUiElement puts every part on a square canvas sized to the largest part, then scales that
 * canvas into a Viewbox of the requested size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Common.Interfaces.Symbol;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Symbol
{
    /// <summary>
    /// A symbol of a symbol set: its parts drawn in design space, scaled to the size asked for.
    /// </summary>
    public class Symbol : PropertyChangeHelper, ISymbol
    {
        private const double DefaultDesignSize = 20;

        [JsonConverter(typeof(SymbolPartListConverter))]
        public IList<ISymbolPart> Parts { get; set; } = new List<ISymbolPart>();
        public Color LineColor { get; set; } = Colors.Black;
        public double? StrokeThickness { get; set; }
        public HorizontalAlignment? HorizontalAlignment { get; set; }
        public IList<double> StrokeDashArray { get; set; }
        public int? OverlapGroup { get; set; }
        public int? OverlapOrder { get; set; }

        public object Clone() => JsonConvert.DeserializeObject<Symbol>(JsonConvert.SerializeObject(this));

        public UIElement CreateUiElement(Color? overrideColor = null, double? size = null, Color? backgroundColor = null)
        {
            // The design size is the largest width or height among parts that have a size, else
            // 20; parts of 16x10 and 12x24 give 24.
            double designSize = Parts.Select(p => p.Size).Where(s => s.HasValue)
                .Select(s => Math.Max(s.Value.Width, s.Value.Height)).DefaultIfEmpty(DefaultDesignSize).Max();
            var canvas = new Canvas { Width = designSize, Height = designSize };
            if (backgroundColor.HasValue)
                canvas.Background = new SolidColorBrush(backgroundColor.Value);
            foreach (var part in Parts)
                canvas.Children.Add(part.CreatePart(LineColor, overrideColor));
            // The Viewbox stretches the canvas to the requested size; when no size is given it
            // keeps the design size.
            return new Viewbox { Width = size ?? designSize, Height = size ?? designSize, Child = canvas };
        }
    }
}
