/*
 * Wraps a data-service patient row as an IPatient. Most properties read the row's columns on each
 * access, with nullable columns mapped to defaults and date strings parsed as ISO 8601. Sessions
 * and GetInstance go through the static AtlasDatabase.Adapter, so they need a connected database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Enums;
using SELDAVEX.Common.DatabaseInterface;

using PatientTable = ZALNERO.Atlas.Adapter.DataService.Patient;

namespace ZALNERO.Database.AtlasDatabase
{
    /// <summary>
    /// Patient model over a patient row.
    /// </summary>
    public class Patient : EternalMarshalByRefObject, IPatient
    {
        private readonly PatientTable patient;

        public Patient(PatientTable patient)
        {
            this.patient = patient;
        }

        public int Id => patient.Id;

        /// <summary>
        /// A null UniqueId reads as Guid.Empty.
        /// </summary>
        public Guid UniqueId => patient.UniqueId ?? Guid.Empty;

        public string FirstName => patient.FirstName;

        public string LastName => patient.LastName;

        public string Middlename => patient.MiddleName;

        /// <summary>
        /// The row keeps the gender by name; an unknown or missing name reads as Unknown.
        /// </summary>
        public Gender Gender => Enum.TryParse(patient.Gender, true, out Gender gender) ? gender : Gender.Unknown;

        /// <summary>
        /// An empty or null birth date reads as null instead of being parsed. CreateDate below has
        /// no such check.
        /// </summary>
        public DateTime? BirthDate => string.IsNullOrEmpty(patient.BirthDate) ? (DateTime?)null : Extensions.FromISO8601String(patient.BirthDate);

        public string SocialSecurityNumber => patient.SocialSecurityNumber;

        public DateTime CreateDate => Extensions.FromISO8601String(patient.CreateDate);

        public bool? Active => patient.Active;

        public string Physician => patient.Physician;

        public string Remarks => patient.Remarks;

        public string Address => patient.Address;

        public string Address2 => patient.Address2;

        public string City => patient.City;

        public string ZipCode => patient.ZipCode;

        public string State => patient.State;

        public string Country => patient.Country;

        /// <summary>
        /// A null country id reads as 0.
        /// </summary>
        public int CountryId => patient.CountryId ?? 0;

        public string Phone => patient.Phone;

        public string Mobile => patient.Mobile;

        public string Email => patient.Email;

        /// <summary>
        /// Gets the patient's sessions, read from the service on each call.
        /// </summary>
        public IEnumerable<ISession> Sessions => (from s in AtlasDatabase.Adapter.Entities.Session
            where s.PatientId == Id
            select s).ToList().Select(s => new Session(s)).Cast<ISession>().ToList();

        /// <summary>
        /// Gets a new session for this patient; other types yield null.
        /// </summary>
        public T GetInstance<T>() where T : class
        {
            if (typeof(T) == typeof(ISession))
            {
                // The new Session builds its row from Adapter's application GUID and current
                // examiner.
                var session = new Session();
                session.GetSession.PatientId = Id;
                // Both the id and the row are set so that the new session belongs to this patient.
                // SaveNewSession rejects a session whose PatientId is still 0.
                session.GetSession.Patient = patient;
                // The cast goes through object because T is only known to be a class.
                return (T)(object)session;
            }

            // Unlike Session.GetInstance, which throws for some types, every other type returns
            // null here.
            return null;
        }
    }
}
