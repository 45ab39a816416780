/*
 * A client record that adds observable session and journal collections to IClientData, with add
 * and remove methods for each, plus Save, Load and removal from the database.
 */
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Collections.Interfaces;
using Newtonsoft.Json;

namespace Common.Interfaces.Data
{
	public interface IClient : IClientData
	{
		/// <summary>
		/// JsonIgnore keeps Json.NET from serializing both collections, and both also carry
		/// CloneIgnore.
		/// </summary>
		[JsonIgnore]
		[CloneIgnore]
		IObservableCollection<ISession> Sessions { get; }

		[JsonIgnore]
		[CloneIgnore]
		IObservableCollection<IJournal> Journals { get; }

		void Add(ISession session);

		void Remove(ISession session);

		void Add(IJournal journal);

		void Remove(IJournal journal);

		bool Save();

		bool Load();

		void RemoveFromDatabase();
	}
}
