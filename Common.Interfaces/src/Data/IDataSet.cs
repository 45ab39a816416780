/*
 * An observable data set tied to a session and a test id, which can be stored in or removed from
 * an IDatabase; the generic form adds a typed Data property.
 */
namespace Common.Interfaces.Data
{
	using Common.Interfaces.Enums;
	using System;

	public interface IDataSet : IObservableData
	{
		int? Version { get; }

		TestId TestId { get; }

		DateTime? CalibrationDate { get; }

		ISession Session { get; set; }

		object DatabaseId { get; }

		bool IsReadOnly { get; set; }

		void Clear();

		void Store(IDatabase database);

		void Remove(IDatabase database);

		DateTime? GetCalibrationDate(bool oldest = false);
	}

	public interface IDataSet<T> : IDataSet
	{
		T Data { get; set; }
	}
}
