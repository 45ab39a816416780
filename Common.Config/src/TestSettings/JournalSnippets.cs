/*
 * Holds a replaceable list of journal entries for settings that carry them.
 */
using System.Collections.Generic;
using Common.Interfaces.Data;

namespace Common.Config.TestSettings
{
    public interface JournalSnippets
    {
        List<IJournalData> Journals { get; set; }
    }
}
