/*
 * Exposes the live state of an ACT test for binding: started flag, index, contrast level, patient
 * response, and stimulation and stimulus-playing flags.
 */
using System.ComponentModel;
using Common.Interfaces.Core.Aud;

namespace Common.ElvaNia.Module.ViewModels.Aud.ACT
{
    public interface IActTestViewModel : INotifyPropertyChanged
    {
        bool IsStarted { get; }
        int Index { get; }
        int ContrastLevel { get; }
        IPatientResponse PatientResponse { get; }
        bool IsStimulating { get; }
        bool IsStimulusPlaying { get; }
    }
}
