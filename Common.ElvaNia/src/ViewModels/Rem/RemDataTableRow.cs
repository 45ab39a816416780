/*
 * Builds one table row from an REM curve, a list of gain points or an audiogram. Each row has a
 * label, an ear, a colour and one level per requested frequency. Every constructor fills Points in
 * the order of the given frequencies, so all rows of a table line up under the same columns, and a
 * frequency with no value can be held as a null level.
 */
namespace Common.ElvaNia.Module.ViewModels.Rem
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Media;
    using Aud.Audiometry.Audiogram;
    using global::Common.Data.Helpers.Calc;
    using Seldavex.MvvmTools.Converters;
    using Interfaces.Core.Common;
    using Interfaces.Enums;

    public class RemDataTableRow
    {
        private Color? m_backgroundColor;

        public RemDataTableRow(IRemCurveViewModel curve, IList<int> frequencies)
        {
            // Kept so the table view model can tell which curves and targets already have a row;
            // it stays null for rows built by the other two constructors.
            Curve = curve;
            Label = curve.ToDescription(false);
            // Null when the curve has no data or its data has no conditions.
            InputLevel = curve.BaseRemCurveData?.Conditions?.SignalLevel;
            m_backgroundColor = curve.OverrideColor ?? curve.Color;
            Earside = curve.Earside;
            Points = new List<RowPoint>();

            // The level at each column frequency is read from an interpolator built on the curve's
            // own frequency and level arrays, so the columns need not match the curve's
            // frequencies.
            var interp = new Seldavex.MvvmTools.Math.LogInterpolator(curve.Frequencies, curve.Levels);
            foreach (var f in frequencies)
            {
                Points.Add(new RowPoint { Frequency = f, Level = interp[f] });
            }
        }

        public RemDataTableRow(string label, Earside earside, IList<GainPoint> points, IList<int> frequencies, Color? color = null)
        {
            Label          = label;
            Earside        = earside;
            m_backgroundColor = color;
            Points = new List<RowPoint>();
            foreach (var f in frequencies)
            {
                Points.Add(new RowPoint { Frequency = f, Level = Calc.FindPoint(points, f, i => points[i].Gain) });
            }
        }

        public RemDataTableRow(AudiogramCurveViewModel audiogram, IList<int> frequencies)
        {
            Label          = EnumLocalizationConverter.Convert(audiogram.AudiometryCurveData.ThresholdType, "short") + " (" + global::Common.Localization.Properties.EnumResources.Common_Interfaces_Enums_AudioMode_SPL + ")";
            m_backgroundColor = audiogram.OverrideColor ?? (audiogram.Color ?? EarsideExtensions.GetLineColor(audiogram.AudiometryCurveData.Earside, true));
            Earside        = audiogram.Earside;

            Points = new List<RowPoint>();

            // Only points whose status counts as valid are used, and a column needs an exact
            // frequency match: if the audiogram has no valid point at 1500, that column's level
            // stays null.
            var validPoints = audiogram.AudiometryCurveData.Where(p => p.Status.IsLikeValid());
            foreach (var f in frequencies)
            {
                var point = validPoints.FirstOrDefault(p => p.Frequency == f);
                Points.Add(new RowPoint { Frequency = f, Level = point?.Level });
            }
        }

        internal IRemCurveViewModel Curve { get; }
        public Earside Earside { get; set; }
        public double? InputLevel { get; set; }
        public string Label { get; set; }

        public Color BackgroundColor => m_backgroundColor ?? SuiteTools.SuiteProps.ResourceColor("Background");

        /// <summary>
        /// A row with its own colour draws its text in the theme background colour; an uncoloured
        /// row uses the normal foreground colour on the normal background.
        /// </summary>
        public Color ForegroundColor => SuiteTools.SuiteProps.ResourceColor(m_backgroundColor == null ? "Foreground" : "Background");

        public IList<RowPoint> Points { get; set; }

        public class RowPoint
        {
            public int Frequency { get; set; }
            public double? Level { get; set; }
        }
    }

}
