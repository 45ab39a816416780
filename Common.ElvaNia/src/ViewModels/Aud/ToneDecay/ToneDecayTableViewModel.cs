/*
 * Presents tone-decay results as a two-row table, one row per ear. At construction each row is
 * blank, with one empty value per frequency in AudConstants.Frequencies. Setting
 * ToneDecayCurveData to a different array runs UpdateTablePoints. UpdateTablePoints replaces the
 * whole display array and raises ToneDecayDisplay.
 */
using System.Collections.Generic;

using Common.Data.Aud.ToneDecay;
using Common.Interfaces.Enums;
using Common.Interfaces.Core.Common;
using Common.Data.Helpers;
using System.Linq;

namespace Common.ElvaNia.Module.ViewModels.Aud.ToneDecay
{
  public class ToneDecayTableViewModel : Seldavex.MvvmTools.Helpers.Implementations.PropertyChangeHelper
  {
    private ToneDecayDataPoint m_dataPoint;

    private ToneDecayDisplayData[] m_toneDecayDisplayData;

    /// <summary>
    /// Starts as two null entries, so UpdateTablePoints would produce two blank rows.
    /// </summary>
    private ToneDecayCurveData[] m_toneDecayCurveData = new ToneDecayCurveData[2];

    public IList<int> Frequencies { get; } = AudConstants.Frequencies;

    public ToneDecayTableViewModel()
    {
      m_toneDecayDisplayData = this.InitializeDecayDisplay();
    }

    public ToneDecayDataPoint DataPoint
    {
      get
      {
        return m_dataPoint;
      }
      set
      {
        this.SetProperty(value, ref m_dataPoint);
      }
    }

    public ToneDecayCurveData[] ToneDecayCurveData
    {
      get
      {
        return m_toneDecayCurveData;
      }
      set
      {
        if (this.SetProperty(value, ref m_toneDecayCurveData))
          this.UpdateTablePoints();
      }
    }

    public ToneDecayDisplayData[] ToneDecayDisplay => m_toneDecayDisplayData;
    private ToneDecayDisplayData FillToneDecayFrequenciesByEar(Earside ear)
    {
      ToneDecayDisplayData decayByEar = new ToneDecayDisplayData() { EarSide = ear };

      foreach (int frequency in Frequencies)
        decayByEar.ToneDecayValues.Add(new ToneDecayValue{Frequency = frequency});

      return decayByEar;
    }

    private ToneDecayDisplayData[] InitializeDecayDisplay()
    {
      var decayData = new ToneDecayDisplayData[2];

      for (int i = 0; i < 2; i++)
        decayData[i] = this.FillToneDecayFrequenciesByEar(i.ToEarside());

      return decayData;
    }

    /// <summary>
    /// For indices 0 and 1, mapped to earsides, it takes the first curve whose Earside matches;
    /// null entries and a null array are tolerated. An ear without a curve gets a blank row over
    /// Frequencies. An ear with a curve gets one value per point of that curve, in the curve's own
    /// order and frequencies rather than those of Frequencies.
    /// </summary>
    public void UpdateTablePoints()
    {
      m_toneDecayDisplayData = new ToneDecayDisplayData[2];

      for (int i = 0; i < 2; i++)
      {
        var currentEarside = i.ToEarside();

        var curveData = this.ToneDecayCurveData?.FirstOrDefault(c => c?.Earside == currentEarside);

        if (curveData == null)
        {
          m_toneDecayDisplayData[i] = this.FillToneDecayFrequenciesByEar(currentEarside);
          continue;
        }


        if (m_toneDecayDisplayData[i] == null)
          m_toneDecayDisplayData[i] = new ToneDecayDisplayData();

        m_toneDecayDisplayData[i].EarSide = currentEarside;
        m_toneDecayDisplayData[i].ToneDecayValues.Clear();

        foreach (ToneDecayDataPoint point in curveData)
          m_toneDecayDisplayData[i].ToneDecayValues.Add(new ToneDecayValue
                      {
                        Frequency = point.Frequency,
                        Level = point.Level,
                        HasPoints = point.Count > 0 ,
                      });
      }
      this.OnPropertyChanged(nameof(ToneDecayDisplay));
    }

    public class ToneDecayDisplayData
    {
      public Earside EarSide { get; set; }

      public List<ToneDecayValue> ToneDecayValues { get; } = new List<ToneDecayValue>();
    }

    public class ToneDecayValue
    {
      public int Frequency { get; set; }

      public int? Level { get; set; }

      public bool HasPoints { get; set; }

      /// <summary>
      /// Shows the level when known. It shows an empty cell when no points were measured, and "X"
      /// when points exist but no level was determined.
      /// </summary>
      public string LevelDisplay
      {
        get
        {
          if (Level.HasValue)
            return Level.ToString();

          if (!HasPoints)
            return string.Empty;

          return "X";
        }
      }
    }
  }
}
