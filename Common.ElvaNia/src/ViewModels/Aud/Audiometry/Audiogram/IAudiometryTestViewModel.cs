/*
 * Extends the audiometry test model with change notification, the ear side controller, a settable
 * frequency range and a read-only maximum supported frequency.
 */
using System.ComponentModel;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;

namespace Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram
{
    public interface IAudiometryTestViewModel : IAudiometryTestModel, INotifyPropertyChanged
    {
        IEarsideController EarsideController { get; }
        FrequencyRange FrequencyRange {  get; set; }
        int MaxSupportedFrequency { get; }
    }
}
