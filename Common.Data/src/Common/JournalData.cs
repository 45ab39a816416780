/*
 * Holds a journal as rich text split into one entry per ModuleId, and shows it in a lazily created
 * FlowDocument for a bound rich text box. Bytes assigned through TextData stay unparsed in
 * m_byteCache until the document is built or the value is read back; they are then split into
 * items, and reading TextData merges all items in ModuleId order. SelectModule saves the
 * document's edits into the current item before loading another item's RTF. With no module
 * selected the document shows the merged view, where change tracking refuses to mark anything
 * modified. JSON backups and Clone both go through TextData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using Common.Data.Helpers;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Newtonsoft.Json;

namespace Common.Data.Common
{
    public class JournalData : ObservableData, IJournalData, IBindableRichTextBoxViewModel, IBackupable
    {
        protected DateTime m_createDate = DateTime.Now;
        protected FlowDocument m_flowDocument = null;
        /// <summary>
        /// Selected entry; null means the document shows the merged view of all items, whose edits
        /// are not tracked.
        /// </summary>
        private ModuleId? m_moduleId = null;
        /// <summary>
        /// Set by SelectModule while the document is reloaded, so TextChanged, IsModified and
        /// HasNewData ignore the edits that loading causes.
        /// </summary>
        private bool m_ignoreChanges = false;
        protected SortedDictionary<ModuleId, IJournalItem> m_items = null;
        /// <summary>
        /// Bytes from TextData not yet split into items; a non-null value means m_items may be out
        /// of date.
        /// </summary>
        private byte[] m_byteCache = null;

        public JournalData()
        {
        }

        public JournalData(IJournalData journal)
        {
            journal.CopyTo(this);
        }

        /// <summary>
        /// Creates the dictionary on first call, so callers always get a writable map shared with
        /// this journal.
        /// </summary>
        public IDictionary<ModuleId, IJournalItem> GetItems()
        {
            return m_items ?? (m_items = new SortedDictionary<ModuleId, IJournalItem>());
        }

        [JsonIgnore, CloneIgnore]
        public FlowDocument Document
        {
            get
            {
                // Built only on first access, and filled at once from the items or pending bytes
                // for the current module.
                if (m_flowDocument == null)
                {
                    m_flowDocument = new FlowDocument();
                    UpdateModuleText();
                }
                return m_flowDocument;
            }
        }

        public DateTime CreateDate
        {
            get { return m_createDate; }
            set
            {
                if (value == m_createDate) return;

                // Unspecified kind is taken as local time; the equality check above compares ticks
                // only, so a change of kind alone is dropped without notification.
                if (value.Kind == DateTimeKind.Unspecified)
                {
                    m_createDate = DateTime.SpecifyKind(value, DateTimeKind.Local);
                }
                else
                {
                    m_createDate = value;
                }
                OnPropertyChanged("CreateDate");
            }
        }

        /// <summary>
        /// Omitted from JSON when null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] 
        public virtual DateTime? Group { get; set; }

        private IJournalItem TryGetItem(ModuleId? moduleId = null)
        {
            IJournalItem item = null;
            // Without an argument it looks up the selected module, falling back to the default
            // ModuleId value when none is selected.
            if (m_items == null || !m_items.TryGetValue(moduleId ?? m_moduleId.GetValueOrDefault(), out item)) return null;
            return item;
        }
        /// <summary>
        /// This method will select the appropriate document based on the module id and select the module
        /// </summary>
        /// <param name="moduleId"></param>
        public void SelectModule(ModuleId? moduleId)
        {
            if (moduleId == m_moduleId) return;
            // Saves the edits of the module being left before the document is replaced.
            StoreItem();
            // Loading the new text fires TextChanged; the flag keeps that from marking the journal
            // modified.
            m_ignoreChanges = true;
            m_moduleId = moduleId;
            UpdateModuleText();
            m_ignoreChanges = false;
        }

        internal void StoreItem()
        {
            // Nothing to save in the merged view or when no edit was tracked.
            if (!IsModified || !m_moduleId.HasValue) return;
            var item = TryGetItem();
            if (item == null)
            {
                // A module's first edit creates its item, marked modified so its RTF is written
                // just below.
                item = new JournalItem()
                {
                    ModuleId = m_moduleId.Value,
                    IsModified = true,
                };
                (m_items ?? (m_items = new SortedDictionary<ModuleId, IJournalItem>()))[item.ModuleId] = item;
            }

            if (item != null && item.IsModified)
            {
                // Serializes the whole current document into the item; the flag is reset so later
                // calls skip it until the item is marked again.
                item.RtfString = RtfHelper.GetRtf(m_flowDocument);
                item.IsModified = false;
            }
        }

        private void UpdateModuleText()
        {
            // Nothing to fill before Document is first read; Document calls this itself when it
            // creates the document.
            if (m_flowDocument == null) return;

            m_flowDocument.Blocks.Clear();

            // Pending bytes become items first, so both branches below see current data.
            ParseByteCache();
            if (m_moduleId == null)
            {
                // Merged view: every item combined into one document by MakeDocument.
                RtfHelper.SetBytes(RtfHelper.GetBytes(MakeDocument()), m_flowDocument);
                return;
            }

            RtfHelper.SetBytes(RtfHelper.ToBytes(TryGetItem()?.RtfString), m_flowDocument);
        }

        /// <summary>
        /// Copies only CreateDate and the text; reading TextData may build the merged document,
        /// which also stores pending edits.
        /// </summary>
        public void CopyTo(IJournalData journal)
        {
            if (journal != null)
            {
                journal.CreateDate = CreateDate;
                journal.TextData = TextData;
            }
        }

       
        /// <summary>
        /// Given to the rich text box as its change callback; an edit counts only while a module is
        /// selected and no switch is running, and each counted edit also raises HasData.
        /// </summary>
        [JsonIgnore, CloneIgnore]
        public Action TextChanged => () =>
        {
            if (!m_ignoreChanges && m_moduleId != null)
            {
                IsModified = HasNewData = true;
                OnPropertyChanged("HasData");
            }
        };

        [JsonIgnore, CloneIgnore]
        public override bool HasData
        {
            get
            {
                // Unparsed bytes count as data without being parsed.
                if (m_byteCache?.Length > 0) return true;
                // True when any item's RTF has non-whitespace text.
                if ((m_items?.Values?.Any(i => i.HasData) ?? false)) return true;
                // if we don't have a flow document or any blocks, we return false
                if (m_flowDocument?.Blocks == null || m_flowDocument.Blocks.Count == 0) return false;

                var start = Document.ContentStart.GetNextInsertionPosition(LogicalDirection.Forward);
                var end = Document.ContentEnd.GetNextInsertionPosition(LogicalDirection.Backward);
                // The only time the CompareTo method should return 0 is in an empty document like "text[cursor]" 
                // The distance between a empty document and the document with at lest one character is 1 not 0 
                return start.CompareTo(end) != 0;
            }
        }


        private FlowDocument MakeDocument()
        {
            // Pending bytes must become items and current edits must be stored first, or the
            // merged result would miss them.
            ParseByteCache();

            StoreItem();
            if (m_items == null || !m_items.Any()) return null;

            var document = new FlowDocument();
            // SortedDictionary yields items in ModuleId order, which sets the order of sections in
            // the merged text.
            foreach (var item in m_items.Values)
                JournalHelper.AddJournalItemToDocument(item, document);

            if (document.Blocks.Count == 0) return null;

            RtfHelper.CopyDocumentProperties(m_flowDocument, document);
            return document;
        }

        private void ParseByteCache()
        {
            try
            {
                if (m_byteCache == null) return;

                var cache = m_byteCache;
                // Cleared before parsing so the UpdateModuleText call below, which calls back into
                // this method, returns at once, and so a failing parse is not retried.
                m_byteCache = null;
                var rtf = XmlHelper.SanitizeXmlString(RtfHelper.ToString(cache));
                // Replaces every item with those parsed from the bytes.
                m_items = JournalHelper.JournalItemsFromRtf(rtf);
                UpdateModuleText();

            }
            catch (Exception e)
            {
                // Errors are logged and swallowed; the bytes are already dropped.
                ErrorLogger.Log("NoahJournal", e);
            }
        }

        [CustomClone]
        public byte[] TextData
        {
            // While unparsed, the raw bytes are returned unchanged; otherwise a fresh merge of all
            // items is serialized.
            get { return m_byteCache ?? RtfHelper.GetBytes(MakeDocument()); }
            set
            {
                // Null clears all items; other bytes are parsed now if the document exists, or
                // else kept until Document is first read.
                m_byteCache = value;
                if (value == null) m_items = null;
                if (m_flowDocument != null)
                {
                    if (value != null) ParseByteCache();
                    else m_flowDocument.Blocks.Clear();
                }
            }
        }

        public virtual void SetText(string text)
        {
            // Loads the document through Document if needed and clears it, so AddText starts
            // from an empty document.
            Document.Blocks.Clear();
            AddText(text);
        }

        public virtual void AddText(string text)
        {
            if (text is null) return;
            Document.Blocks.Add(new Paragraph(new Run(text)));
            // Ignored by the IsModified override when no module is selected, so text added in the
            // merged view is not stored.
            IsModified = true;
        }

        public void EndEdit()
        {
            StoreItem();
        }

        /// <summary>
        /// Writes the non-ignored properties, TextData included, as UTF-8 JSON; leaveOpen decides
        /// whether disposing the writer closes the stream. Errors are logged and reported by
        /// returning false.
        /// </summary>
        public bool SaveBackup(System.IO.Stream stream, bool leaveOpen = false)
        {
            try
            {
                using (System.IO.StreamWriter writer = new System.IO.StreamWriter(stream, System.Text.Encoding.UTF8, 4096, leaveOpen))
                {
                    JsonSerializer serializer = JsonTools.DefaultSerializer(JsonTools.Flags.None);
                    serializer.Serialize(writer, this);
                    writer.Flush();
                }
                return true;
            }
            catch (Exception exc)
            {
                ErrorLogger.Log("JournalBackup", new string[] { exc.ToString() });
            }
            return false;
        }

        public bool LoadBackup(System.IO.Stream stream)
        {
            try
            {
                using (System.IO.StreamReader streamReader = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8))
                {
                    string json = streamReader.ReadToEnd();
                    // Fills this instance in place, so the loaded bytes go through the TextData
                    // setter.
                    JsonConvert.PopulateObject(json, this);
                }
                OnPropertyChanged("HasData");
                OnPropertyChanged("HasNewData");
                // Freshly loaded content counts as saved.
                IsModified = false;

                return true;
            }
            catch (Exception exc)
            {
                ErrorLogger.Log("JournalBackup", exc);
            }
            return false;
        }

        /// <summary>
        /// Can be raised only while a module is selected, and cleared at any time except during a
        /// module switch.
        /// </summary>
        [JsonIgnore, CloneIgnore]
        public override bool HasNewData { get => base.HasNewData; set { if (!m_ignoreChanges && (m_moduleId != null || !value)) base.HasNewData = value; } }
        [JsonIgnore, CloneIgnore]
        public override bool IsModified { 
            get => base.IsModified; 
            set {
                // Marking modified is refused in the merged view and during a module switch; the
                // value is mirrored onto the selected item so StoreItem writes it.
                if (m_ignoreChanges || (m_moduleId == null && value)) return;
                base.IsModified = value;
                var item = TryGetItem();
                if (item != null) item.IsModified = value;
            } 
        }

        public override object Clone()
        {
            var journal = (JournalData)base.Clone();
            // TextData is cloned here: the clone gets its own copy of the bytes, which it parses
            // lazily like any assigned value.
            journal.TextData = TextData?.ToArray();
            return journal;
        }

        /// <summary>
        /// One module's part of the journal, kept as an RTF string.
        /// </summary>
        public class JournalItem : IJournalItem
        {
            public ModuleId ModuleId { get; set; }
            public string RtfString { get; set; }
            public bool IsModified { get; set; }

            /// <summary>
            /// True only when the plain text of the RTF contains a non-whitespace character.
            /// </summary>
            public bool HasData => !string.IsNullOrWhiteSpace(RtfHelper.RtfToPlain(RtfString));
        }
    }
}
