/*
 * Presents one word recognition curve, extending the base description with a word recognition
 * label and setting only the word recognition opacity.
 */
using System;
using Common.Data.Aud.WordRecognition;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Converters;

namespace Common.ElvaNia.Module.ViewModels.Aud.Speech
{
	public class WordRecognitionCurveViewModel: BaseSpeechCurveViewModel<WordRecognitionCurveData>
	{
		#region Fields

		private readonly ISpeechTestViewModel m_wordRecognitionTest;
		private readonly ISpeechDataViewModel m_wordRecognitionData;

		#endregion Fields

		#region Constructors

		public WordRecognitionCurveViewModel(WordRecognitionCurveData wrCurveData, 
			ISpeechDataViewModel wordRecognitionData, ISpeechTestViewModel wordRecognitionTest = null): base(wrCurveData)
		{
			m_wordRecognitionData = wordRecognitionData;
			m_wordRecognitionTest = wordRecognitionTest;
		}
		#endregion Constructors

		#region Properties

		public WordRecognitionCurveData WordRecognitionCurveData => m_speechCurveData;

		/// <summary>
		/// Built as Resources.Wr, then a space and the threshold type's short form for types that
		/// are not threshold-like, then a comma and the base description.
		/// </summary>
		public override string Description
		{
			get
			{
				string description = Resources.Wr;

				if (!SpeechCurveData.ThresholdType.IsLikeThreshold())
				{
					description += " " + SpeechCurveData.ThresholdType.Convert("short");
				}

				description += ", " + base.Description;

				return description;
			}
		}

		public Double? SrtOpacity => null;

		/// <summary>
		/// Non-adaptive data gives 1.0 and adaptive data 0.25. With no data view model, the
		/// comparison with null is unequal, so the result is also 1.0.
		/// </summary>
		public Double? WrOpacity => m_wordRecognitionData?.DataTestId != TestId.Adaptive ? 1.0 : 0.25;

		#endregion Properties
	}
}
