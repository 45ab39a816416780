/*
 * Controls a Hit test: settable ear side, frequency, level, signal type and precalibration use,
 * plus read-only curve type, keyboard handler and batch-running state, and a Stop method.
 */
using System.ComponentModel;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;

namespace Common.ElvaNia.Module.ViewModels.Hit
{
    public interface IHitTestViewModel : INotifyPropertyChanged
    {
        Earside Earside { get; set; }
        int Frequency { get; set; }
        int Level { get; set; }
        HitSignalType HitSignalType { get; set; }
        HitCurveType CurveType { get; }
        bool UsePrecalibration { get; set; }
        IKeyboardHandler KeyboardHandler { get; }
        bool IsBatchRunning { get; }
        void Stop();
    }
}
