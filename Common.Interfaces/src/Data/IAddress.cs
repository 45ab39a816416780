/*
 * Observable postal and contact data that IClientData builds on; the country is held both as text
 * and as a numeric id.
 */
using System.ComponentModel;

namespace Common.Interfaces.Data
{
	public interface IAddress : INotifyPropertyChanged
	{
		string Address1 { get; set; }

		string Address2 { get; set; }

		string City { get; set; }

		string ZipCode { get; set; }

		string State { get; set; }

		string Country { get; set; }

		int CountryId { get; set; }

		string HomePhone { get; set; }

		string MobilePhone { get; set; }

		string Email { get; set; }
	}
}
