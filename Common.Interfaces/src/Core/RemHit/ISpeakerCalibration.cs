/*
 * A named, cloneable speaker calibration keyed by a Guid and tied to one output type, with
 * separate left and right calibration data.
 */
using Common.Interfaces.Enums;
using System;
using System.ComponentModel;

namespace Common.Interfaces.Core.RemHit
{
	public interface ISpeakerCalibration : INotifyPropertyChanged, ICloneable
	{
		Guid Guid { get; set; }
		string Name { get; set; }
		OutputType OutputType { get; set; }
		ISpeakerCalibrationData LeftCalibration { get; set; }
		ISpeakerCalibrationData RightCalibration { get; set; }
	}
}
