/*
 * Holds one word of a sentence for display, with its position, whether it can be scored, and
 * whether the sentence data marks it as scored. IsScored is derived from the sentence data's
 * GetScore at this word's Index and is recomputed whenever a different sentence object is
 * assigned.
 */
using System.ComponentModel;
using Common.Data.Aud.QuickSin;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.AudModule.ViewModels.QuickSin
{
  public class QuickSinWordViewModel : PropertyChangeHelper
  {
    public string Text { get; set; }
    public int Index { get; set; }
    public bool IsScoreable { get; set; }

    private bool m_isScored;
    /// <summary>
    /// SetProperty stores the value and raises a change notification, returning whether the value
    /// changed.
    /// </summary>
    public virtual bool IsScored
    {
      get => m_isScored;
      set => SetProperty(value, ref m_isScored);
    }

    private QuickSinSentenceData m_sentenceData;
    public QuickSinSentenceData SentenceData
    {
      get => this.m_sentenceData;
      set
      {
        // Runs only when a different object is assigned; a null sentence gives false, and with
        // Index 3 and GetScore(3) true the word becomes scored.
        if (SetProperty(value, ref this.m_sentenceData))
          IsScored = m_sentenceData != null && m_sentenceData.GetScore(Index);
      }
    }

    public QuickSinWordViewModel(string text, int index, bool isScoreable, QuickSinSentenceData sentenceData)
    {
      // Assigned to the field directly; IsScored is read from it once Index has been set.
      m_sentenceData = sentenceData;

      Text = text;
      Index = index;
      IsScoreable = isScoreable;
      IsScored = m_sentenceData != null && m_sentenceData.GetScore(Index);
    }

    /// <summary>
    /// Re-reads this word's score when the sentence data reports a ScoreMask change; other property
    /// names are ignored.
    /// </summary>
    void OnSentenceDataPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      if (args.PropertyName == nameof(QuickSinSentenceData.ScoreMask))
        IsScored = m_sentenceData.GetScore(Index);
    }
  }
}
