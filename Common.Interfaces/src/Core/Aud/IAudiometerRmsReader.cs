/*
 * Declares an RMS reader set to a signal type and frequency, with Start, Stop and change
 * notification.
 */
using System.ComponentModel;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Aud
{
    public interface IAudiometerRmsReader : INotifyPropertyChanged
    {
        SignalType SignalType { get; set; }
        int Frequency { get; set; }
        double Rms { get; }
        void Start();
        void Stop();
    }
}
