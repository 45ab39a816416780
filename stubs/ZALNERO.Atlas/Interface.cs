// Stand-in for ZALNERO.Atlas.Interface (assembly ZALNERO.Atlas), outside code no registry serves.
// Written from its callers: the contracts of the Atlas service.
namespace ZALNERO.Atlas.Interface
{
    /// <summary>An action one application asks of another (no member is named by its callers).</summary>
    public enum ApplicationAction
    {
    }

    /// <summary>The kinds of access a permission grants.</summary>
    public enum Crud
    {
        Create,
        Read,
        Update,
        Delete,
    }

    /// <summary>The records a permission is for.</summary>
    public enum PermissionObject
    {
        Patient,
        Session,
    }

    /// <summary>Raised on an application when another one asks an action of it.</summary>
    public delegate void ApplicationActionEventHandler(object sender, ApplicationAction action, string[] arguments);

    /// <summary>An application registered with the Atlas service.</summary>
    public interface IApplication
    {
        string Guid { get; }

        string[] Services { get; }

        void Action(ApplicationAction action, string[] arguments);
    }
}
