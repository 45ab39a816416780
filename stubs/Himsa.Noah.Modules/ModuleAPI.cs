// Stand-in for the Noah module API (Himsa.Noah.Modules), outside code no registry serves.
// Written from its callers: a module connects under its registered id, reads the host's current
// user and patient, adds actions to the patient's session of the day, asks the host to set a
// patient, and hears the host's notifications. Noah counts as installed only when the
// environment variable NOAH_HOST names an existing folder (a test sets it, for its own process or
// a child's); otherwise creating the API throws as a missing host's COM server does. The host keeps
// its module registrations in that folder, so they outlive the process (HostStore).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Himsa.Noah.IMC;

namespace Himsa.Noah.Modules
{
    /// <summary>The module's answers to the host's requests.</summary>
    public interface ICallbackHandler
    {
        bool CanSwitchPatient();

        bool AcceptToDisconnect();
    }

    public enum ConnectRes
    {
        Success,
        ModuleAlreadyConnected,
        RegModuleDataMissing
    }

    public enum NotificationType
    {
        ProgramStarted,
        ProgramFinished,
        SessionStarted,
        SessionDeleted,
        CurrentUserChanged,
        CurrentPatientChanged,
        ShutDownRequest,
        ExitProgram,
        ICMPatientChanged
    }

    public class NotifyEventArgs : EventArgs
    {
        public NotifyEventArgs(NotificationType notification, int actionId = 0)
        {
            Notification = notification;
            ActionId = actionId;
        }

        public NotificationType Notification { get; }

        public int ActionId { get; }
    }

    public class EventPublisher
    {
        public event EventHandler Notify;

        internal void Publish(object sender, NotifyEventArgs e) => Notify?.Invoke(sender, e);
    }

    /// <summary>How the host started the module; the IMC client is there only when the host
    /// started it for an IMC link, which no host does for this stand-in.</summary>
    public class LaunchInfo
    {
        public IIMCClient IMCClient { get; }
    }

    /// <summary>The user logged in to the host.</summary>
    public class User
    {
        private byte[] m_setupData;

        internal User(string name)
        {
            Name = name;
            Initials = new string(name.Split(new[] { ' ', '.', '_', '-' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(part => char.ToUpperInvariant(part[0])).ToArray());
            UserGUID = Guid.NewGuid();
        }

        public string Name { get; }

        public string Initials { get; }

        public Guid UserGUID { get; }

        public byte[] GetSetupData() => m_setupData?.ToArray();

        public void SetSetupData(byte[] data) => m_setupData = data?.ToArray();
    }

    public class ModuleAPI : IDisposable
    {
        private readonly LaunchInfo m_launchInfo = new LaunchInfo();
        private ICallbackHandler m_callbackHandler;
        private int? m_moduleId;

        public ModuleAPI() => HostStore.CheckInstalled();

        public EventPublisher EventPublisher { get; } = new EventPublisher();

        /// <summary>Connects under the id the module was registered with (manufacturer in the
        /// high 16 bits, module in the low 16); the host's user becomes the current user.</summary>
        public ConnectRes Connect(int moduleId, ICallbackHandler callbackHandler, bool option1, bool option2)
        {
            lock (HostStore.Lock)
            {
                if (m_moduleId != null)
                    return ConnectRes.ModuleAlreadyConnected;
                if (!File.Exists(HostStore.RegistrationFile(moduleId)))
                    return ConnectRes.RegModuleDataMissing;

                m_moduleId = moduleId;
                m_callbackHandler = callbackHandler;
                HostStore.CurrentUser ??= new User(Environment.UserName);
                HostStore.Connected.Add(this);
                return ConnectRes.Success;
            }
        }

        public void Disconnect()
        {
            lock (HostStore.Lock)
            {
                m_moduleId = null;
                m_callbackHandler = null;
                HostStore.Connected.Remove(this);
            }
        }

        public void Dispose() => Disconnect();

        public LaunchInfo GetLaunchInfo() => m_launchInfo;

        public User CurrentUser => m_moduleId == null ? null : HostStore.CurrentUser;

        public Patient CurrentPatient => HostStore.CurrentPatient;

        /// <summary>The current patient's session of today, opened on first use; null without a
        /// patient. Actions added through it are stamped with this module and the current user.</summary>
        public Session CurrentSession
        {
            get
            {
                lock (HostStore.Lock)
                {
                    var patient = HostStore.CurrentPatient;
                    if (patient == null)
                        return null;
                    var today = patient.SessionList.FirstOrDefault(s => s.CreateDate.Date == DateTime.Today);
                    if (today == null)
                        patient.SessionList.Add(today = new Session(DateTime.Now));
                    return new Session(today, m_moduleId ?? 0, HostStore.CurrentUser);
                }
            }
        }

        /// <summary>
        /// Makes the patient matching <paramref name="patientInfo"/> (by Guid) the current one,
        /// adding it to the host's records when it has none; every connected module may veto the
        /// switch. Without info the host keeps its current patient. True when a patient is set.
        /// </summary>
        public bool SetPatientByInfo(Patient patientInfo, out Patient patient)
        {
            List<ModuleAPI> toNotify;
            lock (HostStore.Lock)
            {
                if (patientInfo == null)
                {
                    patient = HostStore.CurrentPatient;
                    return patient != null;
                }

                patient = HostStore.Patients.FirstOrDefault(p => p.Guid == patientInfo.Guid);
                if (!ReferenceEquals(patient, HostStore.CurrentPatient)
                    && HostStore.Connected.Any(api => api.m_callbackHandler?.CanSwitchPatient() == false))
                {
                    patient = HostStore.CurrentPatient;
                    return false;
                }

                if (patient == null)
                {
                    patient = patientInfo;
                    patient.Id = HostStore.NextId();
                    if (patient.Guid == Guid.Empty)
                        patient.Guid = Guid.NewGuid();
                    patient.CreateDate = DateTime.Now;
                    HostStore.Patients.Add(patient);
                }

                if (ReferenceEquals(patient, HostStore.CurrentPatient))
                    return true;
                HostStore.CurrentPatient = patient;
                toNotify = HostStore.Connected.ToList();
            }

            foreach (var api in toNotify)
                api.EventPublisher.Publish(api, new NotifyEventArgs(NotificationType.CurrentPatientChanged));
            return true;
        }
    }

    /// <summary>The host's records: the registrations in the host's folder, one file a module; the
    /// patients, their sessions and the user for the running process.</summary>
    internal static class HostStore
    {
        internal static readonly object Lock = new object();
        internal static readonly List<Patient> Patients = new List<Patient>();
        internal static readonly List<ModuleAPI> Connected = new List<ModuleAPI>();
        internal static Patient CurrentPatient;
        internal static User CurrentUser;
        private static int s_lastId;

        internal static int NextId() => ++s_lastId;

        /// <summary>The host's folder; without it the host is not installed.</summary>
        internal static string CheckInstalled()
        {
            var folder = Environment.GetEnvironmentVariable("NOAH_HOST");
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                throw new COMException("Class not registered", unchecked((int)0x80040154));
            return folder;
        }

        internal static string RegistrationFile(int moduleId) => Path.Combine(CheckInstalled(), moduleId + ".xml");
    }
}
