/*
 * A store of clients that can be enumerated as IClient objects and raises collection and property
 * change events. Connect returns a ConnectionResult. The store creates and adds clients, tracks a
 * selected client, and creates sessions per module and earside as well as journals; the Launch
 * variants take a string array of arguments instead. The concrete session, client and journal
 * classes are exposed as Type values, and the SQL layer through SqlDb.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Common.Interfaces.Access;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Data
{
	public interface IDatabase : IEnumerable<IClient>, INotifyCollectionChanged, INotifyPropertyChanged
	{
		ConnectionResult Connect();

		bool Disconnect();

		bool IsConnected { get; }

		DatabaseType DatabaseType { get; }

		Type SessionType { get; }

		Type ClientType { get; }

		Type JournalType { get; }

		IClient CreateClient();

		void AddClient(IClient client);

		void Remove(IClient client);

		IClient SelectedClient { get; }

		bool SelectClient(IClient client);

		bool SelectClient();

		ISession CreateSession(ModuleId moduleId, Earside earside);

		ISession GetLaunchSession(string[] args);

		IJournal CreateJournal();

		IJournal GetLaunchJournal(string[] args);

		/// <summary>
		/// This event is a Func&lt;bool&gt;, so invoking it with several handlers yields only the
		/// last handler's result.
		/// </summary>
		event Func<bool> CanSwitchClientFunc;

		bool IsReadOnly { get; }

		bool ExecutePrint(string[] args);

		bool SaveUser(IUser user);

		bool DeleteUser(IUser user);

		ISqlDatabase SqlDb { get; }
	}
}
