/*
 * Wraps a speech data point for binding. It re-raises the point's level, masking and status
 * notices under its own property names. It recomputes the cached total, correct and rounded score
 * when the fixed score, the word count or the point's collection changes. A null point gives
 * default values and counts that stay zero.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using Common.Data.Aud.Speech;
using Common.Interfaces.Enums;
using Common.Localization;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.ElvaNia.Module.ViewModels.Aud.Speech
{
    internal class SpeechPointViewModel : PropertyChangeHelper
    {
        private int m_total;
        private int m_score;
        private int m_correct;

        /// <summary>
        /// May be null; the pass-through properties then return defaults and the counts are never
        /// updated.
        /// </summary>
        private readonly SpeechDataPoint m_dataPoint;



        public SpeechPointViewModel(SpeechDataPoint dataPoint)
        {
            m_dataPoint = dataPoint;

            if (m_dataPoint != null)
            {
                m_dataPoint.PropertyChanged += OnDataPointOnPropertyChanged;
                m_dataPoint.CollectionChanged += OnDataPointOnCollectionChanged;
            }

            // Runs once so the counts reflect the point's existing contents before any change
            // event arrives.
            UpdateScoreAndTotal();
        }

        private void OnDataPointOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            UpdateScoreAndTotal();
        }

        private void OnDataPointOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Property names not listed here raise nothing on this view model.
            switch (args.PropertyName)
            {
                case nameof(SpeechDataPoint.Level):
                    OnPropertyChanged(nameof(Level));
                    break;

                case nameof(SpeechDataPoint.MaskingLevel):
                    OnPropertyChanged(nameof(MaskingLevel));
                    break;

                case nameof(SpeechDataPoint.IsMasked):
                    OnPropertyChanged(nameof(IsMasked));
                    break;

                // Either fixed value can change all three counts, so both trigger a full
                // recomputation instead of a single notice.
                case nameof(SpeechDataPoint.FixedScore):
                case nameof(SpeechDataPoint.FixedWordCount):
                    UpdateScoreAndTotal();
                    break;

                case nameof(SpeechDataPoint.Status):
                    OnPropertyChanged(nameof(Status));
                    break;
            }
        }

        public SpeechDataPoint DataPoint => m_dataPoint;
        public AudStatus Status => m_dataPoint?.Status ?? default(AudStatus);
        public double Level => m_dataPoint?.Level ?? 0;
        public bool IsMasked => m_dataPoint?.IsMasked ?? false;
        public double? MaskingLevel => m_dataPoint?.MaskingLevel;



        public int Total
        {
            get { return m_total; }
            private set { SetProperty(value, ref m_total); }
        }

        public int Correct
        {
            get { return m_correct; }
            private set { SetProperty(value, ref m_correct); }
        }


        public int Score
        {
            get { return m_score; }
            private set { SetProperty(value, ref m_score); }
        }


        /// <summary>
        /// All three values are re-read from the point each time; with a null point they stay at
        /// zero.
        /// </summary>
        private void UpdateScoreAndTotal()
        {
            if (m_dataPoint == null)
                return;

            Total = m_dataPoint.GetCount();
            Correct = m_dataPoint.GetCorrectCount();
            // The score is rounded to the nearest integer, so 66.7 becomes 67; Math.Round defaults
            // to banker's rounding, so 62.5 becomes 62.
            Score = (int)System.Math.Round(m_dataPoint.GetScore());
        }
    }
}
