/*
 * Wraps one SpeechDataPoint for display. It relays the point's level and masking changes as its
 * own notifications and keeps cached Total, Correct and Score values in step with the point. The
 * counts are recomputed whenever the point's word collection changes or it reports a Score or
 * FixedWordCount change. DeleteWordCommand removes a word from the point, and the resulting
 * collection change refreshes the counts. Dispose detaches from the point's events.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using Common.Data.Aud.Speech;
using Common.Data.Helpers;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.AudBaseModule.ViewModels
{
    public class SpeechPointViewModel : PropertyChangeHelper, IDisposable
    {
        #region ctor

        public SpeechPointViewModel(SpeechDataPoint dataPoint)
        {
            m_dataPoint = dataPoint;

            // A null point is tolerated here; total, correct and score then stay at zero.
            if (m_dataPoint != null)
            {
                // The handlers are subscribed only for a non-null point, which is what lets
                // UpdateScoreAndTotal read m_dataPoint without a null check.
                m_dataPoint.PropertyChanged += OnDataPointOnPropertyChanged;
                m_dataPoint.CollectionChanged += OnDataPointOnCollectionChanged;

                UpdateScoreAndTotal();
            }

            DeleteWordCommand = new GenericCommand<SpeechWord>(w => DeleteWord(w));
        }

        #endregion ctor

        #region private vars

        private readonly SpeechDataPoint m_dataPoint;
        private int m_total;
        private int m_score;
        private int m_correct;

        #endregion private vars

        #region private

        private void OnDataPointOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            UpdateScoreAndTotal();
        }

        private void OnDataPointOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Property names are matched as literal strings, so renaming a property on
            // SpeechDataPoint would silently stop it being relayed; unlisted names are ignored.
            switch (args.PropertyName)
            {
                case "Level":
                    OnPropertyChanged(nameof(Level));
                    break;
                case "MaskingLevel":
                    OnPropertyChanged(nameof(MaskingLevel));
                    break;
                case "IsMasked":
                    OnPropertyChanged(nameof(IsMasked));
                    break;
                case "Score":
                case "FixedWordCount":
                    UpdateScoreAndTotal();
                    break;
            }
        }

        #endregion private

        #region public

        public SpeechDataPoint DataPoint => m_dataPoint;

        /// <summary>
        /// Without a point, Level reads 0, IsMasked reads false and MaskingLevel reads null.
        /// </summary>
        public double Level => m_dataPoint?.Level ?? 0;

        public bool IsMasked => m_dataPoint?.IsMasked ?? false;

        public double? MaskingLevel => m_dataPoint?.MaskingLevel;

        public int Total
        {
            get => m_total;
            private set => SetProperty(value, ref m_total);
        }

        public int Correct
        {
            get => m_correct;
            private set => SetProperty(value, ref m_correct);
        }

        public int Score
        {
            get => m_score;
            private set => SetProperty(value, ref m_score);
        }

        /// <summary>
        /// Each setter raises its notification only when the value actually changes. Math.Round
        /// defaults to banker's rounding, so a score of 72.5 shows as 72 and 73.5 shows as 74.
        /// </summary>
        private void UpdateScoreAndTotal()
        {
            Total = m_dataPoint.GetCount();
            Correct = m_dataPoint.GetCorrectCount();
            Score = (int)Math.Round(m_dataPoint.GetScore());
        }

        #endregion public

        #region commands

        public System.Windows.Input.ICommand DeleteWordCommand { get; }

        private void DeleteWord(SpeechWord word)
        {
            m_dataPoint?.Remove(word);
        }

        #endregion commands

        #region dispose

        /// <summary>
        /// Unsubscribing stops the point's events from reaching this view model once it is
        /// disposed; the point itself is left untouched.
        /// </summary>
        public void Dispose()
        {
            if (m_dataPoint != null)
            {
                m_dataPoint.PropertyChanged -= OnDataPointOnPropertyChanged;
                m_dataPoint.CollectionChanged -= OnDataPointOnCollectionChanged;
            }
        }

        #endregion dispose
    }
}
