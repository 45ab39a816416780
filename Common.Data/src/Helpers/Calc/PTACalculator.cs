/*
 * Computes a rounded average hearing level of a curve over a set of frequencies and keeps it
 * current. The static Calculate does the arithmetic. The instance recalculates PTAValue in its
 * constructor, whenever the frequency collection raises CollectionChanged, and whenever OnChanged
 * is invoked.
 */
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Common.Data.Helpers.Calc;

public class PTACalculator : AudiogramObserver
{
    private readonly IObservableEnumerable<int> m_frequencies;
    public PTACalculator(IObservableEnumerable<int> frequencies, AudiometryCurveData curveData) : base(curveData)
    {
        m_frequencies = frequencies;
        // Adding, removing or replacing frequencies triggers a fresh PTAValue.
        m_frequencies.CollectionChanged += OnFrequenciesCollectionChanged;
        Calculate();
    }

    /// <summary>
    /// Adds the Level of the first curve point at each frequency. It returns null if a frequency
    /// has no point, returns noResponseResult at the first point whose status is not like-valid,
    /// and returns null for an empty frequency list.
    /// </summary>
    public static double? Calculate(IEnumerable<int>? frequencies, AudiometryCurveData? curveData, double? noResponseResult = null)
    {
        if (frequencies is null || curveData is null)
        {
            return null;
        }
        double? result = null;
        foreach (var frequency in frequencies)
        {
            var point = curveData.FirstOrDefault(n => n.Frequency == frequency);
            if (point is null)
            {
                return null;
            }
            if (point.Status.IsLikeValid())
            {
                result = (result ?? 0.0) + point.Level;
            }
            else
            {
                return noResponseResult;
            }
        }
        if (result.HasValue)
        {
            // With levels 20, 25 and 40 the sum is 85, and 85 / 3 = 28.33 rounds to 28; Count()
            // enumerates the frequencies a second time.
            result = Math.Round(result.Value / frequencies!.Count());
        }
        return result;
    }

    protected override void OnChanged()
    {
        Calculate();
    }

    private void OnFrequenciesCollectionChanged(object? sender, NotifyCollectionChangedEventArgs args) => Calculate();

    private void Calculate()
    {
        PTAValue = Calculate(m_frequencies, CurveData);
    }

    public double? PTAValue
    {
        get => m_ptaValue;
        private set => SetProperty(value, ref m_ptaValue);
    }
    private double? m_ptaValue;
}
