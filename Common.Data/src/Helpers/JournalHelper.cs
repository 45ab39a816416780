using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using static Common.Data.Common.JournalData;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Data.Helpers
{
    /// <summary>
    /// Helper class to manage journal items
    /// </summary>
    public class JournalHelper : PropertyChangeHelper
    {
        private const string LeftSeparator = "[";
        private const string RightSeparator = "]";

        /// <summary>
        /// Add text into flow document
        /// </summary>
        /// <param name="item">Text</param>
        /// <param name="document">Document</param>
        /// <returns>True on success</returns>
        public static bool AddJournalItemToDocument(IJournalItem item, FlowDocument document)
        {
            // A null item or one without data adds nothing, so the document is left untouched.
            if (!(item?.HasData ?? false))
            {
                return false;
            }

            // A blank spacer paragraph is put in front of the tag only when the document already
            // has blocks, so the first entry starts at the top. A ModuleId of Undefined inserts no tag
            // at all.
            InsertJournalTag(document, item.ModuleId, document.Blocks.Count > 0);
            RtfHelper.Merge(document, item.RtfString);
            return true;
        }

        /// <summary>
        /// Add text into flow document
        /// </summary>
        /// <param name="item">Text</param>
        /// <param name="document">Document</param>
        /// <param name="ignoreTag"></param>
        /// <returns>True on success</returns>
        public static bool AddJournalItemAsPlainText(IJournalItem item, FlowDocument document, bool ignoreTag = false)
        {
            if (!(item?.HasData ?? false))
            {
                return false;
            }

            // The tag shown here is the localized short module name, so JournalItemsFromRtf cannot
            // parse it back into a ModuleId. Text written this way is meant for display only.
            if (!ignoreTag && item.ModuleId != ModuleId.Undefined)
            {
                InsertJournalTag(document, CreateDisplayedTag(item.ModuleId), document.Blocks.Count != 0);
            }

            RtfHelper.Merge(document, item.RtfString);
            return true;
        }

        /// <summary>
        /// Extract dictionary of Journal Entries from an Rtf string
        /// </summary>
        /// <param name="rtfString"></param>
        /// <returns></returns>
        public static SortedDictionary<ModuleId, IJournalItem> JournalItemsFromRtf(string rtfString)
        {
            var items = new SortedDictionary<ModuleId, IJournalItem>();
            var flowDocument = new FlowDocument();
            var itemFlowDocument = new FlowDocument();
            try
            {
                RtfHelper.SetRtf(rtfString, flowDocument);
            }
            catch (Exception e)
            {
                _ = e.InnerException;
                ErrorLogger.Log("NoahJournal", "Bad RTF format:\n" + rtfString);
                {
                    return items;
                }
            }

            ModuleId moduleId = ModuleId.Undefined;
            // When the whole document holds no recognizable tag, the text is treated as one
            // untagged entry stored under ModuleId.Undefined.
            int blockMatchCount = MatchTags(RtfHelper.GetRtf(flowDocument)).Count;
            if (blockMatchCount == 0)
            {
                // No tags, this is plain old text and assign to none
                RtfHelper.Copy(flowDocument.ContentStart, flowDocument.ContentEnd, itemFlowDocument.ContentEnd);
                FinalizeDocument();
                return items;
            }

            TextPointer beginBlockPointer = flowDocument.ContentStart;

            // Only a block whose text holds exactly one tag starts a new entry. A block with two
            // or more tags stays inside the current entry's text.
            foreach (Block block in flowDocument.Blocks)
            {
                TextRange blockRange = new TextRange(block.ElementStart, block.ElementEnd);
                string blockText = blockRange.Text;
                MatchCollection blockTags = MatchTags(blockText);

                if (blockTags.Count == 1)
                {
                    // Everything from the previous tag block up to this block is copied into the
                    // current entry first. Only then is moduleId switched to the new tag.
                    ProcessBlock(block.ElementStart);

                    // Next journal entry
                    string tag = ExtractTag(blockText);
                    moduleId = ExtractModuleId(tag);
                    // The tag block itself is left out of the entry text. If it is the last block,
                    // the pointer becomes null and the final ProcessBlock copies nothing.
                    beginBlockPointer = block.NextBlock?.ElementStart;
                }
            }

            // This flushes the text after the last tag. Text before the first tag is stored under
            // ModuleId.Undefined.
            ProcessBlock();
            return items;

            void FinalizeDocument()
            {
                if (itemFlowDocument.Blocks.Any())
                {
                    // Trailing blank or whitespace-only blocks are dropped, so the spacer
                    // paragraph put in before the next tag does not end up in this entry.
                    while (true)
                    {
                        var lastBlock = itemFlowDocument.Blocks.LastBlock?.ContentStart;
                        if (lastBlock == null)
                        {
                            break;
                        }

                        TextRange textRange = new TextRange(itemFlowDocument.Blocks.LastBlock.ContentStart, itemFlowDocument.Blocks.LastBlock.ContentEnd);
                        if (textRange is null || !string.IsNullOrWhiteSpace(textRange.Text))
                        {
                            break;
                        }

                        itemFlowDocument.Blocks.Remove(itemFlowDocument.Blocks.LastBlock);
                    }

                    string rtf = RtfHelper.GetRtf(itemFlowDocument);
                    // A later entry with the same module overwrites an earlier one, so a repeated
                    // tag keeps only its last section.
                    items[moduleId] = new JournalItem { ModuleId = moduleId, RtfString = rtf };
                    itemFlowDocument.Blocks.Clear();
                }
            }

            void ProcessBlock(TextPointer endPointer = null)
            {
                if (beginBlockPointer != null)
                {
                    RtfHelper.Copy(beginBlockPointer, endPointer ?? flowDocument.ContentEnd, itemFlowDocument.ContentEnd);
                    FinalizeDocument();
                }
            }
        }

        private static string CreateDisplayedTag(ModuleId moduleId)
        {
            string moduleString = moduleId != ModuleId.Undefined ? EnumLocalizationConverter.Convert(moduleId, "short") : Resources.General;
            return moduleString ?? "";
        }

        private static string CreateJournalTag(ModuleId moduleId)
        {
            // This produces the raw enum name, for example "[Audiometry]" for a member of that
            // name. MatchTags and ExtractModuleId rely on exactly this form.
            return $"{LeftSeparator}{moduleId}{RightSeparator}";
        }

        private static void InsertJournalTag(FlowDocument document, string tag, bool addNewLine = false)
        {
            Section section = new Section();
            if (addNewLine)
            {
                section.Blocks.Add(new Paragraph { LineHeight = 0.5, FontSize = 7 });
            }

            section.Blocks.Add(new Paragraph(new Run(tag)
            {
                Foreground = new SolidColorBrush(Colors.Gray),
                FontWeight = FontWeights.SemiBold,
                FontSize = 11
            }) { LineHeight = 0.5 });

            document.Blocks.Add(section);
        }

        private static bool InsertJournalTag(FlowDocument document, ModuleId moduleId, bool addNewLine = false)
        {
            if (moduleId == ModuleId.Undefined)
            {
                return false;
            }

            string tag = CreateJournalTag(moduleId);
            InsertJournalTag(document, tag, addNewLine);
            return true;
        }

        private static string ExtractTag(string plainText)
        {
            MatchCollection matches = MatchTags(plainText);
            if (matches.Count == 1)
            {
                return matches[0].Value;
            }

            return string.Empty;
        }

        private static ModuleId ExtractModuleId(string tag)
        {
            string moduleIdString = tag.Replace(LeftSeparator, string.Empty).Replace(RightSeparator, string.Empty).Trim();
            // Matching is case-insensitive, but Enum.TryParse here is case-sensitive, so a tag
            // that differs only in case falls back to Undefined.
            return System.Enum.TryParse(moduleIdString, out ModuleId moduleId) ? moduleId : ModuleId.Undefined;
        }

        private static MatchCollection MatchTags(string text)
        { 
            var modules = System.Enum.GetValues(typeof(ModuleId)).Cast<ModuleId>().Select(m => m.ToString());
            // The pattern is rebuilt on every call from all ModuleId names, for example
            // "\[(Undefined|A|B)\]". This means "[Undefined]" also counts as a tag.
            string pattern = Regex.Escape(LeftSeparator) + "(" + string.Join("|", modules) + ")" + Regex.Escape(RightSeparator);
            var regex = new Regex(pattern, RegexOptions.IgnoreCase);
            return regex.Matches(text);
        }
    }
}
