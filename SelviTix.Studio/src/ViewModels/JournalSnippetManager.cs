/*
 * Keeps per-module lists of journal snippets. They are loaded from a JSON file in the configured
 * storage folder when the manager is created and written back by Save. The indexer and
 * EnsureSnippets create an empty list the first time a module is asked for, so callers always get
 * a collection to bind to and edit. Those new lists are stored in the dictionary and are therefore
 * saved too.
 */
using System.Collections.Generic;
using System.IO;
using Common.Interfaces.Configuration;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;

namespace SelviTix.Studio.ViewModels
{
    class JournalSnippetManager
    {
        const string c_FileName = "JournalSnippets.dat";
        Dictionary<ModuleId, ObservableCollection<JournalSnippet>> m_snippets = new Dictionary<ModuleId, ObservableCollection<JournalSnippet>>();

        public JournalSnippetManager()
        {
            JsonTools.Load(m_snippets, Path.Combine(Configuration.StoragePath, c_FileName), JsonTools.Flags.Silent);
        }

        public Dictionary<ModuleId, ObservableCollection<JournalSnippet>> Snippets { get { return m_snippets; } }

        public ObservableCollection<JournalSnippet> this[ModuleId moduleId] => EnsureSnippets(moduleId);

        public ObservableCollection<JournalSnippet> EnsureSnippets(ModuleId moduleId)
        {
            if (m_snippets.TryGetValue(moduleId, out ObservableCollection<JournalSnippet> snippets))
                return snippets;
            m_snippets[moduleId] = new ObservableCollection<JournalSnippet>();
            return m_snippets[moduleId];
        }

        public void Save()
        {
            if (m_snippets != null)
            {
                JsonTools.Save(m_snippets, Path.Combine(Configuration.StoragePath, c_FileName), JsonTools.Flags.Silent | JsonTools.Flags.Indent);
            }
        }

        /// <summary>
        /// Resolved on every access rather than cached, so load and save use whatever storage path
        /// is current.
        /// </summary>
        private IConfiguration Configuration => SuiteProps.Resolve<IConfiguration>();
    } // end class JournalSnippetManager
} // end namespace SelviTix.Studio.ViewModels
