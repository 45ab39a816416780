/*
 * Exposes the state of a Stenger test: a settable frequency, two read-only levels, per-side
 * testing and audibility flags, the patient response, the transducer and the settings. DeletePoint
 * removes a point by chart position only, with no ear side.
 */
using System.ComponentModel;
using System.Windows;
using Common.Config.TestSettings;
using Common.Config.TestSettings.Aud;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.ModuleInterface;

namespace Common.ElvaNia.Module.ViewModels.Aud.Stenger
{
    public interface IStengerTestViewModel : INotifyPropertyChanged
    {
        IEarsideController EarsideController { get; }
        int Frequency { get; set; }
        int Level { get; }
        int Level2 { get; }
        IPatientResponse PatientResponse { get; }
        bool IsTestingLeft { get; }
        bool IsTestingRight { get; }
        bool IsSoundAudibleLeft { get; }
        bool IsSoundAudibleRight { get; }
        ITransducer Transducer { get; }
        AudSettings AudSettings { get; }
        GeneralSettings GeneralSettings { get; }
        void DeletePoint(Point point);
    }
}
