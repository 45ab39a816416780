/*
 * Holds a client's postal address, country and contact details as bindable properties. Each setter
 * hands the new value and its backing field to the inherited SetProperty. No property is derived
 * from another, so Country and CountryId are two separate values, and setting one leaves the other
 * unchanged.
 */
using Common.Interfaces.Data;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Data.Shared
{
    /// <summary>
    /// Postal and contact data of a client; the base of <see cref="Common.ClientData"/>.
    /// </summary>
    public class Address : PropertyChangeHelper, IAddress
    {
        /// <summary>
        /// Backing fields, written only through SetProperty in the setters below; all of them start
        /// as null.
        /// </summary>
        private string m_address1, m_address2, m_city, m_zipCode, m_state, m_country;
        /// <summary>
        /// Numeric country key kept beside the Country text; it starts at 0, and nothing here keeps
        /// the two in step.
        /// </summary>
        private int m_countryId;
        /// <summary>
        /// Contact fields are plain strings; no format is checked here.
        /// </summary>
        private string m_homePhone, m_mobilePhone, m_email;

        public string Address1 { get => m_address1; set => SetProperty(value, ref m_address1); }

        public string Address2 { get => m_address2; set => SetProperty(value, ref m_address2); }

        public string City { get => m_city; set => SetProperty(value, ref m_city); }

        public string ZipCode { get => m_zipCode; set => SetProperty(value, ref m_zipCode); }

        public string State { get => m_state; set => SetProperty(value, ref m_state); }

        public string Country { get => m_country; set => SetProperty(value, ref m_country); }

        public int CountryId { get => m_countryId; set => SetProperty(value, ref m_countryId); }

        public string HomePhone { get => m_homePhone; set => SetProperty(value, ref m_homePhone); }

        public string MobilePhone { get => m_mobilePhone; set => SetProperty(value, ref m_mobilePhone); }

        public string Email { get => m_email; set => SetProperty(value, ref m_email); }
    }
}
