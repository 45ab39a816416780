/*
 * Entity for one patient row as mapped by the Entity Framework context. It holds identity,
 * demographic, contact, insurance and category fields, nearly all of them nullable or text, plus
 * navigation to the patient's clinic, sessions and journals. Unlike Journal's DateTime columns,
 * this entity keeps its dates as strings.
 */
namespace Common.Data.SQLExpress.EF
{
    using System;
    using System.Collections.Generic;
    
    public class Patient
    {
        /// <summary>
        /// The collections start empty, so sessions or journals can be added to a new patient
        /// before it is saved. The navigation properties are virtual, which lets Entity Framework
        /// substitute lazily loading proxies.
        /// </summary>
        public Patient()
        {
            this.Sessions = new HashSet<Session>();
            this.Journals = new HashSet<Journal>();
        }
    
        /// <summary>
        /// Session rows point back to a patient through Session.patient_id, and LoadSessions
        /// matches that column against the requested patient id.
        /// </summary>
        public int id { get; set; }
        public Nullable<System.Guid> uniqueid { get; set; }
        public Nullable<int> clinic_id { get; set; }
        /// <summary>
        /// Creation, update and birth dates are plain text here, so this entity itself enforces no
        /// format on them.
        /// </summary>
        public string createdate { get; set; }
        public string updatedate { get; set; }
        public string birthdate { get; set; }
        public string expected_birthdate { get; set; }
        public Nullable<int> gender { get; set; }
        public string pid { get; set; }
        public string insurer { get; set; }
        public string insurancenumber { get; set; }
        public Nullable<bool> insured { get; set; }
        public string billingnumber { get; set; }
        public string alternate_pid { get; set; }
        public string mothersname { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string initials { get; set; }
        public string occupation { get; set; }
        public string address { get; set; }
        public string address2 { get; set; }
        public string zipcode { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string county { get; set; }
        public string municipal { get; set; }
        public Nullable<int> country_id { get; set; }
        public string telephone { get; set; }
        public string fax { get; set; }
        public string mobile { get; set; }
        public string email { get; set; }
        public string remarks { get; set; }
        public string xml_info { get; set; }
        public Nullable<int> image_id { get; set; }
        public Nullable<bool> is_imported { get; set; }
        public string import_source { get; set; }
        public string physician { get; set; }
        public string referred_by { get; set; }
        public string category_1 { get; set; }
        public string category_2 { get; set; }
        public string category_3 { get; set; }
        public string category_4 { get; set; }
        public string category_5 { get; set; }
        public string category_6 { get; set; }
        public string category_7 { get; set; }
        public Nullable<bool> active { get; set; }
        public string tracking_id { get; set; }
        public Nullable<bool> tracked { get; set; }
    
        public virtual Clinic Clinic { get; set; }
        public virtual ICollection<Session> Sessions { get; set; }
        public virtual ICollection<Journal> Journals { get; set; }
    }
}
