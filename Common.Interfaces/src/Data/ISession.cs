/*
 * A persisted session of data sets with a Guid and a database id; Save takes an asNew flag that
 * defaults to false, and Reload is also provided.
 */
using System;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Data
{
	public interface ISession : ISessionData, IBackupable
	{
		Guid Guid { get; }

		object DatabaseId { get; }

		bool IsInDatabase { get; }

		void Add(IDataSet dataSet);

		void Remove(IDataSet dataSet);

		void Clear();

		bool Save(bool asNew = false);

		void Reload();

		bool IsReadOnly { get; }
	}
}
