/*
 * Reduces a word-recognition curve to one result (level, score, masking or second level, and a
 * WrScore) using the selected method: best score, first point reaching a target score, or
 * interpolation to the target. Changes to the method, the target score, the curve reference, the
 * curve's collection, or tracked point properties all rerun CalculateWr. CalculateWr clears every
 * result before recomputing and then raises Status. The new WrScore is copied back onto the curve
 * when the curve is not read-only. Dispose detaches the collection handler and the per-point
 * observer.
 */
#nullable enable
using Common.Data.Aud.Speech;
using Common.Data.Aud.WordRecognition;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;
using System;
using System.Linq;

namespace Common.Data.Helpers.Calc;

public class WrCalculator : PropertyChangeHelper, IDisposable
{
    private WordRecognitionCurveData? m_curveData;
    private CollectionElementPropertyObserver<SpeechDataPoint>? m_observer;

    public WrCalculator()
    {
    }

    /// <summary>
    /// calcScore is stored as the target score before the curve is attached.
    /// </summary>
    public WrCalculator(WrCalculationMethod method, double calcScore, WordRecognitionCurveData? curve = null)
    {
        m_wrCalculationMethod = method;
        m_wrCalculationScore = calcScore;
        CurveData = curve;
    }

    public WrCalculationMethod WrCalculationMethod
    {
        get => m_wrCalculationMethod;
        set
        {
            // Recalculation runs only when SetProperty reports that the value actually changed.
            if (SetProperty(value, ref m_wrCalculationMethod))
            {
                CalculateWr();
            }
        }
    }
    private WrCalculationMethod m_wrCalculationMethod = WrCalculationMethod.FirstAbove;

    public double WrCalculationScore
    {
        get => m_wrCalculationScore;
        set
        {
            if (SetProperty(value, ref m_wrCalculationScore))
            {
                CalculateWr();
            }
        }
    }
    private double m_wrCalculationScore = 50.0;

