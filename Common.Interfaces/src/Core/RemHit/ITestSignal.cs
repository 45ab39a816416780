using System;
using System.Collections.Generic;
using System.ComponentModel;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Playlists;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.Interfaces.Core.RemHit
{
	/// <summary>
	/// Test signal source: type, level, frequency, playlists and speaker calibration.
	/// </summary>
	public interface ITestSignal : INotifyPropertyChanged, ISuspendUpdate
	{
		/// <summary>
		/// get or set hardware interface
		/// </summary>
		/// <exception cref="">IHardware</exception>
		IHardware Hardware { get; set; }

		/// <summary>
		/// get or set output type 
		/// </summary>
		/// <exception cref="">OutputType IntServ or ExtPhone</exception>
		OutputType OutputType { get; set; }

		/// <summary>
		/// get or set output signal type
		/// </summary>
		/// <exception cref="">SignalType SinWave,NoiseType or MusicType</exception>
		SignalType SignalType { get; set; }

		/// <summary>
		/// get or set signal level in dB
		/// </summary>
		/// <exception cref="">double value</exception>
		double Level { get; set; }

		/// <summary>
		/// get maximum signal level in dB
		/// </summary>
		/// <exception cref="">double value</exception>
		double MaxLevel { get; }

		/// <exception cref="">double value</exception>
		double MinLevel { get; }

		/// <summary>
		/// get or set the signal frequency
		/// </summary>
		/// <exception cref="">int value</exception>
		int Frequency { get; set; }

		/// <summary>
		///  get the list of sub signals for the selected signal
		/// </summary>
		/// <exception cref="">list of strings</exception>
		IObservableCollection<string> SubSignals { get; }

		/// <summary>
		/// get or set index of the selected sub signal
		/// </summary>
		/// <exception cref="">int value</exception>
		int SubSignalIndex { get; set; }

		/// <summary>
		/// Playlist for the current SignalType; Playlists holds one for each type.
		/// </summary>
		IPlaylist Playlist { get; set; }

		IMediaPlayer CdPlayer { get; }

		IMediaPlayer WavePlayer { get; }

		IDictionary<SignalType, IPlaylist> Playlists { get; }

		/// <summary>
		/// occurs when WAV file has played completley
		/// </summary>
		event Action FileHasEndedEvent;

		/// <summary>
		/// get or set is playing
		/// </summary>
		/// <exception cref="">true or false</exception>
		bool IsPlaying { get; set; }

		/// <summary>
		/// Puts the signal settings back into their start state.
		/// </summary>
		void Reset();

		/// <summary>
		/// CanCalibrate must be true before IsCalibrating is set.
		/// </summary>
		bool CanCalibrate { get; }

		bool IsCalibrating { get; set; }

		/// <summary>
		/// Activate must run before playback; Deactivate releases the output.
		/// </summary>
		void Activate();

		void Deactivate();

		/// <exception cref="">true or false</exception>
		bool IsActive { get; }

		/// <exception cref="">double value</exception>
		double InputGain { get; set; }

		/// <summary>
		/// The gain is given as a negative value; Both sets the two sides at once.
		/// </summary>
		void SetOutputGain(double negativeGain, Earside earside = Earside.Both);

		/// <exception cref="">double value in ms</exception>
		double Latency { get; }

		/// <summary>
		/// Applies the given equalization to the test signal.
		/// </summary>
		void SetEqualizer(IEqualization eq);

		/// <summary>
		/// Returns false when the calibration cannot be applied.
		/// </summary>
		bool SetSpeakerCalibration(ISpeakerCalibration calibration);

		/// <summary>
		/// play an continuous beep
		/// </summary> 
		/// <param name="frequency">frequency of the sin wavegenerator as ouput signal</param>
		/// <param name="number">number of periods </param>
		/// <param name="period">duration of one pulse</param>
		/// <param name="gain">level of the signal in dB</param>
		void Beep(int frequency, int number = 2, int period = 125, double gain = -12.0);

		/// <summary>
		/// Calibrates the speaker with the signal in the live path.
		/// </summary>
		IInlineSpeakerCalibrator InlineSpeakerCalibrator { get; }
	}
}
