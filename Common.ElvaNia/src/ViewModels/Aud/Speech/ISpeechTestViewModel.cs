/*
 * Drives a speech test view. Chart positions become stored or deleted points for an ear, or a
 * level change. The view binds to two settable levels, the transducer, the aided flag, the signal
 * and masking presentation flags, and the patient response.
 */
using System.ComponentModel;
using System.Windows;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;

namespace Common.ElvaNia.Module.ViewModels.Aud.Speech
{
    public interface ISpeechTestViewModel : INotifyPropertyChanged
    {
        void StorePoint(Point point, Earside earside, bool needControlToBeDown = false);
        void DeletePoint(Point point, Earside earside, bool needControlToBeDown = false);
        bool CanDeletePoint(Point point, Earside earside);
        /// <summary>
        /// Unlike the point methods, ChangeLevel takes no ear side.
        /// </summary>
        void ChangeLevel(Point point, bool needControlToBeDown = false);

        IEarsideController EarsideController { get; }
        ITransducer Transducer { get; }
        int Level { get; set; }
        int Level2 { get; set; }
        bool IsAided { get; }
        bool IsSignalPresented { get; }
        bool IsMaskingPresented { get; }
        IPatientResponse PatientResponse { get; }
    }
}
