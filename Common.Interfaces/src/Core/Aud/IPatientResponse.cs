/*
 * Declares patient response state: a settable IsEnabled, a get-only IsPushed and change
 * notification.
 */
using System.ComponentModel;

namespace Common.Interfaces.Core.Aud
{
    public interface IPatientResponse : INotifyPropertyChanged
    {
        bool IsEnabled { get; set; }
        bool IsPushed { get; }
    }
}
