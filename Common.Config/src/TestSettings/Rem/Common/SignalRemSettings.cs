/*
 * Signal choices for REM tests. The constructor hands the base class a starting signal list and
 * sets ThrershichIpsilateralSpeech as the default signal. The overrides return the default set and
 * the eleven offered signals.
 */
using System.Collections.Generic;
using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Common.Config.TestSettings.Rem.Common
{
	public class SignalRemSettings : BaseSignalSettings
	{
		/// <summary>
		/// Returned as-is by GetDefaultSignals, so every instance shares this one fixed-size array.
		/// </summary>
		private static readonly SignalType[] c_defaultSignals = new SignalType[]
		{
			SignalType.ThrershichIpsilateralSpeech,
			SignalType.NoiseDistortions,
			SignalType.CarrouselSpeech,
			SignalType.CarrouselSpeechContralateralNoise
		};

		/// <summary>
		/// Builds a new four-item list for each instance. It is not the same set as
		/// c_defaultSignals, since it has ThrershichIpsilateralNoise in place of CarrouselSpeech.
		/// </summary>
		public SignalRemSettings() : base(new List<SignalType>(4) { SignalType.CarrouselSpeechContralateralNoise, SignalType.NoiseDistortions, SignalType.ThrershichIpsilateralSpeech, SignalType.ThrershichIpsilateralNoise })
		{
			m_defaultSignal = SignalType.ThrershichIpsilateralSpeech;
		}

		protected override IList<SignalType> GetDefaultSignals()
		{
			return c_defaultSignals;
		}

		/// <summary>
		/// A fixed group key, hidden from the UI and left out of JSON.
		/// </summary>
		[DoNotShow]
		[JsonIgnore]
		internal string GroupProperty
		{
			get
			{
				return "Signal_Group";
			}
		}

		/// <summary>
		/// A new list on each call, so callers may change it without affecting other instances.
		/// </summary>
		protected override IList<SignalType> GetAvailableSignals()
		{
			return new List<SignalType>(11)
			{
				SignalType.NoiseDistortions,
				SignalType.PureTonePair,
				SignalType.CarrouselSpeechContralateralNoise,
				SignalType.CarrouselPlusSpeechContralateralNoise,
				SignalType.CarrouselSpeechDualEar,
				SignalType.CarrouselPlusSpeechDualEar,
				SignalType.CarrouselSpeech,
				SignalType.CarrouselPlusSpeech,
				SignalType.CarrouselNoise,
				SignalType.ThrershichIpsilateralNoise,
				SignalType.ThrershichIpsilateralSpeech
			};
		}
	}
}
