/*
 * Client personal data built on IAddress, identified by a Guid, an optional numeric ClientId and a
 * separate Number string.
 */
using System;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Data
{
	public interface IClientData : IAddress
	{
		Guid Guid { get; set; }

		int? ClientId { get; set; }

		string Number { get; set; }

		string FirstName { get; set; }

		string LastName { get; set; }

		string MiddleName { get; set; }

		Gender Gender { get; set; }

		DateTime? DateOfBirth { get; set; }

		string SSN { get; set; }

		string CreatedBy { get; set; }

		DateTime CreatedDate { get; set; }

		bool IsActive { get; set; }

		string Physician { get; set; }

		string Comment { get; set; }

		/// <summary>
		/// IClientData does not extend ICloneable, so this typed Clone is its own copy contract.
		/// </summary>
		IClientData Clone();
	}
}
