/*
 * One module's rich-text journal entry, with modified and has-data flags.
 */
using Common.Interfaces.Enums;

namespace Common.Interfaces.Data
{
	public interface IJournalItem
	{
		ModuleId ModuleId { get; set; }

		string RtfString { get; set; }

		bool IsModified { get; set; }

		bool HasData { get; }
	}
}
