using System.Collections.Generic;
using System.Linq;

using Common.Data.Aud.Audiometry;
using Common.Interfaces.Data;

namespace StudioDataApi
  {
  internal partial class StudioDataService
    {
    /// <summary>
    /// The best threshold audiogram of the ear (air conduction before free field, masked curves
    /// first): from the open sessions, else from the selected client's sessions, newest first.
    /// Empty when there is none.
    /// </summary>
    public IList<AudDataPoint> GetAudiogram (Earside earside)
      {
      var savedSessions = Database.SelectedClient?.Sessions?.OrderByDescending (n => n.CreationDate) ?? Enumerable.Empty<ISession> ();
      var curve = m_moduleController.Sessions.Concat (savedSessions)
                                             .Where (n => n.ModuleId == Common.Interfaces.Enums.ModuleId.Aud)
                                             .SelectMany (n => n.OfType<AudiometryDataSet> ())
                                             .Select (n => n.GetCommonAudiogram ((Common.Interfaces.Enums.Earside)earside))
                                             .FirstOrDefault (n => n != null);

      return curve?.Select (n => new AudDataPoint (n.Frequency, n.Level)).ToList () ?? new List<AudDataPoint> ();
      }
    }
  }
