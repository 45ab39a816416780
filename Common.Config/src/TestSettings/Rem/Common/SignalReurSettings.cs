/*
 * Signal choices for REUR: two default signals, NoiseDistortions and PureTonePair, with
 * NoiseDistortions as the default signal. Five signals are offered.
 */
using System.Collections.Generic;
using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Common.Config.TestSettings.Rem.Common
{
	public class SignalReurSettings : BaseSignalSettings
	{
		/// <summary>
		/// This one shared array is both passed to the base constructor and returned by
		/// GetDefaultSignals.
		/// </summary>
		private static readonly SignalType[] c_defaultSignals = new SignalType[]
		{
			SignalType.NoiseDistortions,
			SignalType.PureTonePair,
		};

		public SignalReurSettings() : base(c_defaultSignals)
		{
			m_defaultSignal = SignalType.NoiseDistortions;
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
				return "Signal_Reur_Group";
			}
		}

		/// <summary>
		/// Builds a new list on each call, so callers can change it without affecting other
		/// instances.
		/// </summary>
		protected override IList<SignalType> GetAvailableSignals()
		{
			return new List<SignalType>(5)
			{
					SignalType.NoiseDistortions,
					SignalType.PureTonePair,
					SignalType.CarrouselSpeechContralateralNoise,
					SignalType.CarrouselPlusSpeechContralateralNoise,
					SignalType.ThrershichIpsilateralSpeech,

			};
		}

		protected override IList<SignalType> GetDefaultSignals()
		{
			return c_defaultSignals;
		}
	}
}
