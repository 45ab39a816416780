using System.Linq;
using SELDAVEX.Common.DatabaseInterface;
using ZALNERO.Atlas.Adapter;

namespace ZALNERO.Database.AtlasDatabase
{
    /// <summary>
    /// The Atlas record system as one database: this program's link to the Atlas service, the
    /// patient and examiner the service has selected.
    /// </summary>
    public class AtlasDatabase : EternalMarshalByRefObject, IDatabase
    {
        /// <summary>
        /// Gets the database; it stays set after a failed connection, not connected.
        /// </summary>
        public static AtlasDatabase Instance { get; private set; }

        /// <summary>
        /// Gets the link to the Atlas service and its data service.
        /// </summary>
        public static IAtlasAdapter Adapter { get; private set; }

        /// <summary>
        /// Connects the program registered under the given GUID to the Atlas service. A failure
        /// is thrown to the caller; the program is not ended.
        /// </summary>
        /// <param name="applicationGuid">The program's GUID.</param>
        public static void CreateWithoutTerminating(string applicationGuid)
        {
            if (Instance == null)
            {
                Instance = new AtlasDatabase();
            }

            Adapter = new AtlasAdapter(applicationGuid);
            Instance.IsConnected = true;
        }

        /// <inheritdoc />
        public bool IsConnected { get; private set; }

        /// <inheritdoc />
        public DatabaseType DatabaseType => DatabaseType.Atlas;

        /// <summary>
        /// Gets the patient selected in the Atlas service, or null when there is none.
        /// </summary>
        public IPatient SelectedPatient
        {
            get
            {
                var id = Adapter.Service.CurrentPatientId;
                if (id == 0)
                {
                    return null;
                }

                var patient = (from p in Adapter.Entities.Patient
                    where p.Id == id
                    select p).FirstOrDefault();
                return patient == null ? null : new Patient(patient);
            }
        }

        /// <inheritdoc />
        public IExaminer SelectedExaminer => new Examiner(Adapter.CurrentExaminer);

        /// <inheritdoc />
        public bool ShowPatientSelector() => Adapter.Service.ShowPatientSelector();

        /// <inheritdoc />
        public void Disconnect()
        {
            IsConnected = false;
            Adapter = null;
        }
    }
}
