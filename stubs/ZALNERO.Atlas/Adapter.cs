// Stand-in for ZALNERO.Atlas.Adapter (assembly ZALNERO.Atlas), outside code no registry serves.
// Written from its callers. The Atlas service (sign-in, permissions, the selected patient, its
// patient selector) is not rebuilt: AtlasAdapter holds that state as the service would report it,
// starts signed out with no permission, and reaches the data service at DefaultServiceRoot.
using System;
using System.Collections.Generic;
using ZALNERO.Atlas.Adapter.DataService;
using ZALNERO.Atlas.Interface;

namespace ZALNERO.Atlas.Adapter
{
    /// <summary>The state of the Atlas service as a program sees it.</summary>
    public interface IAtlasService
    {
        IEnumerable<IApplication> Applications { get; }

        int CurrentUserId { get; }

        int CurrentExaminerId { get; }

        int CurrentPatientId { get; }

        bool HasPermission(PermissionObject permissionObject, Crud crud);

        /// <summary>Lets the user pick a patient; true when a patient is selected afterwards.</summary>
        bool ShowPatientSelector();
    }

    /// <summary>A program's link to the Atlas service and its data service.</summary>
    public interface IAtlasAdapter
    {
        IAtlasService Service { get; }

        /// <summary>This program as registered with the service.</summary>
        IApplication Application { get; }

        AtlasEntities Entities { get; }

        Examiner CurrentExaminer { get; }

        event ApplicationActionEventHandler ActionInvoked;
    }

    public class AtlasAdapter : IAtlasAdapter, IAtlasService
    {
        /// <summary>The data service of the Atlas service on this machine.</summary>
        public const string DefaultServiceRoot = "http://localhost/AtlasService/";

        private readonly List<IApplication> applications = new List<IApplication>();

        /// <summary>Registers the program with the given GUID.</summary>
        public AtlasAdapter(string applicationGuid, Uri serviceRoot = null)
        {
            Entities = new AtlasEntities(serviceRoot ?? new Uri(DefaultServiceRoot));
            Application = new AtlasApplication(this, applicationGuid);
            applications.Add(Application);
        }

        public IAtlasService Service => this;

        public IApplication Application { get; }

        public AtlasEntities Entities { get; }

        public Examiner CurrentExaminer { get; set; }

        public event ApplicationActionEventHandler ActionInvoked;

        public IEnumerable<IApplication> Applications => applications;

        public int CurrentUserId { get; set; }

        public int CurrentExaminerId => CurrentExaminer?.Id ?? 0;

        public int CurrentPatientId { get; set; }

        /// <summary>The current user's permissions.</summary>
        public Dictionary<PermissionObject, List<Crud>> Permissions { get; } = new Dictionary<PermissionObject, List<Crud>>();

        public bool HasPermission(PermissionObject permissionObject, Crud crud)
        {
            return Permissions.TryGetValue(permissionObject, out var granted) && granted.Contains(crud);
        }

        /// <summary>No selector is shown here: the selection the service holds stays.</summary>
        public bool ShowPatientSelector() => CurrentPatientId != 0;

        private sealed class AtlasApplication : IApplication
        {
            private readonly AtlasAdapter owner;

            public AtlasApplication(AtlasAdapter owner, string guid)
            {
                this.owner = owner;
                Guid = guid;
            }

            public string Guid { get; }

            public string[] Services { get; set; } = new string[0];

            /// <summary>Hands the action to the adapter of the application it is for.</summary>
            public void Action(ApplicationAction action, string[] arguments)
            {
                owner.ActionInvoked?.Invoke(this, action, arguments);
            }
        }
    }
}
