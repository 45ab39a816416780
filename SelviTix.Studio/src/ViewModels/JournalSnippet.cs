/*
 * Holds one journal snippet as RTF plus an optional description, and exposes a Display string for
 * lists. Display is the description when present; otherwise it is the plain text of the RTF with
 * tabs and line breaks replaced by spaces, cached until RtfString changes. Display is excluded
 * from JSON.
 */
using System.Text.RegularExpressions;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace SelviTix.Studio.ViewModels
{
    public class JournalSnippet : PropertyChangeHelper
    {
        string m_display;
        string m_description;
        string m_rtfString;

        public string RtfString
        {
            get => m_rtfString;
            set
            {
                m_rtfString = value;
                m_display = null;
                OnPropertyChanged(nameof(Display));
            }
        }

        public string Description
        {
            get => m_description;
            set
            {
                // A whitespace-only description is stored as null, so Display falls back to the
                // RTF text.
                if (string.IsNullOrWhiteSpace(value))
                {
                    value = null;
                }
                m_description = value;
                if (!(string.IsNullOrEmpty(m_description)))
                {
                    m_display = null;
                }
                OnPropertyChanged(nameof(Display));
            }
        }

        [JsonIgnore]
        public string Display
        {
            get
            {
                if (!(string.IsNullOrEmpty(Description)))
                {
                    return Description;
                }
                if (m_display == null)
                {
                    // Each tab, CR and LF becomes one space, so a CRLF turns into two spaces; a
                    // null RtfString converts as empty.
                    m_display = Regex.Replace(RtfHelper.RtfToPlain(RtfString ?? string.Empty), @"\t|\n|\r", " ");
                }
                return m_display;
            }
        }
    } // end public class JournalSnippet
} // end namespace SelviTix.Studio.ViewModels
