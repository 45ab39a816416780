/*
 * Stores journal snippets per module, per user.
 */
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using System.Collections.Generic;

namespace Common.Config.TestSettings
{
    [UserSpecific]
    [SettingFlags(SettingFlags.Module)]
    public class JournalSnippetSettings : RootSettings
    {
        private IDictionary<ModuleId, JournalSnippets> m_journalSnippets;

        /// <summary>
        /// Null until loaded or set.
        /// </summary>
        [DoNotShow]
        public IDictionary<ModuleId, JournalSnippets> JournalSnippets
        {
            get => m_journalSnippets;
            set => SetProperty(value, ref m_journalSnippets);
        }
    }
}
