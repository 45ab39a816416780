/*
 * Holds a printed point's level and optional status; HaveStatus is true only for invalid statuses.
 */
using Common.Interfaces.Enums;

namespace Common.Print.ViewModels.Aud.Audiometry
{
    public class PrintAudiometryPointViewModel
    {
        public int? Level { get; set; }
        public AudStatus? Status { get; set; }
        public bool HaveStatus => Status?.IsInvalid() == true;
    }
}
