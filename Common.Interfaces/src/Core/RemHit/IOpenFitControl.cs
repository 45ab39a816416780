/*
 * Adds a write-only level regulator and test signal to precalibration control, plus SetLevel,
 * which returns a bool.
 */
using System.ComponentModel;

namespace Common.Interfaces.Core.RemHit
{
	public interface IOpenFitControl : IPrecalibrationControl, INotifyPropertyChanged
	{
		ILevelRegulator LevelRegulator { set; }

		ITestSignal TestSignal { set; }

		bool SetLevel();
	}
}
