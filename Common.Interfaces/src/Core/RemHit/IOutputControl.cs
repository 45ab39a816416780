using System;
using System.Collections.Generic;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.RemHit
{
	/// <summary>
	/// Output stage that drives the test signal, gains, equalization and compressor for each
	/// earside.
	/// </summary>
	public interface IOutputControl : ISuspendUpdate, IDisposable
	{
		IList<OutputType> Outputs { get; }

		OutputType OutputType { get; set; }

		SignalType SignalType { get; set; }

		/// <summary>
		/// Uses an Earside value, so one property can enable left, right or both outputs.
		/// </summary>
		Earside EnableOutput { get; set; }

		int Frequency { get; set; }

		double Level { get; set; }

		double MaxLevel { get; }

		bool IsPlaying { get; set; }

		IMediaPlayer WavePlayer { get; }

		IMediaPlayer CdPlayer { get; }

		void Activate();

		void Deactivate();

		bool IsActive { get; }

		/// <summary>
		/// Channel defaults to 2, so calls without a channel always address that input.
		/// </summary>
		void SetInputGain(double gain, int channel = 2);

		double GetInputGain(int channel = 2);

		void SetOutputGain(Earside earside, double gain);

		/// <summary>
		/// Parameter names as written; Both applies the equalization to the two sides.
		/// </summary>
		void SetSignalEqualization(IEqualization equalization, Earside esrside = Earside.Both);

		void SetOutputEqualization(int index, IEqualization equalization, Earside esrside = Earside.Both);

		/// <summary>
		/// Only threshold is required; the other compressor settings may be null.
		/// </summary>
		void SetCompressor(double? threshold, double? ratio = null, double? gain = null, double? attackTime = null, double? releaseTime = null);

		/// <summary>
		/// play an continuous beep
		/// </summary> 
		/// <param name="frequency">frequency of the sin wavegenerator as ouput signal</param>
		/// <param name="number">number of periods </param>
		/// <param name="period">duration of one pulse</param>
		/// <param name="gain">level of the signal in dB</param>
		void Beep(int frequency, int number = 2, int period = 125, double gain = -12.0);

		/// <summary>
		/// Two latencies are kept apart so that playback and level changes can be aligned one by
		/// one.
		/// </summary>
		double PlaybackLatency { get; }

		double LevelLatency { get; }

		/// <summary>
		/// get the FFT measurement of the output signal
		/// </summary>
		IFftMeasurement SignalFftMeasurement { get; }
	}
}
