using System;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.RemHit
{
	/// <summary>
	/// I am a calibration for a single probe earside.
	/// </summary>
	public interface IProbeResponseCalibration : ICloneable
	{
		/// <summary>
		/// Gets or sets the time of the calibration.
		/// </summary>
		/// <value>
		/// Creation time.
		/// </value>
		DateTime Time { get; set; }

		/// <summary>
		/// Gets or sets the earside, if this calibration belongs to left, right or both earsides.
		/// </summary>
		/// <value>
		/// Earside.
		/// </value>
		Earside Earside { get; set; } 

		/// <summary>
		/// Gets or sets all calibration points in dB.
		/// </summary>
		/// <value>
		/// Points with at least <see cref="GainPoint.Frequency"/> and <see cref="GainPoint.Gain"/>.
		/// </value>
		GainPoint[] Points { get; set; }
	}
}
