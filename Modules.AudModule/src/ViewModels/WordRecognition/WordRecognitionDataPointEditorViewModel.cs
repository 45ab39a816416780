/*
 * Edits one row of a speech curve, the point whose level equals the row's level and whose masking
 * level matches when one is set. SetPoint finds that point, and two subscriptions keep it in step.
 * Changes to the curve's collection re-pick the point, and the point's property changes are copied
 * into Score, Level, MaskingLevel and Status. Edits flow the other way, clamped before they reach
 * the point, and setting a score creates or removes the point. Curves for which IsMclUcl holds
 * read the point by level and rebuild the curve when the status is set. Dispose removes both
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Common.Data.Aud.Speech;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.AudModule.ViewModels.WordRecognition
{
    public class WordRecognitionDataPointEditorViewModel : PropertyChangeHelper, IDisposable
    {
        private readonly SpeechCurveData m_wrCurveData;
        private SpeechDataPoint m_wrDataPoint;
        private double? m_score;
        private int m_level;
        private int? m_level2;

        public WordRecognitionDataPointEditorViewModel(int level, SpeechCurveData wrDataCurve)
        {
            m_level = level;
            m_wrCurveData = wrDataCurve;
            // Subscribes before SetPoint so points added later are also picked up; Dispose must be
            // called to drop this subscription.
            m_wrCurveData.CollectionChanged += OnWordRecognitionDataCurveCollectionChanged;
            SetPoint();
        }

        private void SetPoint()
        {
            // Level is compared exactly with the integer row level, so a point stored at 42.4
            // matches no row; a null masking level matches any point at the level.
            WrPoint = m_wrCurveData.FirstOrDefault(n =>
                n.Level == m_level && (m_level2.HasValue ? n.MaskingLevel == m_level2 : true));

            OnPropertyChanged(nameof(Status));
        }

        private void OnWordRecognitionDataCurveCollectionChanged(object sender,
            NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Only points at this row's level matter: an untracked row adopts the first
                    // one, and a tracked row switches to a masked point, so masked points win over
                    // an unmasked one at the same level.
                    foreach (SpeechDataPoint newItem in args.NewItems)
                    {
                        if (newItem.Level != m_level)
                        {
                            continue;
                        }

                        if (m_wrDataPoint == null)
                        {
                            WrPoint = newItem;
                        }
                        else if (newItem.IsMasked)
                        {
                            WrPoint = newItem;
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (SpeechDataPoint oldItem in args.OldItems)
                    {
                        // Removing the tracked point re-runs the search, which may find another
                        // point at the same level or clear the row.
                        if (oldItem == m_wrDataPoint)
                        {
                            SetPoint();
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Reset:
                    SetPoint();
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // Replace and Move keep the current point.
                    break;
                case NotifyCollectionChangedAction.Move:

                    break;
                default:
                    // Any other action throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void OnWordRecognitionDataPointPropertyChanged(object sender,
            PropertyChangedEventArgs args)
        {
            var dataPoint = sender as SpeechDataPoint;
            if (dataPoint == null)
            {
                return;
            }

            switch (args.PropertyName)
            {
                case nameof(SpeechDataPoint.Level):
                    // Rounds away from zero, so 42.5 becomes 43 and -2.5 becomes -3, before
                    // passing through the Level setter.
                    Level = (int) Math.Round(dataPoint.Level, MidpointRounding.AwayFromZero);
                    break;

                case nameof(SpeechDataPoint.MaskingLevel):
                    MaskingLevel = dataPoint.MaskingLevel.HasValue
                        ? (int) Math.Round(dataPoint.MaskingLevel.Value, MidpointRounding.AwayFromZero)
                        : (int?) null;
                    break;

                case nameof(SpeechDataPoint.Score):
                    Score = dataPoint.Score;
                    break;

                case nameof(SpeechDataPoint.Status):
                    // For these curves only the row at the level of the curve's first point shows
                    // a status; every other row gets null.
                    if (m_wrCurveData.ThresholdType.IsMclUcl() &&
                        (m_wrCurveData.FirstOrDefault()?.Level != m_level))
                    {
                        Status = null;
                    }
                    else
                    {
                        Status = dataPoint.Status;
                    }

                    break;
            }
        }

        
        public double? Score
        {
            get => m_score;
            set
            {
                // Nullable Equals treats two nulls as equal, so clearing an already empty score
                // does nothing.
                if (value.Equals(m_score))
                {
                    return;
                }

                m_score = value;
                // For these curves the score is only stored and announced; no point is created,
                // removed or changed.
                if (m_wrCurveData.ThresholdType.IsMclUcl())
                {
                    OnPropertyChanged(nameof(Score));
                    return;
                }

                if (m_score == null)
                {
                    //remove point
                    if (m_wrDataPoint == null)
                    {
                        return;
                    }

                    // The point is removed from the curve first, then WrPoint is nulled, which
                    // unsubscribes from it and clears the other fields.
                    m_wrCurveData.Remove(m_wrDataPoint);
                    WrPoint = null;
                }
                else
                {
                    if (m_wrDataPoint == null)
                    {
                        // A masking level is clamped to -10..120, so 130 becomes 120; without one,
                        // a binaural ear copies the row level and other ears leave it null. The
                        // score is clamped to 0..100, so -5 becomes 0.
                        var dataPoint = new SpeechDataPoint
                        {
                            Level = m_level,
                            MaskingLevel = m_level2.HasValue
                                ? Math.Max(-10, Math.Min(120, m_level2.Value))
                                : m_wrCurveData.Earside.IsBinaural() ? m_level : m_level2,
                            FixedScore = Math.Max(0, Math.Min(100, m_score.Value)),
                            Status = AudStatus.Heard
                        };
                        // The point is tracked before it is added, so the collection's Add
                        // notification finds it already tracked.
                        WrPoint = dataPoint;
                        m_wrCurveData.Add(m_wrDataPoint);
                    }
                    else
                    {
                        // Clamped to 0..100 the same way as a new point's score.
                        m_wrDataPoint.FixedScore = Math.Max(0, Math.Min(100, m_score.Value));
                    }
                }

                OnPropertyChanged(nameof(Score));
            }
        }

        public int Level
        {
            get => m_level;
            set
            {
                if (value == m_level)
                {
                    return;
                }

                // Editing the level of an unset or invalid row marks it Heard. This happens
                // before the new level is stored.
                if (Status == null || Status == AudStatus.Invalid)
                {
                    Status = AudStatus.Heard;
                }

                m_level = value;
                if (m_wrDataPoint != null)
                {
                    // The row keeps the unclamped value while the point is clamped: entering 130
                    // leaves 130 here and 120 on the point.
                    m_wrDataPoint.Level = Math.Max(-10, Math.Min(120, m_level));
                }

                OnPropertyChanged(nameof(Level));
            }
        }

        public int? MaskingLevel
        {
            get => m_level2;
            set
            {
                if (value == m_level2)
                {
                    return;
                }

                m_level2 = value;
                if (m_wrDataPoint != null)
                {
                    // Same masking rule as at creation; clearing the masking level on a binaural
                    // ear writes the row level instead of null.
                    m_wrDataPoint.MaskingLevel = m_level2.HasValue
                        ? Math.Max(-10, Math.Min(120, m_level2.Value))
                        : m_wrCurveData.Earside.IsBinaural()
                            ? m_level
                            : m_level2;
                }

                OnPropertyChanged(nameof(MaskingLevel));
            }
        }

        public AudStatus? Status
        {
            // Invalid is shown as Heard, because Invalid is not among the offered Statuses.
            get => WrPoint != null
                ? WrPoint.Status == AudStatus.Invalid
                    ? AudStatus.Heard //for mclucl only 
                    : WrPoint.Status
                : (AudStatus?) null;
            set
            {
                // Compares with the displayed status, so setting Heard on an Invalid point is
                // ignored.
                if (value == Status)
                {
                    return;
                }

                if (m_wrCurveData.ThresholdType.IsMclUcl())
                {
                    // Masking level and score are saved before Clear, whose Reset notification
                    // runs SetPoint and can null both fields.
                    var maskingLevel = MaskingLevel;
                    var score = Score;
                    // These curves keep a single point: the curve is emptied and, for a non-null
                    // status, one point is rebuilt at this row's level.
                    m_wrCurveData.Clear();
                    if (value != null)
                    {
                        var point = m_wrCurveData.FirstOrDefault();
                        if (point == null)
                        {
                            point = new SpeechDataPoint
                            {
                                Level = m_level,
                                Status = value.Value,
                                MaskingLevel = maskingLevel
                            };
                            m_wrCurveData.Add(point);
                            // SetPoint picks up the new point, then the saved score is put back.
                            SetPoint();
                            Score = score;
                        }
                        else
                        {
                            point.Level = m_level;
                            point.Status = value.Value;
                            point.MaskingLevel = maskingLevel;
                        }
                    }
                }
                else if (m_wrDataPoint != null)
                {
                    // A null status is written as the enum's default value.
                    m_wrDataPoint.Status = value.GetValueOrDefault();
                }

                OnPropertyChanged(nameof(Status));
            }
        }

        /// <summary>
        /// Statuses offered for choice; Invalid is left out, which is why the Status getter shows
        /// it as Heard.
        /// </summary>
        private readonly List<AudStatus> m_statuses = new List<AudStatus>
        {
            AudStatus.Heard,
            AudStatus.NoResponse,
            AudStatus.CouldNotTest
        };

        public List<AudStatus> Statuses => m_statuses;

        private SpeechDataPoint WrPoint
        {
            // For these curves the point is looked up by level on every read instead of using the
            // tracked field.
            get => m_wrCurveData.ThresholdType.IsMclUcl()
                ? m_wrCurveData.FirstOrDefault(p =>
                    p.Level == m_level)
                : m_wrDataPoint;
            set
            {
                if (m_wrDataPoint == value)
                {
                    return;
                }

                if (m_wrDataPoint != null)
                {
                    // The old point is unsubscribed first, so its later changes no longer reach
                    // this row.
                    m_wrDataPoint.PropertyChanged -= OnWordRecognitionDataPointPropertyChanged;
                }

                m_wrDataPoint = value;
                if (m_wrDataPoint != null)
                {
                    // Values are copied through the setters, which can write rounded or clamped
                    // values back to the point; subscribing only afterwards keeps those writes
                    // from echoing into the handler.
                    Score = m_wrDataPoint.Score;
                    Level = (int) Math.Round(m_wrDataPoint.Level, MidpointRounding.AwayFromZero);
                    MaskingLevel = m_wrDataPoint.MaskingLevel.HasValue
                        ? (int) Math.Round(m_wrDataPoint.MaskingLevel.Value, MidpointRounding.AwayFromZero)
                        : (int?) null;
                    OnPropertyChanged(nameof(Status));
                    m_wrDataPoint.PropertyChanged += OnWordRecognitionDataPointPropertyChanged;
                }
                else
                {
                    Status = null;
                    Score = null;
                    MaskingLevel = null;
                }
            }
        }

        /// <summary>
        /// Score editing is offered only for threshold-like curve types.
        /// </summary>
        public bool IsScoreSupported => m_wrCurveData.ThresholdType.IsLikeThreshold();

        public void Dispose()
        {
            // Both handlers are removed, so neither the point nor the curve keeps calling into
            // this row.
            if (m_wrDataPoint != null)
            {
                m_wrDataPoint.PropertyChanged -= OnWordRecognitionDataPointPropertyChanged;
            }

            if (m_wrCurveData != null)
            {
                m_wrCurveData.CollectionChanged -= OnWordRecognitionDataCurveCollectionChanged;
            }
        }
    }
}
