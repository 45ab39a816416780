/*
 * Answers the host's patient-switch and disconnect prompts by deferring to the attached
 * NoahDatabase's CanSwitchClient; with no database attached, both prompts are allowed.
 */
using Himsa.Noah.Modules;

namespace Noah
{
    internal class NoahCallbackHandler : ICallbackHandler
    {
        public NoahCallbackHandler(NoahDatabase noahDatabase = null)
        {
            this.NOAHDatabase = noahDatabase;
        }

        public NoahDatabase NOAHDatabase { get; set; }

        public bool CanSwitchPatient()
        {
            return (NOAHDatabase?.CanSwitchClient() ?? true);
        }

        public bool AcceptToDisconnect()
        {
            return (NOAHDatabase?.CanSwitchClient() ?? true);
        }
    }
}
