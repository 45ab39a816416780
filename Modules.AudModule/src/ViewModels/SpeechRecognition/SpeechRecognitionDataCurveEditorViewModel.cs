/*
 * Presents one speech recognition curve for editing as a fixed grid of level points and a one-line
 * description that is rebuilt whenever the curve's SRT result changes. The constructor keeps the
 * supplied curve view model and subscribes to its SRT calculator. It then creates one point editor
 * per 5 dB step from 0 to 120 and composes the first description. Every point editor is handed the
 * same curve view model, so the points and the SRT text shown here work against one curve. Only
 * SRT changes refresh the description; the other curve fields are read at those moments.
 */
namespace Modules.AudModule.ViewModels.SpeechRecognition
{
   using System.ComponentModel;
   using Common.Data.Aud.Speech;
   using Common.Interfaces.Enums;
   using Common.Localization.Properties;
   using Common.ElvaNia.Module.ViewModels.Aud.Speech;
   using Seldavex.MvvmTools.Collections;
   using Seldavex.MvvmTools.Collections.Interfaces;
   using Seldavex.MvvmTools.Converters;
   using Seldavex.MvvmTools.Helpers.Implementations;

   /// <summary>
   ///    Speech recognition test curve editor view model. 
   /// </summary>
   /// <seealso cref="PropertyChangeHelper" />
   public class SpeechRecognitionDataCurveEditorViewModel : PropertyChangeHelper
   {
      //---------------------------------------------------------------------------------------
      #region Fields

      /// <summary>
      ///    Holds view model for speech recognition curve.
      /// </summary>
      private readonly SpeechRecognitionCurveViewModel m_speechRecognitionCurveViewModel;

      /// <summary>
      /// Filled once in the constructor and never replaced, so views bound to Points stay attached
      /// to the same collection.
      /// </summary>
      private readonly IObservableCollection<SpeechDataPointEditorViewModel> m_points = new ObservableCollection<SpeechDataPointEditorViewModel>();
      
      /// <summary>
      /// Backing field for Description; it holds null until the constructor's first
      /// UpdateDescription call.
      /// </summary>
      private string m_description;

      #endregion

      //---------------------------------------------------------------------------------------
      #region Constructors

      /// <summary>
      /// Initializes a new instance of the <see cref="SpeechRecognitionDataCurveEditorViewModel" /> class.
      /// </summary>
      /// <param name="speechRecognitionCurveViewModel">Speech recognition view model to represent.</param>
      public SpeechRecognitionDataCurveEditorViewModel(SpeechRecognitionCurveViewModel speechRecognitionCurveViewModel)
      {
         m_speechRecognitionCurveViewModel = speechRecognitionCurveViewModel;

         // Each change the calculator reports for its Srt property rebuilds Description through
         // OnSrtCalculatorPropertyChanged.
         m_speechRecognitionCurveViewModel.SrtCalculator.PropertyChanged += OnSrtCalculatorPropertyChanged;

         // The inclusive bounds give 25 points: 0, 5, 10 and so on up to 120.
         for (int level = 0; level <= 120; level += 5)
         {
            // Each point receives the shared curve view model, so it works against the same curve
            // as this editor.
            var layoutPoint = new SpeechDataPointEditorViewModel(level, m_speechRecognitionCurveViewModel);

            m_points.Add(layoutPoint);
         }
         
         // Builds the initial text here, because the handler only runs on later SRT changes.
         UpdateDescription();
      }

      #endregion

      //---------------------------------------------------------------------------------------
      #region Methods

      private void OnSrtCalculatorPropertyChanged(object sender, PropertyChangedEventArgs args)
      {
         // Other calculator properties are ignored; nameof yields just "Srt", which is compared
         // with the name the calculator reports.
         if (args.PropertyName == nameof(m_speechRecognitionCurveViewModel.SrtCalculator.Srt))
         {
            UpdateDescription();
         }
      }

      private void UpdateDescription()
      {
         // Parts are joined with ", " in a fixed order: ear, transducer, an optional aided marker,
         // an optional SRT part and an optional SDT marker.
         var description = EnumLocalizationConverter.Convert(m_speechRecognitionCurveViewModel.SpeechRecognitionCurveData.Earside, "short");
         // Missing transducer data or a missing transducer gives null, which concatenates as empty
         // text and leaves the separator in place.
         description = description + ", " + m_speechRecognitionCurveViewModel.SpeechRecognitionCurveData.TransducerData?.Transducer?.LongLocalName;
         if (m_speechRecognitionCurveViewModel.SpeechRecognitionCurveData.IsAided)
         {
            description = description + ", " + Resources.Aided_String;
         }
         if (m_speechRecognitionCurveViewModel.SrtCalculator.Srt != null)
         {
            description = description + ", " + Resources.Srt + ": ";
            // For an invalid status, its short localized name is placed before the level, giving
            // text such as "SRT: <status>, 43dB".
            if (m_speechRecognitionCurveViewModel.SrtCalculator.Srt.Status.IsInvalid())
            {
               description = description + EnumLocalizationConverter.Convert(m_speechRecognitionCurveViewModel.SrtCalculator.Srt.Status, "short") + ", ";
            }
            // The "0" format rounds to a whole number, so a level of 42.6 is shown as "43dB".
            description += $"{ m_speechRecognitionCurveViewModel.SrtCalculator.Srt.Level:0}dB";
         }

         if (m_speechRecognitionCurveViewModel.SpeechRecognitionCurveData.ThresholdType == Common.Interfaces.Enums.ThresholdType.SDT)
         {
            description = description + ", " + Resources.SDT_TestType;
         }

         // Assigning through the property rather than the field lets bound views receive the new
         // text.
         Description = description;
      }
      #endregion

      #region Properties

      /// <summary>
      ///    Gets the collection of points available in this dialog.
      /// </summary>
      public IObservableCollection<SpeechDataPointEditorViewModel> Points => m_points;

      /// <summary>
      ///    Gets the speech recognition curve.
      /// </summary>
      public SpeechCurveData SpeechRecognitionDataCurve => m_speechRecognitionCurveViewModel.SpeechRecognitionCurveData;

      /// <summary>
      ///    Gets or sets the curve description.
      /// </summary>
      public string Description
      {
         get => m_description;
         set => SetProperty(value, ref m_description);
      }

      /// <summary>
      /// Gets a value indicating whether  the speech score is supported.
      /// </summary>
      public bool IsScoreSupported => SpeechRecognitionDataCurve?.ThresholdType.IsLikeThreshold() ?? true;

      #endregion
   }
}
