/*
 * A stored journal for a single client that combines journal data, rich-text binding and stream
 * backup, with a Guid and Save.
 */
using Seldavex.MvvmTools.Helpers.Interfaces;

namespace Common.Interfaces.Data
{
	public interface IJournal : IJournalData, IBindableRichTextBoxViewModel, IBackupable
	{
		System.Guid Guid { get; }

		bool IsInDatabase { get; }

		IClient Client { get; set; }

		bool IsReadOnly { get; }

		void Save();
	}
}
