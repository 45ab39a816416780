using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;
using System;
using System.Collections.Generic;

namespace Common.Config.TestSettings.Rem.Lsm
{
	/// <summary>
	/// class SignalLsmSettings.
	/// </summary>
	public class SignalLsmSettings : BaseSignalSettings, ISignalSettings
	{
		#region Variables
		/// <summary>
		/// Shared by the constructor and GetDefaultSignals so both use the same three signals;
		/// static and readonly, so the array is never reassigned.
		/// </summary>
		private static readonly SignalType[] c_defaultSignals =
										{
											SignalType.FilteredVoice,
											SignalType.ParkingLot,
											SignalType.RandomNoise
										};		
		/// <summary>
		/// Starts true; Index 100 sets where it sits among the generated signal settings.
		/// </summary>
		private bool m_resetMediaPlayer = true;
		#endregion Variables

		#region Properties
		/// <summary>
		/// Gets or sets a value indicating whether [reset media player].
		/// </summary>
		/// <value>
		///   <c>true</c> if [reset media player]; otherwise, <c>false</c>.
		/// </value>
		[Label("ResetMediaPlayer")]
		[Index(100)]
		public bool ResetMediaPlayer
		{
			get { return m_resetMediaPlayer; }
			set { SetProperty(value, ref m_resetMediaPlayer); }
		}
		#endregion Properties

		#region Constructors
		/// <summary>
		/// Initialisiert eine neue Instanz der <see cref="SignalLsmSettings"/> Klasse.
		/// </summary>
		public SignalLsmSettings() : base(c_defaultSignals)
		{
			// Set after the base constructor runs, so RandomNoise overrides any default signal the
			// base picks; it is one of the three default signals.
			m_defaultSignal = SignalType.RandomNoise;
		}
		#endregion Constructors
	
		#region Overrides
		/// <summary>
		/// Gets the default signals.
		/// </summary>
		/// <returns>The default signals.</returns>
		protected override IList<SignalType> GetDefaultSignals()
		{
			// The same shared array is returned each time, so a caller that changes it changes it
			// for every instance.
			return c_defaultSignals;
		}

		/// <summary>
		/// Gets the available signals.
		/// </summary>
		/// <returns>
		/// The available signals.
		/// </returns>
		protected override IList<SignalType> GetAvailableSignals()
		{
			// A new list is built on each call, so callers may change it freely; the capacity of
			// 14 equals the number of entries.
			return new List<SignalType>(14)
				   {
					   SignalType.InternalNoise, 
					   SignalType.PinkNoise, 
					   SignalType.Vcmro, 
					   SignalType.Ieee650, 
					   SignalType.Vcmr, 
					   SignalType.Ieee650Rev, 
					   SignalType.Ieee660Mow, 
					   SignalType.FalseLanguageNoise, 
					   SignalType.FalseLanguageFade, 
					   SignalType.ParkingLot, 
					   SignalType.FilteredVoice, 
					   SignalType.RandomNoise, 
					   SignalType.ParkingLotBur, 
					   SignalType.IeeeMow
				   };
		}
		#endregion Overrides
	}
}
