using System.Linq;
using Common.Data.Tinnitus;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;

namespace Modules.AudModule.ViewModels.Tone
{
    internal partial class AudiometryTestViewModel
    {
        /// <summary>
        /// Shows the tinnitus points of the tinnitus session on the audiogram. Returns true when the
        /// session given is the tinnitus session (it is then handled); with no session given, the
        /// current tinnitus session is looked up and false is returned, so the audiometry data set
        /// is updated too.
        /// </summary>
        private bool UpdateTinnitusPoints(ISession session)
        {
            if (session != null && session.ModuleId != ModuleId.Tinnitus)
                return false;

            var tinnitusSession = session ?? m_moduleController.Sessions.FirstOrDefault(s => s.ModuleId == ModuleId.Tinnitus);
            TinnitusPoints = tinnitusSession?.FirstOrDefault(d => d.TestId == TestId.Tinnitus) as TinnitusDataSet;
            OnPropertyChanged(nameof(TinnitusPoints));

            return session != null;
        }
    }
}
