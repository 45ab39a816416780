/*
 * Writes a backup to a stream or restores from one; each returns a bool, and leaveOpen defaults to
 * false.
 */
using System.IO;

namespace Common.Interfaces.Data
{
	public interface IBackupable
	{
		bool SaveBackup(Stream stream, bool leaveOpen = false);

		bool LoadBackup(Stream stream);
	}
}
