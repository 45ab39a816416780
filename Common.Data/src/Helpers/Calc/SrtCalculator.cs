/*
 * Derives a speech reception threshold from a speech recognition curve and keeps it current as the
 * curve changes. Assigning CurveData subscribes to the curve's collection and property events and
 * to its points' property changes. Any relevant change re-runs CalculateSrt, which clears the list
 * of used points and then picks a strategy by SrtCalculationMethod. Each strategy ends by setting
 * Srt, which range-checks the result, writes it back to a writable curve and raises notifications
 * for Srt and its derived properties. Dispose detaches these subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Common.Data.Aud.Speech;
using Common.Data.Aud.Speech.SpeechRecognition;
using Common.Data.Shared;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Data.Helpers.Calc;

public class SrtCalculator : PropertyChangeHelper, IDisposable
{
    /// <summary>
    ///     The method used to calculate the SRT from the <see cref="SpeechRecognitionCurveData" />
    /// </summary>
    private SrtCalculationMethod m_srtCalculationMethod = SrtCalculationMethod.LastScored;
    /// <summary>
    ///     The source 'S-Curves' with the score data.
    /// </summary>
    private SpeechRecognitionCurveData? m_curveData;
    /// <summary>
    ///     The result of the SRT calculation
    /// </summary>
    private SrtScore? m_srtScore;
    /// <summary>
    /// Last <see cref="SpeechDataPoint"/> "used" to calculate the SRT;  
    /// </summary>
    private readonly List<SpeechDataPoint> m_pointsUsedInCalculation = [];
        
    /// <summary>
    /// Watches property changes on the points of the current curve; it is rebuilt on each CurveData
    /// assignment and disposed when the curve is replaced or the calculator is disposed.
    /// </summary>
    private CollectionElementPropertyObserver<SpeechDataPoint>? m_pointObserver;
    /// <summary>
    /// Only the first curve of the list passed to the constructor is kept; m_normCurve50 caches the
    /// level at which that curve reaches a score of 50.
    /// </summary>
    private List<Point>? m_normCurve;
    private double? m_normCurve50;
    
    public SrtCalculator()
    {
       
    }
    public SrtCalculator(SrtCalculationMethod method, List<List<Point>>? normCurve = null) : this(method, null, normCurve)
    {
    }
    /// <summary>
    /// The norm curve and its 50-score level are set before CurveData because assigning CurveData
    /// immediately runs the calculation, and the NormCurve method needs both.
    /// </summary>
    public SrtCalculator(SrtCalculationMethod method, 
        SpeechRecognitionCurveData? srtCurve, 
        List<List<Point>>? normCurve = null)
    {
        m_srtCalculationMethod = method;
        m_normCurve = normCurve?.FirstOrDefault();
        m_normCurve50 = FindNormLevel(50);
        CurveData = srtCurve;
    }

    /// <summary>
    /// Looks up the level at which the norm curve reaches the given score: Calc.FindPoint searches
    /// on the points' Y values and reads back the matching X. Returns null while no norm curve is
    /// set.
    /// </summary>
    public double? FindNormLevel(double score)
    {
        if (m_normCurve is null) return null;
        return Calc.FindPoint(m_normCurve, score, i => m_normCurve[i].Y, i => m_normCurve[i].X, false);
    }
    /// <summary>
    ///     Gets or sets the how the SRT will be calculated.
    /// </summary>
    /// <value>
    ///     The SRT calculation method.
    /// </value>
    public SrtCalculationMethod SrtCalculationMethod
    {
        get => m_srtCalculationMethod;
        set
        {
            if( value == m_srtCalculationMethod )
                return;

            m_srtCalculationMethod = value;
            // Recalculated before the notification, so listeners of this property already see an
            // Srt built with the new method.
            CalculateSrt();
            OnPropertyChanged();
        }
    }

    public double? Score => m_srtScore?.Score;
    public double? Level => m_srtScore?.Level;
    public double? MaskingLevel => m_srtScore?.MaskingLevel;
    public bool IsMasked => MaskingLevel.HasValue;

    /// <summary>
    ///     Gets the status of the calculated SRT.
    /// </summary>
    public AudStatus Status => m_srtScore?.Status ?? AudStatus.Undefined;

    /// <summary>
    ///     The result of the SRT calculation.
    /// </summary>
    public SrtScore? Srt
    {
        get => m_srtScore;
        private set
        {
            // A reference check rather than value equality, so every new SrtScore instance, even
            // an equal one, goes through the range check and the notifications below.
            if (ReferenceEquals(value, m_srtScore)) return;
            // Only scores with a valid-like status are range-checked: such a score at 125 dB
            // becomes null, while scores with other statuses keep any level.
            if (value is not null && value.Status.IsLikeValid())
            {
                //if SRT is out of range, don't set it         
                if (value.Level < 0)    value = null;
                else if (value.Level > 120) value = null;
            }

            m_srtScore = value;

            // Writes the stored result back to the curve, null included, unless the curve is
            // read-only.
            if (m_curveData is { IsReadOnly: false })
                m_curveData.SrtScore = Srt;

            // Score, Level, MaskingLevel, IsMasked and Status are all derived from m_srtScore, so
            // each is announced together with Srt.
            OnPropertyChanged();
            OnPropertyChanged(nameof(Score));
            OnPropertyChanged(nameof(Level));
            OnPropertyChanged(nameof(MaskingLevel));
            OnPropertyChanged(nameof(IsMasked));
            OnPropertyChanged(nameof(Status));
        }
    }
    private void SetSrt(SpeechDataPoint? point, AudStatus? status = null)
    {
        // && binds tighter than ||, so a point with a valid-like status needs a score of at least
        // 50. A point with any other status is used whatever its score; for example, a score of 20
        // gives an SRT only if the status is not valid-like.
        if (point is null || point.GetScore() < 50 && point.Status.IsLikeValid())
        {
            Srt = null;
            return;
        }
        SetSrt(point.Level, point.GetScore(), point.MaskingLevel, point.GetRealCount(), status ?? point.Status);
    }

    /// <summary>
    /// Every result is tagged with the currently selected method, so it records which strategy
    /// produced it.
    /// </summary>
    private void SetSrt(double level, double score, double? maskingLevel, 
        int? wordCount = null, 
        AudStatus status = AudStatus.Heard)
        => Srt = new SrtScore(level, score, maskingLevel, status)
        {
            Method = m_srtCalculationMethod,
            WordCount = wordCount
        };

    /// <summary>
    /// Gets or sets the source 'S-Curves' with the score data.
    /// </summary>
    /// <value>
    /// The SRT curve.
    /// </value>
    public SpeechRecognitionCurveData? CurveData
    {
        get => m_curveData;
        set
        {
            if( value == m_curveData )
                return;

            // The old observer and handlers are released before the new curve is attached, so
            // changes on a replaced curve no longer trigger recalculation here.
            m_pointObserver?.Dispose();
            m_pointObserver = null;

            if( m_curveData is not null )
            {
                m_curveData.CollectionChanged -= OnCurveDataCollectionChanged;
                m_curveData.PropertyChanged -= OnCurveDataPropertyChanged;
            }

            m_curveData = value;

            if( m_curveData is not null )
            {
                m_curveData.CollectionChanged += OnCurveDataCollectionChanged;
                m_curveData.PropertyChanged += OnCurveDataPropertyChanged;

                m_pointObserver = new CollectionElementPropertyObserver<SpeechDataPoint>(CurveData!, OnSpeechDataPointPropertyChanged);
            }

            // Also runs when the curve is set to null, which clears Srt.
            CalculateSrt();
            OnPropertyChanged();
        }
    }

    /// <summary>
    ///     Gets the Status of individual points that are/were used last so set the status of the SRT.
    /// </summary>
    /// <value>
    ///     The points used in calculation.
    /// </value>
    public List<SpeechDataPoint> PointsUsedInCalculation => m_pointsUsedInCalculation;
    public List<Point>? NormCurve
    {
        get => m_normCurve;
        set
        {
            if (value == m_normCurve) return;
            m_normCurve = value;
            // NormCurve50 is refreshed before recalculating because CalcByNormCurve reads the
            // 50-score level of the new curve.
            NormCurve50 = FindNormLevel(50);
            CalculateSrt();
            OnPropertyChanged();
        }
    }

    public double? NormCurve50
    {
        get => m_normCurve50;
        set => SetProperty(value, ref m_normCurve50);
    }

    /// <summary>
    /// Only changes that can alter a point's score, level, masking or validity trigger a
    /// recalculation; other point properties are ignored.
    /// </summary>
    private void OnSpeechDataPointPropertyChanged(object? sender, PropertyChangedEventArgs args)
    {
        switch( args.PropertyName )
        {
            case nameof(SpeechDataPoint.Count):
            case nameof(SpeechDataPoint.Status):
            case nameof(SpeechDataPoint.Score):
            case nameof(SpeechDataPoint.Level):
            case nameof(SpeechDataPoint.MaskingLevel):
                CalculateSrt();
                return;
            default:
                return;
        }
    }

    private void OnCurveDataCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
    {
        CalculateSrt();
    }
    private void OnCurveDataPropertyChanged(object? sender, PropertyChangedEventArgs args)
    {
        switch( args.PropertyName )
        {
            case nameof(SpeechRecognitionCurveData.CurrentDataPoint):
            case nameof(SpeechRecognitionCurveData.LastScoredDataPoint):
            case nameof(SpeechRecognitionCurveData.IsAided):
            case nameof(SpeechRecognitionCurveData.Earside):
                CalculateSrt();
                return;
            default:
                return;
        }
    }
    private void CalculateSrt()
    {
        // Cleared first so the list only ever describes the current result; each strategy adds the
        // points it used.
        m_pointsUsedInCalculation.Clear();

        if (m_curveData is null)
        {
            Srt = null;
            return;
        }
            
        //RePES has only one point in the curve and checking the predetermined method will not always work
        //set SRT to the score of that point
        if (CurveData.Any() && CurveData.All(p => !p.Status.IsLikeValid()))
        {
            // When no point has a valid-like status, the highest-level point is used. Because its
            // status is not valid-like, SetSrt accepts it at any score.
            var point = CurveData.OrderByDescending(p => p.Level).FirstOrDefault();
            SetSrt(point, point?.Status);
            return;
        }

        switch (m_srtCalculationMethod)
        {
            case SrtCalculationMethod.LastScored:
                CalcLastScored();
                break;
                
            case SrtCalculationMethod.BestScored:
                CalcBestScored();
                break;

            case SrtCalculationMethod.Aproximate:
                CalcApproximate();
                break;

            case SrtCalculationMethod.NormCurve:
                CalcByNormCurve();
                break;
                
            // An unrecognised method leaves Srt as it was.
            default: 
                return;
        }

    }

    private void CalcLastScored()
    {
        //lastScore is either the last point that was scored
        //or the first non-empty point in the list because normally we start RE at HL=100
        var lastScore = CurveData.LastScoredDataPoint 
                       ?? CurveData.FirstOrDefault();
        if (lastScore is null)
        {
            Srt = null;
            return;
        }

        // A last-scored point with an ordinary status gives an SRT only at 50 or more. For
        // example, a score of 60 at 35 dB yields an SRT at 35 dB, while a score of 40 yields none.
        if (lastScore.GetScore() >= 50 || lastScore.Status.IsInvalid() )
        {
            m_pointsUsedInCalculation.Add(lastScore);
            SetSrt(lastScore);
        }
        else
        {
            Srt = null;
        }
    }

    private void CalcBestScored()
    {
        SpeechDataPoint? point = null;
        var goodPoints = CurveData.Where(x => !x.Status.IsInvalid());
        // OrderBy is stable, so among points sharing the highest Score, the last one in curve
        // order is picked.
        point = goodPoints.OrderBy(x => x.Score).LastOrDefault();

        //could not find a point with score >= 50
        if (point is null || point.Score < 50)
        {
            // With two or more points and none scoring 50 or more, no SRT is given.
            point = CurveData.Count == 1
                ? CurveData.FirstOrDefault(x => x.Status.IsInvalid()) //if there is only one point and it's invalid, set SRT to it
                : null;
        }

        if (point is not null)
        {
            m_pointsUsedInCalculation.Add(point);
            SetSrt(point);
        }
        else
        {
            Srt = null;
        }
    }

    private void CalcApproximate()
    {
        if (CurveData is null || CurveData.Count is 0)
        {
            Srt = null;
            return;
        }

        // A single point cannot be interpolated, so it counts only when it scores exactly 50 or
        // its status is invalid.
        if (CurveData.Count == 1)
        {
            var point = CurveData.First();
            var score = point.GetScore();
            if (score == 50 || point.Status.IsInvalid())
            {
                m_pointsUsedInCalculation.Add(point);
                SetSrt(point);
            }
            else Srt = null;
            return;
        }

        SpeechDataPoint? previous = null;
        SpeechDataPoint? current = null;

        double? previousScore = null;
        double? currentScore = null;

        // Slides a two-point window along the curve in its stored order. A point without a score
        // leaves the running score unchanged, so the last known score is carried forward.
        foreach (var point in CurveData)
        {
            if (previous is null)
            {
                previous = point;
                if (previous.HasScore())
                {
                    previousScore = previous.GetScore();
                    if (previousScore is 50)
                    {
                        m_pointsUsedInCalculation.Clear();
                        m_pointsUsedInCalculation.Add(previous);
                        SetSrt(previous);
                        return;
                    }
                }
            }
            else if (current is null)
            {
                current = point;
                if (current.HasScore())
                {
                    currentScore = current.GetScore();
                }
            }
            else
            {
                previous = current;
                current = point;
                previousScore = currentScore;
                if (current.HasScore())
                {
                    currentScore = current.GetScore();
                }
            }

            if (currentScore is 50)
            {
                m_pointsUsedInCalculation.Clear();
                m_pointsUsedInCalculation.Add(current);
                SetSrt(current);
                return;
            }

            // Stops at the first point scoring above 50; if none does, the last two points are
            // extrapolated instead.
            if (currentScore > 50) break; //we passed 50, so interpolate between the last two points
        }

        // Linear interpolation: 20% at 30 dB and 70% at 40 dB give a slope of 10/50 = 0.2 dB per
        // percent and an SRT of 0.2 × (50 − 20) + 30 = 36 dB. Equal scores make the slope infinite
        // or NaN, which fails the range check and yields null.
        if (previousScore.HasValue && currentScore.HasValue )
        {
            //get slope of the 'curve'
            var slope = (current!.Level - previous!.Level) / (currentScore.Value - previousScore.Value);

            //calculate where the curve would cross 50% if the curve continued in the same way
            var srt = (slope * (50d - previousScore.Value)) + previous.Level;
            //just in case they didn't use a 'straight-enough' line, SRT has to be greater than 0 and less than 120.
            if (srt > 0 && srt < 120)
            {
                m_pointsUsedInCalculation.Add(previous);
                m_pointsUsedInCalculation.Add(current);
                // Masking comes from the earlier point of the pair, and the word count is the sum
                // of both points' real counts.
                var mask = previous.MaskingLevel;
                SetSrt(srt, 50, mask, previous.GetRealCount() + current.GetRealCount());
            }
            else
                Srt = null;
        }
        else
            Srt = null;
    }

    private void CalcByNormCurve()
    {
        if (CurveData is null || CurveData.Count == 0 || !m_normCurve50.HasValue || m_normCurve is null)
        {
            Srt = null;
            return;
        }

        // Picks the point whose score is nearest 50; the strict comparison keeps the earliest of
        // equally near points.
        SpeechDataPoint? closestToSRT = null;
        var minDiff = double.MaxValue;
        foreach(var point in CurveData)
        {
            var diff = Math.Abs(50 - point.GetScore());
            if (diff < minDiff)
            {
                minDiff = diff;
                closestToSRT = point;
            }
        }
        // Points scoring below 30 or above 70 are rejected; a distance of exactly 20 is still
        // accepted.
        if (closestToSRT is null || minDiff > 20)
        {
            Srt = null;
            return;
        }
        //caclulate SRT from the curve given in the test
        var score = closestToSRT.GetScore();
        var gtb = FindNormLevel(score);
        if(gtb.HasValue)
        {
            m_pointsUsedInCalculation.Add(closestToSRT);
            // Shifts the measured level by the norm curve's distance between that score and 50.
            // For example, 60% at 40 dB, with a norm curve reaching 60% at 25 dB and 50% at 20 dB,
            // gives 40 + (20 − 25) = 35 dB.
            var srt = closestToSRT.Level + (m_normCurve50 - gtb);
            // The list holds only this one point here, so the sum is that point's count.
            SetSrt(srt.Value, 50, closestToSRT.MaskingLevel, m_pointsUsedInCalculation.Sum(p => p.GetCount()));
        }
        else
        {
            Srt = null;
        }
    }

    /// <summary>
    /// The curve reference itself is kept, so CurveData still returns it after disposal.
    /// </summary>
    public void Dispose()
    {
        if (m_pointObserver is not null)
        {
            m_pointObserver.Dispose();
            m_pointObserver = null;
        }
        if (m_curveData is not null)
        {
            // Both the collection handler and the property handler are detached here.
            m_curveData.CollectionChanged -= OnCurveDataCollectionChanged;
            m_curveData.PropertyChanged -= OnCurveDataPropertyChanged;
        }
    }
}
