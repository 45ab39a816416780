/*
 * Connects, reports whether the host is installed, supplies an examiner's name and Guid, creates
 * an IDatabase, and holds a settable function that turns sessions and a module id into a report
 * string.
 */
using System;
using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Data
{
	public interface IOtoAccessHelper : IDisposable
	{
		ConnectionResult Connect();

		void Disconnect();

		bool IsOtoAccessInstalled { get; }

		string GetExaminerName();

		Guid GetExaminerGuid();

		IDatabase CreateDatabase();

		Func<IList<ISession>, ModuleId, string> CreateReport { get; set; }
	}
}
