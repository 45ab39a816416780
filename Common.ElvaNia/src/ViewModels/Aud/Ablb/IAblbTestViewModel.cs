/*
 * Exposes the state of an Ablb test for binding: ear side controller, transducer, a settable
 * frequency, separate left and right levels and sound status flags, the patient response, and
 * general settings.
 */
using System.ComponentModel;
using Common.Config.TestSettings;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.ModuleInterface;

namespace Common.ElvaNia.Module.ViewModels.Aud.Ablb
{
    public interface IAblbTestViewModel : INotifyPropertyChanged
    {
        IEarsideController EarsideController { get; }
        ITransducer Transducer { get; }
        int Frequency { get; set; }
        int LeftLevel { get; }
        int RightLevel { get; }
        IPatientResponse PatientResponse { get; }
        bool SoundStatusLeft { get; }
        bool SoundStatusRight { get; }
        GeneralSettings GeneralSettings { get; }
    }
}
