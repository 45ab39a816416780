namespace Modules.AudModule.ViewModels.SpeechRecognition
{
   using Modules.BaseModule.ViewModels.Common;
   using Common.Data.Aud.Speech.SpeechRecognition;
   using Common.ElvaNia.Module.ViewModels.Aud.Speech;

   /// <summary>
   ///    Implements the legend view model for SRI/SRT curve view models.
   /// </summary>
   internal class SpeechRecognitionLegendViewModel : BaseLegendViewModel
   {
      //---------------------------------------------------------------------------------------
      #region Fields

      /// <summary>
      ///    Holds the curve view model.
      /// </summary>
      private readonly SpeechRecognitionCurveViewModel m_srtCurveViewModel;

      #endregion

      //---------------------------------------------------------------------------------------
      #region Constructors

      /// <summary>
      ///    Initializes a new instance of the <see cref="SpeechRecognitionLegendViewModel" />.
      /// </summary>
      /// <param name="srtCurveViewModel">Curve view model.</param>
      /// <param name="commands">Commands.</param>
      public SpeechRecognitionLegendViewModel(SpeechRecognitionCurveViewModel srtCurveViewModel, ILegendCommands commands)
         : base(new SpeechRecognitionLegendItemViewModel(srtCurveViewModel), commands)
      {
         // The same curve view model is also handed to the base legend through its legend item.
         m_srtCurveViewModel = srtCurveViewModel;
      }

      #endregion

      //---------------------------------------------------------------------------------------
      #region Properties

      /// <summary>
      ///    Speech recognition legend item.
      /// </summary>
      public SpeechRecognitionLegendItemViewModel SpeechLegendItem => LegendItemViewModel as SpeechRecognitionLegendItemViewModel;

      /// <summary>
      ///    Curve view model.
      /// </summary>
      public SpeechRecognitionCurveViewModel SpeechRecognitionCurveViewModel => m_srtCurveViewModel;

      //---------------------------------------------------------------------------------------
      /// <summary>
      ///    Gets the Speech Recognition data used to display a speech recognition curve.
      /// </summary>
      public SpeechRecognitionCurveData SpeechRecognitionCurveData => m_srtCurveViewModel.SpeechRecognitionCurveData;
      #endregion
   }
}
