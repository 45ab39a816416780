/*
 * Edits the score at one whole level of the shared speech curve, which is owned by the curve view
 * model. Every read and write looks the point up again, so the row holds no copy of it. Writing a
 * value clamps it to 0–100 and either updates the point found or adds a new point marked heard.
 */
using System;
using System.Linq;
using Common.Data.Aud.Speech;
using Common.ElvaNia.Module.ViewModels.Aud.Speech;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.AudModule.ViewModels.SpeechRecognition
{
    /// <summary>
    /// One level row of the speech recognition data editor: the score stored at that level on the
    /// curve. Typing a score stores it as a fixed score (0 to 100); clearing it removes the point.
    /// </summary>
    public class SpeechDataPointEditorViewModel : PropertyChangeHelper
    {
        private readonly SpeechRecognitionCurveViewModel m_curveViewModel;

        public SpeechDataPointEditorViewModel(int level, SpeechRecognitionCurveViewModel curveViewModel)
        {
            Level = level;
            m_curveViewModel = curveViewModel;
        }

        public int Level { get; }

        private SpeechCurveData Curve => m_curveViewModel.SpeechRecognitionCurveData;

        /// <summary>
        /// Picks the first point whose level rounds to this row, away from zero: 32.5 matches row
        /// 33, and 32.4 matches row 32.
        /// </summary>
        private SpeechDataPoint Point => Curve.FirstOrDefault(p => (int)Math.Round(p.Level, MidpointRounding.AwayFromZero) == Level);

        public double? Score
        {
            get
            {
                var point = Point;
                // A point whose HasScore is false reads as empty, the same as a missing point.
                return point != null && point.HasScore() ? point.Score : (double?)null;
            }
            set
            {
                var point = Point;
                if (value == null)
                {
                    if (point != null)
                    {
                        Curve.Remove(point);
                    }
                }
                else if (point == null)
                {
                    // Clamped the same way as an update, e.g. 150 is stored as 100 and −5 as 0.
                    Curve.Add(new SpeechDataPoint { Level = Level, FixedScore = Math.Max(0, Math.Min(100, value.Value)), Status = AudStatus.Heard });
                }
                else
                {
                    point.FixedScore = Math.Max(0, Math.Min(100, value.Value));
                }

                OnPropertyChanged(nameof(Score));
            }
        }
    }
}
