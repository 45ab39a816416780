// Stand-in for SELDAVEX.Common.DatabaseInterface, outside code no registry serves.
// Written from its callers (the Atlas database back end and the OtoAccess part): the contracts
// only, with the members they call; the records behind them are the back end's.
using System;
using System.Collections.Generic;

namespace SELDAVEX.Common.DatabaseInterface
{
    /// <summary>A remoted object whose lease never runs out.</summary>
    public abstract class EternalMarshalByRefObject : MarshalByRefObject
    {
        public override object InitializeLifetimeService() => null;
    }

    /// <summary>Named extra properties of a record.</summary>
    public interface IPropertyCollection
    {
        object this[string propertyName] { get; set; }

        IEnumerable<string> PropertyNames { get; }

        bool PropertyExists(string propertyName);

        Type GetPropertyType(string propertyName);
    }

    /// <summary>Which record system a database is.</summary>
    public enum DatabaseType
    {
        Atlas,
        NOAH,
    }

    /// <summary>A connection to a record system.</summary>
    public interface IDatabase
    {
        bool IsConnected { get; }

        DatabaseType DatabaseType { get; }

        IPatient SelectedPatient { get; }

        IExaminer SelectedExaminer { get; }

        bool ShowPatientSelector();

        void Disconnect();
    }

    public interface IExaminer
    {
        string Name { get; }

        Guid UniqueId { get; }
    }

    public interface IPatient
    {
        int Id { get; }

        Guid UniqueId { get; }

        string FirstName { get; }

        string LastName { get; }

        string Middlename { get; }

        global::Common.Interfaces.Enums.Gender Gender { get; }

        DateTime? BirthDate { get; }

        string SocialSecurityNumber { get; }

        DateTime CreateDate { get; }

        bool? Active { get; }

        string Physician { get; }

        string Remarks { get; }

        string Address { get; }

        string Address2 { get; }

        string City { get; }

        string ZipCode { get; }

        string State { get; }

        string Country { get; }

        int CountryId { get; }

        string Phone { get; }

        string Mobile { get; }

        string Email { get; }

        IEnumerable<ISession> Sessions { get; }

        T GetInstance<T>() where T : class;
    }

    /// <summary>What a session was made with: the application, the module and its settings.</summary>
    public interface IProtocol
    {
        Guid ApplicationId { get; }

        Guid ModuleId { get; }

        string Name { get; }

        byte[] Settings { get; }
    }

    public interface ISession
    {
        Guid ModuleId { get; set; }

        Guid ApplicationId { get; set; }

        DateTime CreateDate { get; }

        DateTime UpdateDate { get; }

        string Report { get; set; }

        IEnumerable<ITest> Tests { get; }

        void Save(bool isLogging = true);

        T GetInstance<T>() where T : class;
    }

    public interface ITest
    {
        string Name { get; set; }

        int EarSideId { get; set; }

        string Settings { get; set; }

        byte[] Data { get; set; }
    }

    /// <summary>The ear a test is for, as its EarSideId holds it.</summary>
    public static class EarSide
    {
        public const int Unknown = 1;

        public const int Left = 2;

        public const int Right = 3;

        public const int Both = 4;
    }

    /// <summary>An image record.</summary>
    public interface IImage
    {
    }

    /// <summary>An action one application asks of another (no member is named by its callers).</summary>
    public enum ApplicationAction
    {
    }

    public class ActionEventHandlerArgs : EventArgs
    {
        public ActionEventHandlerArgs(ApplicationAction action, string[] arguments)
        {
            Action = action;
            Arguments = arguments;
        }

        public ApplicationAction Action { get; }

        public string[] Arguments { get; }
    }

    public delegate void ActionEventHandler(object sender, ActionEventHandlerArgs e);

    /// <summary>An application registered with the record system, and the actions it takes.</summary>
    public interface IApplicationCommunication
    {
        string[] Services { get; set; }

        string ApplicationGuid { get; set; }

        event ActionEventHandler ActionInvoked;

        void DoAction(ApplicationAction action, string[] arguments);

        void Action(ApplicationAction action);

        IApplicationCommunication[] GetApplications { get; }
    }

    public class GeneralDatabaseException : Exception
    {
        public GeneralDatabaseException(string message) : base(message)
        {
        }

        public GeneralDatabaseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class DatabasePermissionException : Exception
    {
        public DatabasePermissionException(string message) : base(message)
        {
        }
    }
}
