/*
 * Presents a word recognition curve as a legend entry. The constructor builds the legend item from
 * the curve and hands it, with the commands, to the base legend, while keeping the curve for
 * direct access.
 */
using Common.Data.Aud.WordRecognition;
using Common.ElvaNia.Module.ViewModels.Aud.Speech;
using Common.ElvaNia.Module.ViewModels.Common;
using Modules.BaseModule.ViewModels.Common;

namespace Modules.AudModule.ViewModels.WordRecognition;

internal class WordRecognitionLegendViewModel : BaseLegendViewModel
{
  private readonly WordRecognitionCurveViewModel m_wordRecognitionCurveViewModel;

  #region Properties

  public WordRecognitionLegendItemViewModel SpeechLegendItem
  {
    // The 'as' cast gives null if the base holds another item type; the constructor always
    // supplies a WordRecognitionLegendItemViewModel.
    get { return LegendItemViewModel as WordRecognitionLegendItemViewModel; }
  }

  public WordRecognitionCurveViewModel WordRecognitionCurveViewModel
  {
    get { return m_wordRecognitionCurveViewModel; }
  }

  public WordRecognitionCurveData WordRecognitionCurveData
  {
    // Read through the stored curve on each access instead of being kept here.
    get { return m_wordRecognitionCurveViewModel.WordRecognitionCurveData; }
  }

  #endregion

  #region Constructors

  public WordRecognitionLegendViewModel(WordRecognitionCurveViewModel wordRecognitionCurveViewModel, ILegendCommands commands)
    : base(new WordRecognitionLegendItemViewModel(wordRecognitionCurveViewModel), commands)
  {
    m_wordRecognitionCurveViewModel = wordRecognitionCurveViewModel;
  }

  #endregion
}
