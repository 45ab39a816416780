/*
 * Holds an observable collection of speaker calibrations, finds one by Guid, and persists them
 * through Save.
 */
using Seldavex.MvvmTools.Collections.Interfaces;
using System;

namespace Common.Interfaces.Core.RemHit
{
	public interface ISpeakerCalibrationManager
	{
		IObservableCollection<ISpeakerCalibration> SpeakerCalibrations { get; }

		ISpeakerCalibration GetSpeakerCalibration(Guid guid);

		void Save();
	}
}