    public double? Level
    {
        get => m_level;
        // Values inside 0 to 120 inclusive are kept, and anything outside becomes null (for
        // example, 130 stores null). Score is notified as well because Status depends on both.
        private set
        {
            if (m_level == value)
            {
                return;
            }
            if (value is not null)
            {
                if (value.Value < 0.0)
                    value = null;
                else if (value.Value > 120.0)
                    value = null;
            }

            m_level = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(Score));
        }
    }
    private double? m_level;

    public double? Score
    {
        get => m_score;
        set => SetProperty(value, ref m_score);
    }
    private double? m_score;

    public AudStatus Status
    {
        // Returns Valid once both Score and Level are set. With no curve or an empty curve it
        // returns Invalid. Otherwise it returns the status of the first point that is not
        // like-valid, or Invalid when every point is valid but no result was found.
        get
        {
            if (Score.HasValue && Level.HasValue)
                return AudStatus.Valid;
            if (CurveData is null || !CurveData.Any())
                return AudStatus.Invalid;
            return CurveData.FirstOrDefault(p => !p.Status.IsLikeValid())?.Status ?? AudStatus.Invalid;
        }
    }

    public double? Level2
    {
        get => m_level2;
        private set
        {
            if (m_level2 == value)
            {
                return;
            }
            if (value is not null)
            {
                if (value.Value < 0.0)
                    value = null;
                else if (value.Value > 120.0)
                    value = null;
            }

            m_level2 = value;
            OnPropertyChanged();
        }
    }
    private double? m_level2;

    public double? MaskingLevel
    {
        get => m_maskingLevel;
        private set
        {
            if (m_maskingLevel == value)
            {
                return;
            }
            if (value is not null)
            {
                if (value.Value < 0.0)
                    value = null;
                else if (value.Value > 120.0)
                    value = null;
            }

            m_maskingLevel = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsMasked));
        }
    }
    private double? m_maskingLevel;

    /// <summary>
    /// Reads the backing field, so the MaskingLevel setter must raise IsMasked itself.
    /// </summary>
    public bool IsMasked => m_maskingLevel.HasValue;

    public WordRecognitionCurveData? CurveData
    {
        get => m_curveData;
        set
        {
            // Returning on the same instance prevents the handlers from being attached twice.
            if (value == m_curveData)
                return;

            // The old handlers are released before the field is swapped, so a replaced curve no
            // longer triggers recalculation here.
            m_observer?.Dispose();
            m_observer = null;

            if (m_curveData is not null)
            {
                m_curveData.CollectionChanged -= OnCurveCollectionChanged;
            }

            m_curveData = value;

            if (m_curveData is not null)
            {
                m_curveData.CollectionChanged += OnCurveCollectionChanged;
                m_observer = new(CurveData, OnSpeechPointPropertyChanged);
            }

            CalculateWr();
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// nameof(CurveData.Count) yields "Count". Property changes with any other name are ignored.
    /// </summary>
    private void OnSpeechPointPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs args)
    {
        switch (args.PropertyName)
        {
            case nameof(CurveData.Count):
            case nameof(SpeechDataPoint.Score):
            case nameof(SpeechDataPoint.Level):
            case nameof(SpeechDataPoint.MaskingLevel):
            case nameof(SpeechDataPoint.Status):
                CalculateWr();
                break;
        }
    }

    private void OnCurveCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
    {
        CalculateWr();
    }

    /// <summary>
    /// A null point leaves the results cleared. m_curveData is non-null here because
    /// CalculateWrInternal returns early on a null curve.
    /// </summary>
    private void SetWr(SpeechDataPoint? point, AudStatus? status = null)
    {
        if (point is not null)
            SetWr(point.Score, point.Level, point.MaskingLevel, point.GetRealCount(), m_curveData!.IsBinaural, status);
    }
    /// <summary>
    /// level2 is stored as Level2 for binaural curves and as MaskingLevel otherwise. Score and
    /// Level are set first, so the fallback Status is Valid unless Level was out of range and
    /// became null.
    /// </summary>
    private void SetWr(double score, double level, double? level2, int? wordCount, bool isBinaural = false, AudStatus? status = null)
    {
        Score = score;
        Level = level;
        if (isBinaural)
            Level2 = level2;
        else
            MaskingLevel = level2;
        WrScore = new (level, score, level2, isBinaural, status ?? Status)
        {
            Method = m_wrCalculationMethod,
            WordCount = wordCount
        };
    }

    public WrScore? WrScore
    {
        get => m_wrScore;
        set
        {
            if (SetProperty(value, ref m_wrScore))
            {
                // The result is mirrored onto the curve only when the curve accepts writes.
                if (m_curveData is { IsReadOnly: false })
                {
                    m_curveData.WrScore = m_wrScore;
                }
            }
        }
    }
    private WrScore? m_wrScore;

    // hledej bod s dosahem uspechu, pokud nenajdes interpoluj z okolnich bodu (pokud jsou) - tzn. pokud jsou mensi a vetsi

    private void CalculateWr()
    {
        CalculateWrInternal();
        OnPropertyChanged(nameof(Status));
    }

    private void CalculateWrInternal()
    {
        // calculate
        MaskingLevel = Level2 = Level = null;
        Score = null;

        if (m_curveData is null)
        {
            return;
        }

        if (CurveData.Any())
        {
            // When no point is valid, the point with the highest level is reported together with
            // its own status.
            if (CurveData.All(p => !p.Status.IsLikeValid()))
            {
                var highestPoint = CurveData.OrderByDescending(p => p.Level).FirstOrDefault();
                SetWr(highestPoint, highestPoint?.Status);
            }
            else
            {
                var method = WrCalculationMethod;
                // Interpolation is not used for binaural curves; BestScore is used instead.
                // Because of this, the later SetWr calls that omit isBinaural always fill
                // MaskingLevel.
                if (m_curveData.IsBinaural && method == WrCalculationMethod.Aproximate)
                    method = WrCalculationMethod.BestScore;

                switch (method)
                {
                    case WrCalculationMethod.BestScore:
                        SpeechDataPoint? bestPoint = null;
                        // This picks the valid point with the highest
                        // score, and the first such point on ties.
                        foreach (var point in CurveData)
                            if (point.Status.IsLikeValid() && (bestPoint is null || point.Score > bestPoint.Score))
                                bestPoint = point;
                        SetWr(bestPoint);
                        break;

                    case WrCalculationMethod.FirstAbove:
                        // The search follows curve order. With scores 30, 60 and 80 and a target
                        // of 50, the 60 point is chosen.
                        var upper = CurveData.FirstOrDefault(p => p.Status.IsLikeValid() && p.Score >= WrCalculationScore);
                        SetWr(upper);
                        break;

                    case WrCalculationMethod.Aproximate:

                        if (CurveData is null || CurveData.Count == 0)
                        {
                            return;
                        }
                        // With a single point there is nothing to interpolate, so only an exact
                        // target match is accepted.
                        if (CurveData.Count == 1)
                        {
                            var point = CurveData.First();
                            if (point.Status.IsLikeValid() && point.Score == WrCalculationScore)
                            {
                                SetWr(point);
                            }
                            return;
                        }

                        // A window of two consecutive valid points (lower and upperPoint) slides
                        // along the curve in its order until the upper score reaches or passes the
                        // target.
                        SpeechDataPoint? lower = null, upperPoint = null;
                        double? lowerScore = null, upperScore = null;

                        foreach (var point in CurveData)
                        {
                            if (!point.Status.IsLikeValid())
                                continue;

                            // The first valid point becomes lower even without a score; in that
                            // case lowerScore stays null and interpolation cannot happen.
                            if (lower is null)
                            {
                                lower = point;
                                if (!lower.HasScore())
                                    continue;

                                lowerScore = lower.Score;

                                if (lowerScore == WrCalculationScore)
                                {
                                    SetWr((double)lowerScore, lower.Level, lower.MaskingLevel, lower.GetRealCount());
                                    return;
                                }
                            }
                            else
                            {
                                if (upperPoint is null)
                                {
                                    upperPoint = point;
                                    if (upperPoint.HasScore())
                                        upperScore = upperPoint.Score;
                                }
                                else
                                {
                                    // Shifts the window one step: the previous upper point becomes
                                    // lower and carries its score along.
                                    lower = upperPoint;
                                    upperPoint = point;
                                    lowerScore = upperScore;
                                    if (upperPoint.HasScore())
                                        upperScore = upperPoint.Score;
                                }
                            }

                            if (upperScore == WrCalculationScore)
                            {
                                SetWr((double)upperScore, upperPoint!.Level, upperPoint.MaskingLevel, upperPoint.GetRealCount());
                                return;
                            }

                            // The target now lies between lowerScore and upperScore, so the window
                            // stops here.
                            if (upperScore > WrCalculationScore)
                                break;
                        }

                        // interpolation between lower and upper values
                        if (lower is not null && upperPoint is not null && lowerScore.HasValue && upperScore.HasValue)
                        {
                            // Lower point at level 30 with score 40 and upper at 40 with score 80,
                            // target 50: step = 10 / 40 = 0.25, so level = 0.25 × 10 + 30 = 32.5.
                            // If no point reached the target, the last two points are
                            // extrapolated. Equal scores give an infinite or NaN step, which the
                            // range check rejects.
                            double step = (upperPoint.Level - lower.Level) / (upperScore!.Value - lowerScore!.Value);
                            double level = step * (WrCalculationScore - lowerScore!.Value) + lower.Level;
                            if (level > 0.0 && level < 120.0)
                            {
                                // The masking level comes from the lower point, and the word count
                                // is the sum from both points.
                                SetWr(WrCalculationScore, level, lower.MaskingLevel, lower.GetRealCount() + upperPoint.GetRealCount());
                            }
                        }

                        break;
                }
            }
        }
    }

    #region IDisposable Support
    /// <summary>
    /// m_curveData itself is kept; only the subscriptions are released.
    /// </summary>
    public void Dispose()
    {
        m_observer?.Dispose();
        m_observer = null;
        if (m_curveData is not null)
        {
            m_curveData.CollectionChanged -= OnCurveCollectionChanged;
        }
    }
    #endregion
}
