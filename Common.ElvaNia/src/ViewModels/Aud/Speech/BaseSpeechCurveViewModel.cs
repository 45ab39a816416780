/*
 * Supplies the shared base for speech curve view models: it holds one typed speech curve data
 * object, exposes it as the generic curve data the graph uses, and builds a localized legend text
 * from its ear, transducer, threshold type, aided flag and current point.
 */
#region Using Directives

using Common.Data.Aud.Speech;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Common;
using Seldavex.MvvmTools.Converters;

#endregion //Using Directives

namespace Common.ElvaNia.Module.ViewModels.Aud.Speech
{
	/// <summary>
	/// TSpeechCurveData lets subclasses read their own curve type through SpeechCurveData, while
	/// CurveData gives callers the base interface.
	/// </summary>
	public class BaseSpeechCurveViewModel<TSpeechCurveData> : BaseCurveViewModel where TSpeechCurveData : SpeechCurveData
	{
		#region Data Members

		protected readonly TSpeechCurveData m_speechCurveData;

		#endregion Data Members

		#region C'Tor

		public BaseSpeechCurveViewModel( TSpeechCurveData speechCurveData )
		{
			m_speechCurveData = speechCurveData;
		}

		#endregion C'Tor

		#region Properties

		public override ICurveData CurveData => m_speechCurveData;

		public TSpeechCurveData SpeechCurveData => m_speechCurveData;

		public override string Description
		{
			get
			{
				// Example: a left aided threshold curve gives "Left, <transducer name>, Aided". A
				// discomfort curve at 65 gives ",Discomfort: 65 dB <mode>", with thin spaces and
				// the enum name unlocalized. A null transducer or name still appends ", ".
				string description = EnumLocalizationConverter.Convert( SpeechCurveData.Earside, null );
				description += ", " + SpeechCurveData.TransducerData?.Transducer?.LongLocalName;

				switch ( SpeechCurveData.ThresholdType )
				{
					case ThresholdType.Threshold:
						if ( SpeechCurveData.IsAided )
							description += ", " + Resources.Aided_String;
						break;

					case ThresholdType.Discomfort:
					case ThresholdType.Tolerance:
						if ( SpeechCurveData?.CurrentDataPoint != null )
							description +=
								string.Format( ",{0}:\u2009{1}\u2009{2}\u2009{3}",
								SpeechCurveData.ThresholdType,
								SpeechCurveData.CurrentDataPoint.Level,
								Resources.dB,
								EnumLocalizationConverter.Convert( SpeechCurveData.AudioMode, null ) );
						break;
				}

				return description;
			}
		}

		#endregion // Properties
	}
}
