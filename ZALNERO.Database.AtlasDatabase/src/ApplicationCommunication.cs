/*
 * Wraps an Atlas application object behind IApplicationCommunication, translating action enums in
 * both directions by member name. Outgoing actions are converted to the Atlas enum and forwarded
 * to the wrapped application. Adapter events are converted back and re-raised as ActionInvoked.
 * Only adapter-built instances subscribe to events; otherwise adapter is null, so GetApplications
 * yields null.
 */
using System.Diagnostics;
using System.Linq;
using SELDAVEX.Common.DatabaseInterface;
using ZALNERO.Atlas.Adapter;

namespace ZALNERO.Database.AtlasDatabase {

    public class ApplicationCommunication : EternalMarshalByRefObject, IApplicationCommunication {
        private readonly ZALNERO.Atlas.Interface.IApplication application;
        private readonly IAtlasAdapter adapter;

        /// <inheritdoc />
        public string[] Services { get; set; }

        /// <inheritdoc />
        public string ApplicationGuid { get; set; }

        /// <inheritdoc />
        public event ActionEventHandler ActionInvoked;

        /// <inheritdoc />
        public void DoAction(ApplicationAction action, string[] arguments) {
            // Enum.Parse throws ArgumentException when the Atlas enum has no member of the same
            // name, so both enums must keep matching names.
            ZALNERO.Atlas.Interface.ApplicationAction Action = (ZALNERO.Atlas.Interface.ApplicationAction)System.Enum.Parse(typeof(ZALNERO.Atlas.Interface.ApplicationAction), action.ToString());
            this.application.Action(Action, arguments);
        }

        /// <inheritdoc />
        public void Action(ApplicationAction action) => this.DoAction(action, null);

        /// <inheritdoc />
        public IApplicationCommunication[] GetApplications => this.adapter?.Service.Applications.Select(app => new ApplicationCommunication(app)).Cast<IApplicationCommunication>().ToArray();

        public ApplicationCommunication(ZALNERO.Atlas.Interface.IApplication application) {
            this.application = application;
            // A null application throws, after breaking into an attached debugger, so no instance
            // ever holds a null application.
            if (application == null) {
                if (Debugger.IsAttached)
                    Debugger.Break();
                throw new System.ApplicationException("Application has not yet been registered with OtoAccess.");
            }
            this.Services = application.Services;
            this.ApplicationGuid = application.Guid;
        }

        /// <summary>
        /// The chained constructor runs first, so an adapter without a registered application
        /// throws before it is stored or subscribed to.
        /// </summary>
        public ApplicationCommunication(IAtlasAdapter adapter) : this(adapter.Application) {
            this.adapter = adapter;
            this.adapter.ActionInvoked += this.AdapterOnActionInvoked;
        }

        private void AdapterOnActionInvoked(object sender, ZALNERO.Atlas.Interface.ApplicationAction action, string[] arguments) {
            // Returning before conversion means that, with no subscribers, an unmatched action
            // name is never parsed and so never throws.
            if (ActionInvoked == null)
                return;
            ApplicationAction Action = (ApplicationAction)System.Enum.Parse(typeof(ApplicationAction), action.ToString());
            ActionInvoked(sender, new ActionEventHandlerArgs(Action, arguments));
        }
    }
}
