/*
 * Save and Load each have an overload with a path and one without; both take an IList<ISession>,
 * and Save can also take a journal.
 */
using System.Collections.Generic;

namespace Common.Interfaces.Data
{
	public interface IFileExportImport
	{
		bool Save(string path, IList<ISession> sessions, IJournal journal = null);

		bool Save(IList<ISession> sessions, IJournal journal = null);

		bool Load(string path, IList<ISession> sessions);

		bool Load(IList<ISession> sessions);

		string DefaultFilter { get; }

		string DefaultExtension { get; }
	}
}
