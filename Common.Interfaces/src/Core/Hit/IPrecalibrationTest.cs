/*
 * Runnable HIT test exposing the signal, level lookup and state that IPrecalibrationControl also
 * has; GetLevel returns a nullable level for a given signal and level.
 */
using System.ComponentModel;

namespace Common.Interfaces.Core.Hit
{
    public interface IPrecalibrationTest : IHitTest, INotifyPropertyChanged
    {
        /// <summary> <see cref="IPrecalibrationControl"/></summary>
        HitSignalType Signal { get; set; }
        /// <summary><see cref="IPrecalibrationControl.GetLevel(HitSignalType, double)"/></summary>
        double? GetLevel(HitSignalType signal, double level);
        /// <summary><see cref="IPrecalibrationControl.State"/></summary>
        HitTestState State { get; }
    }
}
